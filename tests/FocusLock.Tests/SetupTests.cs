/*
 * Drives the Setup dialog that the main window opens from its SetupLock control, and checks what
 * the dialog writes to the lock library and the settings. OpenSetup begins the click without
 * waiting and returns the dialog. The test edits fields and presses buttons on the UI thread, then
 * Ui.End completes the original click. One test checks validation of the time constant and the
 * saved options. The other records a filter offset with an ASCOM wheel connected, copies it to all
 * filters, and checks the refusal when no wheel is connected.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using FocusLockUI;
using FocusLockUI.Properties;
using Xunit;

namespace FocusLock.Tests
{
    /// <summary>
    /// Settings > Setup (SettingsForm) as the main window opens it.
    /// </summary>
    public class SetupTests
    {
        public SetupTests()
        {
            Ui.UseTestFrames();
        }

        private static SettingsForm OpenSetup(out IAsyncResult click)
        {
            click = Ui.BeginClick(Ui.Main, "SetupLock");
            return Ui.WaitForForm<SettingsForm>();
        }

        private static void Press(SettingsForm setup, string button)
        {
            // PerformClick runs on the UI thread through Ui.Do and returns once the click handler
            // has finished.
            Ui.Do(() => Ui.Field<Button>(setup, button).PerformClick());
        }

        [Fact]
        public void SetupSetsTheLockParametersAndTheOptions()
        {
            GC.KeepAlive(Ui.Main);
            // Ks is set to 0.5 first, so the Kc derived from the time constant can be checked
            // against it.
            Ui.Do(() => PlotAndProfileTests.Library.setKs(0.5));
            IAsyncResult click;
            SettingsForm setup = OpenSetup(out click);
            Ui.Do(() =>
            {
                // A time constant that is not a number must make OK report an error, which
                // Ui.Answer then reads.
                Ui.Field<TextBox>(setup, "TimeConstantBox").Text = "twenty";
                Ui.Field<TextBox>(setup, "StopGapBox").Text = "4";
                Ui.Field<CheckBox>(setup, "NightModeCheck").Checked = true;
                Ui.Field<CheckBox>(setup, "IgnoreLargeImagesCheck").Checked = true;
            });
            // The click is begun, not pressed, because it stays pending until Ui.Answer takes the
            // message.
            Ui.BeginClick(setup, "OKButton");
            Assert.Contains("must be a whole number", Ui.Answer());
            Ui.Do(() => Ui.Field<TextBox>(setup, "TimeConstantBox").Text = "20");
            Press(setup, "OKButton");
            Ui.End(click);
            try
            {
                // For a time constant of 20, the pole is exp(-1/20), about 0.951229, and Kc is (1
                // - 0.951229) / 0.5, about 0.097542.
                double pole = Math.Exp(-1 / 20.0);
                Assert.Equal(pole, SharpLock.Properties.Settings.Default.Pole, 9);
                Assert.Equal((1 - pole) / 0.5, PlotAndProfileTests.Library.getKc(), 9);
                Assert.Equal(4, PlotAndProfileTests.Library.getStopGap());
                Assert.True(Settings.Default.NightMode && Settings.Default.IgnoreLargeImages);
            }
            finally
            {
                // Puts back the library values and options that other tests start from.
                Ui.Do(() => { PlotAndProfileTests.Library.setKs(0); PlotAndProfileTests.Library.setTimeConstant(10); PlotAndProfileTests.Library.setStopGap(0); });
                Settings.Default.NightMode = false;
                Settings.Default.IgnoreLargeImages = false;
            }
        }

        [Fact]
        public void SetupRecordsAndSharesFilterOffsets()
        {
            ConnectionTests.UseAscomDevices(withFilterWheel: true);
            ConnectionTests.ConnectAll();
            try
            {
                PlotAndProfileTests.WaitForFrames(2);
                IAsyncResult click;
                SettingsForm setup = OpenSetup(out click);
                ListBox filters = Ui.Field<ListBox>(setup, "FilterList");
                // The connected ASCOM wheel lists five filters, and selecting index 1 must bring R
                // onto the wheel.
                Assert.Equal(5, Ui.Get(() => filters.Items.Count));
                Ui.Do(() => filters.SelectedIndex = 1);
                var wheel = Ui.Field<FilterWheelAccess.IFilterWheel>(Ui.Main, "myFilterWheel");
                Assert.Equal("R", wheel.FilterName);
                // The expected offset is the current average relative roundness plus the offset
                // reference, read before recording.
                double expected = Ui.Get(() => PlotAndProfileTests.Library.getAverageRelativeRoundness() + PlotAndProfileTests.Library.getOffsetReference());
                Press(setup, "RecordOffsetButton");
                Press(setup, "MakeAllButton");
                Press(setup, "OKButton");
                Ui.End(click);

                var offsets = FilterWheelOffsetStorage.loadOffsets();
                Assert.Equal(new[] { "L", "R", "G", "B", "Ha" }.OrderBy(n => n), offsets.Keys.OrderBy(n => n));
                // MakeAll must copy the recorded offset to every filter; the values are compared
                // after rounding to six places.
                Assert.All(offsets.Values, v => Assert.Equal(Math.Round(expected, 6), Math.Round(v, 6)));
            }
            finally
            {
                ConnectionTests.DisconnectAll();
            }

            IAsyncResult again;
            // With the devices now disconnected, recording an offset must answer that no filter
            // wheel is connected.
            SettingsForm withoutWheel = OpenSetup(out again);
            Ui.BeginClick(withoutWheel, "RecordOffsetButton");
            Assert.Equal(MessageStorage.FilterWheelNotConnected, Ui.Answer());
            Press(withoutWheel, "CancelSettingsButton");
            Ui.End(again);
        }
    }
}
