/*
 * Exercises the main window's remaining features against devices connected through
 * ConnectionTests. Get and State read the window's private fields by name. Clicks that open modal
 * boxes are begun, their boxes are answered in order, and each click is ended only once its boxes
 * are gone. Tests that depend on the star time themselves to
 * FocusLockStubs.StubFrames.FrameNumber, which the tests treat as a cycle of 40. Other tests swap
 * in frames saved by TestFrames through FOCUSLOCK_STUB_FRAMES. Every changed setting, calibration
 * or frame source is put back in finally, because the window and its settings carry over into
 * later tests.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FilterWheelAccess;
using FocuserAccess;
using FocusLockUI;
using FocusLockUI.Properties;
using Xunit;

namespace FocusLock.Tests
{
    /// <summary>
    /// The main window's other jobs: calibration, the focuser control, filter offsets, the guide
    /// picture and lights, the view and settings menus, and closing.
    /// </summary>
    public class MainWindowTests
    {
        public MainWindowTests()
        {
            // Each test starts with the default test frames, since xUnit builds a new instance per
            // test.
            Ui.UseTestFrames();
        }

        private static T Get<T>(string field)
        {
            // Reads the named field of Ui.Main, going through Ui.Get as the other reads of window
            // state do.
            return Ui.Get(() => Ui.Field<T>(Ui.Main, field));
        }

        private static string State()
        {
            // The state's name, such as "Standby" or "AutomaticCalibration", is what the tests
            // compare.
            return Ui.Get(() => Ui.Field<object>(Ui.Main, "CurrentState").ToString());
        }

        [Fact]
        public void AutoCalibrationStepsTheFocuserAndStoresKsAndKc()
        {
            ConnectionTests.UseAscomDevices(withFilterWheel: false);
            // Two frames between steps and a step size of 20 set how the calibration walks the
            // focuser.
            Settings.Default.FramesBetweenAutofocusSteps = 2;
            Settings.Default.AutoCalibrateStepSize = 20;
            LockTests.Calibration(0, 0);
            ConnectionTests.ConnectAll();
            try
            {
                IFocuser focuser = Get<IFocuser>("myFocuser");
                // Begin while the star is at its roundest, so the stretching that follows ends it.
                Ui.WaitUntil(() => FocusLockStubs.StubFrames.FrameNumber % 40 < 3, "the start of the frame cycle");
                // A few more frames are let through so the calibration starts from analysed data.
                PlotAndProfileTests.WaitForFrames(5);
                int start = focuser.Position;
                // AnswerAll answers Yes to every box the click raises and returns their texts. The
                // first box is the calibration notice, after which the window is in
                // AutomaticCalibration.
                string[] questions = Ui.AnswerAll(Ui.BeginClick(Ui.Main, "autoCalibrateToolStripMenuItem"), DialogResult.Yes);
                Assert.Equal(MessageStorage.AutoCalibrateMessage, questions[0]);
                Assert.Equal("AutomaticCalibration", State());

                // The save question comes once the calibration has ended on its own, and Yes
                // stores Ks and Kc.
                Assert.Equal("Would you like to save the calibration data?", Ui.Answer(DialogResult.Yes));
                // Checked before the next answer, while the focuser still stands where the
                // calibration left it.
                Assert.NotEqual(start, focuser.Position);
                // The next box mentions the pre-calibration position and is answered No.
                Assert.Contains("pre-calibration position", Ui.Answer(DialogResult.No));
                Ui.WaitUntil(() => State() == "Standby", "the calibration to end");
                double ks = SharpLock.Properties.Settings.Default.Ks;
                Assert.NotEqual(0, ks);
                // Kc must equal (1 - Pole) / Ks to nine decimal places. For example, a Pole of 0.5
                // and a Ks of 0.1 give a Kc of 5.
                Assert.Equal((1 - SharpLock.Properties.Settings.Default.Pole) / ks, SharpLock.Properties.Settings.Default.Kc, 9);
            }
            finally
            {
                ConnectionTests.DisconnectAll();
                LockTests.Calibration(0, 0);
            }
        }

        [Fact]
        public void CalibrationEndedEarlyOffersToAbort()
        {
            ConnectionTests.UseAscomDevices(withFilterWheel: false);
            ConnectionTests.ConnectAll();
            try
            {
                PlotAndProfileTests.WaitForFrames(2);
                // Both calibrations are put through the same early end.
                foreach (string menu in new[] { "autoCalibrateToolStripMenuItem", "manualCalibrationToolStripMenuItem" })
                {
                    // The first box of either menu begins with the auto calibration notice, and
                    // the state then ends in "Calibration".
                    Assert.StartsWith(MessageStorage.AutoCalibrateMessage, Ui.AnswerAll(Ui.BeginClick(Ui.Main, menu), DialogResult.Yes)[0]);
                    Assert.EndsWith("Calibration", State());

                    // A second click straight away ends the calibration with too few frames. Yes
                    // answers the abort question, and the pre-calibration question is answered No.
                    IAsyncResult click = Ui.BeginClick(Ui.Main, menu);
                    Assert.Equal(MessageStorage.TooShortCalibrationError, Ui.Answer(DialogResult.Yes));
                    Assert.Contains("pre-calibration position", Ui.Answer(DialogResult.No));
                    Ui.End(click);
                    Assert.Equal("Standby", State());
                    // An aborted calibration leaves Ks at 0.
                    Assert.Equal(0, PlotAndProfileTests.Library.getKs());
                }
            }
            finally
            {
                ConnectionTests.DisconnectAll();
            }
        }

        [Fact]
        public void ManualCalibrationWithoutAFocuserMoveSavesNothing()
        {
            ConnectionTests.UseAscomDevices(withFilterWheel: false);
            LockTests.Calibration(0, 0);
            ConnectionTests.ConnectAll();
            try
            {
                // The served star stretches on its own, with the focuser standing still: begin
                // just before it does.
                Ui.WaitUntil(() => FocusLockStubs.StubFrames.FrameNumber % 40 == 14, "the end of the round frames");
                Ui.AnswerAll(Ui.BeginClick(Ui.Main, "manualCalibrationToolStripMenuItem"), DialogResult.Yes);
                // The roundness the window recorded when the manual calibration began.
                double start = Get<double>("ManualCalibrationStartValue");
                // The average absolute roundness must move more than 11 past the starting value,
                // so that the end of the calibration sees a change without any focuser move.
                Ui.WaitUntil(() => Math.Abs(Ui.Get(() => PlotAndProfileTests.Library.getAverageAbsoluteRoundness())) > Math.Abs(start) + 11, "the roundness to change");

                IAsyncResult click = Ui.BeginClick(Ui.Main, "manualCalibrationToolStripMenuItem");
                // A changed roundness with an unmoved focuser is refused.
                Assert.Contains("focuser was not moved", Ui.Answer());
                Assert.Contains("pre-calibration position", Ui.Answer(DialogResult.No));
                Ui.End(click);
                // Neither the library nor the stored settings receive a Ks.
                Assert.Equal(0, PlotAndProfileTests.Library.getKs());
                Assert.Equal(0, SharpLock.Properties.Settings.Default.Ks);
            }
            finally
            {
                ConnectionTests.DisconnectAll();
                LockTests.Calibration(0, 0);
            }
        }

        [Fact]
        public void FocuserControlShowsAndMovesTheFocuser()
        {
            ConnectionTests.UseAscomDevices(withFilterWheel: false);
            ConnectionTests.ConnectAll();
            try
            {
                Ui.Click(Ui.Main, "focuserControlToolStripMenuItem");
                FocuserControl control = Ui.WaitForForm<FocuserControl>();
                IFocuser focuser = Get<IFocuser>("myFocuser");
                // The control window is waited on until it holds the same focuser object as the
                // main window and that focuser is still.
                Ui.WaitUntil(() => !focuser.IsMoving && Ui.Field<IFocuser>(control, "myFocuser") == focuser, "the window to follow the focuser");
                int start = focuser.Position;
                // The position label must show the settled start position.
                Ui.WaitUntil(() => Ui.Get(() => Ui.Field<Label>(control, "CurrentPositionLBL").Text) == start.ToString(), "the position to show");
                // The temperature label must show the connected focuser's reading, expected to be
                // 12.5.
                Assert.Equal("12.5", Ui.Get(() => Ui.Field<Label>(control, "CurrentTempLBL").Text));

                // The relative moves use the 150 in the box: Out adds it and In takes it away.
                // From a start of 1000 that gives 1150, then 1000 again.
                Ui.Do(() => Ui.Field<MaskedTextBox>(control, "RelativeMoveTarget").Text = "150");
                Ui.Do(() => Ui.Field<Button>(control, "OutBTN").PerformClick());
                Ui.WaitUntil(() => focuser.Position == start + 150, "the move out");
                Ui.Do(() => Ui.Field<Button>(control, "InBTN").PerformClick());
                Ui.WaitUntil(() => focuser.Position == start, "the move in");
                Ui.Do(() => Ui.Field<MaskedTextBox>(control, "ABSTargetFocuser").Text = "4321");
                Ui.Do(() => Ui.Field<Button>(control, "MoveBTN").PerformClick());
                // MoveBTN moves to the absolute target in its box.
                Ui.WaitUntil(() => focuser.Position == 4321, "the absolute move");

                // A move that fails, here on a blank box, is shown.
                Ui.Do(() => Ui.Field<MaskedTextBox>(control, "ABSTargetFocuser").Text = "");
                Ui.Do(() => Ui.Field<Button>(control, "MoveBTN").PerformClick());
                Assert.NotEmpty(Ui.Answer());

                // Closing the control window does not dispose it.
                Ui.Close(control);
                Assert.False(control.IsDisposed);
            }
            finally
            {
                ConnectionTests.DisconnectAll();
            }
        }

        [Fact]
        public void AFilterChangeAppliesThatFiltersOffset()
        {
            ConnectionTests.UseAscomDevices(withFilterWheel: true);
            Settings.Default.AutoMoveFocuserOnFilterChange = true;
            // Offsets are saved for the five filter names, 2.5 for G and 0 for the rest.
            FilterWheelOffsetStorage.saveOffsets(new ConcurrentDictionary<string, double>(new[] { "L", "R", "G", "B", "Ha" }.ToDictionary(n => n, n => n == "G" ? 2.5 : 0.0)));
            ConnectionTests.ConnectAll();
            try
            {
                // The Setup window reloads the stored offsets as it closes.
                IAsyncResult setup = Ui.BeginClick(Ui.Main, "SetupLock");
                Ui.Do(() => Ui.Field<Button>(Ui.WaitForForm<SettingsForm>(), "CancelSettingsButton").PerformClick());
                Ui.End(setup);
                IFilterWheel wheel = Get<IFilterWheel>("myFilterWheel");
                // Position 2 is G in the saved order, so the library's offset reference becomes
                // 2.5.
                wheel.Position = 2;
                Ui.WaitUntil(() => PlotAndProfileTests.Library.getOffsetReference() == 2.5, "the G offset");
                // Back at position 0, which is L, the reference returns to 0.
                wheel.Position = 0;
                Ui.WaitUntil(() => PlotAndProfileTests.Library.getOffsetReference() == 0, "the L offset");
            }
            finally
            {
                Settings.Default.AutoMoveFocuserOnFilterChange = false;
                ConnectionTests.DisconnectAll();
            }
        }

        [Fact]
        public void GuideFramesShowInThePictureLightsAndLog()
        {
            ConnectionTests.UseAscomDevices(withFilterWheel: false);
            Settings.Default.NightMode = true;
            ConnectionTests.ConnectAll();
            // The app's own log file is expected to hold at least three lines once three frames
            // have come in.
            string log = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\FocusLock\FocusLockLogFile.txt";
            try
            {
                // After Connect All, the tray balloon reports that everything is connected.
                Assert.Equal("All Systems Connected.", Get<NotifyIcon>("FocusLockAlerts").BalloonTipText);
                PlotAndProfileTests.WaitForFrames(3);
                Ui.WaitUntil(() => Ui.Get(() => Get<PictureBox>("LastCameraImage").Image != null), "the picture");
                // Each picture is released once the next one replaces it.
                Image first = Ui.Get(() => Get<PictureBox>("LastCameraImage").Image);
                Ui.WaitUntil(() => Ui.Get(() => Get<PictureBox>("LastCameraImage").Image != first), "the next picture");
                // Reading Width on a disposed GDI+ image throws ArgumentException, which shows
                // that the first picture was released.
                Assert.ThrowsAny<ArgumentException>(() => first.Width);
                // In night mode, a pixel in the middle of the picture must have a red part only.
                Color centre = Ui.Get(() => ((Bitmap)Get<PictureBox>("LastCameraImage").Image).GetPixel(155, 117));
                Assert.True(centre.R > 0 && centre.G == 0 && centre.B == 0, "night mode draws in red: " + centre);
                // The signal-to-noise light must be green, and the focus light may show any of its
                // three colours.
                Assert.Equal(Color.Green, Get<Panel>("SNRStatus").BackColor);
                Assert.Contains(Get<Panel>("FocusStatus").BackColor, new[] { Color.Green, Color.Yellow, Color.Red });
                Assert.False(Get<Label>("CameraRotAlert").Visible);
                Assert.True(File.ReadAllLines(log).Length >= 3);

                bool stretch = Settings.Default.UseLogStretchInImage;
                // The menu click flips UseLogStretchInImage, and finally clicks it again to flip
                // it back.
                Ui.Click(Ui.Main, "useLogStretchToolStripMenuItem");
                Assert.Equal(!stretch, Settings.Default.UseLogStretchInImage);
                Ui.Do(() => Ui.Field<HScrollBar>(Ui.Main, "GainScrollBar").Value = 45);
                // Setting Value from code does not raise Scroll, so the handler is called directly
                // with an EndScroll at 45. The gain is the value divided by 100, so 45 gives 0.45.
                Ui.Do(() => Ui.Call(Ui.Main, "hScrollBar1_Scroll", null, new ScrollEventArgs(ScrollEventType.EndScroll, 45)));
                Assert.Equal(0.45, Settings.Default.ImageGain);

                // A frame larger than 256 x 256 is skipped when large images are ignored.
                Settings.Default.IgnoreLargeImages = true;
                TestFrames.Save(Path.Combine(Ui.Home, "large"), TestFrames.Star(300, 240, 3, 2, 0));
                // The frame source is switched to a saved frame beyond the size limit.
                Environment.SetEnvironmentVariable("FOCUSLOCK_STUB_FRAMES", Path.Combine(Ui.Home, "large"));
                Ui.WaitUntil(() => Get<NotifyIcon>("FocusLockAlerts").BalloonTipTitle == "Large image received", "the large image notice");
                // Once frames are skipped, the displayed frame number must not move over half a
                // second.
                double frames = Ui.Get(() => PlotAndProfileTests.Library.getFrameNumberDisplay());
                System.Threading.Thread.Sleep(500);
                Assert.Equal(frames, Ui.Get(() => PlotAndProfileTests.Library.getFrameNumberDisplay()));
            }
            finally
            {
                // The default frames are restored first, so the frames after the reset are normal
                // ones.
                Ui.UseTestFrames();
                Settings.Default.IgnoreLargeImages = false;
                Settings.Default.NightMode = false;
                Settings.Default.ImageGain = 0;
                Ui.Click(Ui.Main, "useLogStretchToolStripMenuItem");
                ConnectionTests.DisconnectAll();
            }
        }

        [Fact]
        public void AStarTurnedAgainstTheCalibrationShowsTheRotationAlert()
        {
            ConnectionTests.UseAscomDevices(withFilterWheel: false);
            LockTests.Calibration(0.1, 1);
            // Saves frames of a star turned against the calibrated one, and the frame source is
            // pointed at them before connecting.
            TestFrames.Save(Path.Combine(Ui.Home, "turned"), TestFrames.Star(40, 30, 4, 2, 45));
            Environment.SetEnvironmentVariable("FOCUSLOCK_STUB_FRAMES", Path.Combine(Ui.Home, "turned"));
            ConnectionTests.ConnectAll();
            try
            {
                Ui.WaitUntil(() => Ui.Get(() => Ui.Field<Label>(Ui.Main, "CameraRotAlert").Visible), "the rotation alert");
                // While the rotation alert shows, the status light turns yellow.
                Assert.Equal(Color.Yellow, Get<Panel>("StatusStatus").BackColor);
            }
            finally
            {
                Ui.UseTestFrames();
                ConnectionTests.DisconnectAll();
                LockTests.Calibration(0, 0);
            }
        }

        [Fact]
        public void ViewAndSettingsMenusKeepTheirChoices()
        {
            GC.KeepAlive(Ui.Main);
            // Each click toggles, and both TopMost and the saved AlwaysOnTop setting follow it.
            Ui.Click(Ui.Main, "alwaysOnTopToolStripMenuItem");
            Assert.True(Ui.Get(() => Ui.Main.TopMost) && Settings.Default.AlwaysOnTop);
            Ui.Click(Ui.Main, "alwaysOnTopToolStripMenuItem");
            Assert.False(Ui.Get(() => Ui.Main.TopMost) || Settings.Default.AlwaysOnTop);

            // Settings and a calibration that differ from the defaults are set first, so the reset
            // has something to undo.
            Settings.Default.CameraMode = "PHD2";
            Settings.Default.NightMode = true;
            LockTests.Calibration(0.3, 0.2);
            IAsyncResult reset = Ui.BeginClick(Ui.Main, "resetToolStripMenuItem");
            // Reset asks first. Yes brings back the default settings and clears the calibration,
            // so Ks is 0 and the status reports that no coefficient was found.
            Assert.Equal(MessageStorage.ResetButtonMessage, Ui.Answer(DialogResult.Yes));
            Ui.End(reset);
            Assert.Equal("ASCOM", Settings.Default.CameraMode);
            Assert.False(Settings.Default.NightMode);
            Assert.Equal(0, SharpLock.Properties.Settings.Default.Ks);
            Assert.Equal("No Calibration Coefficient found.", Ui.Get(() => Ui.Field<Label>(Ui.Main, "StatusMessage").Text));
        }

        [Fact]
        public void ClosingWithDevicesConnectedAsksFirst()
        {
            ConnectionTests.UseAscomDevices(withFilterWheel: false);
            ConnectionTests.ConnectAll();
            try
            {
                IAsyncResult exit = Ui.BeginClick(Ui.Main, "exitToolStripMenuItem");
                // With devices connected, Exit asks first. No cancels the close, so the window
                // stays visible.
                Assert.Contains("some devices are still connected", Ui.Answer(DialogResult.No));
                Ui.End(exit);
                Assert.True(Ui.Get(() => Ui.Main.Visible));
            }
            finally
            {
                ConnectionTests.DisconnectAll();
            }
        }

        [Fact]
        public void ConnectionSettingsButtonsFollowEachDevicesOwnMode()
        {
            ConnectionTests.UseAscomDevices(withFilterWheel: false);
            ConnectionTests.DisconnectAll();
            try
            {
                // An ASCOM device with no driver chosen offers Select, not Connect, whatever the
                // other devices' modes.
                foreach (string[] modes in new[] { new[] { "PHD2", "ASCOM", "FilterWheel" }, new[] { "ASCOM", "MaxIm", "Focuser" } })
                {
                    Settings.Default.CameraMode = modes[0];
                    Settings.Default.FilterWheelMode = modes[1];
                    // Both device names are NONE, so no driver is chosen.
                    Settings.Default.FilterWheelName = Settings.Default.FocuserName = "NONE";
                    IAsyncResult open = Ui.BeginClick(Ui.Main, "connectionSettingsToolStripMenuItem");
                    ConnectionSettings window = Ui.WaitForForm<ConnectionSettings>();
                    // With no driver chosen, Select is enabled and Connect is not.
                    Assert.True(Ui.Get(() => Ui.Field<Button>(window, "Select" + modes[2] + "Button").Enabled));
                    Assert.False(Ui.Get(() => Ui.Field<Button>(window, "Connect" + modes[2] + "Button").Enabled));
                    Ui.Do(() => Ui.Field<Button>(window, "ExitButton").PerformClick());
                    Ui.End(open);
                }
            }
            finally
            {
                ConnectionTests.UseAscomDevices(withFilterWheel: false);
            }
        }

        [Fact]
        public void ConnectionSettingsChoosesConnectsAndHandsBackTheDevices()
        {
            ConnectionTests.UseAscomDevices(withFilterWheel: false);
            ConnectionTests.DisconnectAll();
            Settings.Default.CameraName = "NONE";
            IAsyncResult open = Ui.BeginClick(Ui.Main, "connectionSettingsToolStripMenuItem");
            ConnectionSettings window = Ui.WaitForForm<ConnectionSettings>();
            Func<string, Button> button = name => Ui.Field<Button>(window, name);
            // No camera is chosen, so Connect starts disabled.
            Assert.False(Ui.Get(() => button("ConnectCameraButton").Enabled));

            // The chooser: Cancel keeps nothing, OK keeps the driver picked.
            Ui.BeginClick(window, "SelectCameraButton");
            // Closing the chooser without OK keeps nothing, and CameraName stays NONE.
            Ui.Close(Ui.WaitForForm<Form>(f => f.Text == "ASCOM Camera Chooser"));
            Ui.WaitUntil(() => window.Visible, "the connection window to come back");
            Assert.Equal("NONE", Settings.Default.CameraName);
            Ui.BeginClick(window, "SelectCameraButton");
            Form chooser = Ui.WaitForForm<Form>(f => f.Text == "ASCOM Camera Chooser");
            // OK keeps the driver selected in the chooser, Stub.Camera here.
            Ui.Do(() => chooser.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick());
            Ui.WaitUntil(() => window.Visible, "the connection window to come back");
            Assert.Equal("Stub.Camera", Settings.Default.CameraName);

            foreach (string device in new[] { "Camera", "Focuser", "FilterWheel" })
            {
                // Each Connect turns its button into Disconnect and its status panel green.
                Ui.Do(() => button("Connect" + device + "Button").PerformClick());
                Assert.Equal("Disconnect", Ui.Get(() => button("Connect" + device + "Button").Text));
                Assert.Equal(Color.Green, Ui.Get(() => Ui.Field<Panel>(window, device + "Status").BackColor));
            }
            // The wheel object is taken before it is disconnected, so its polling can be stopped
            // afterwards.
            object wheel = Ui.Field<object>(window, "myFilterWheel");
            Ui.Do(() => button("ConnectFilterWheelButton").PerformClick());
            Assert.Equal("Connect", Ui.Get(() => button("ConnectFilterWheelButton").Text));
            Ui.StopPolling(wheel);

            // Changing a mode while its device is connected is refused.
            Ui.Begin(() => Ui.Field<ComboBox>(window, "FocuserModes").SelectedItem = "TheSkyX");
            Assert.Equal(MessageStorage.DeviceModeSwitchWarning, Ui.Answer());
            Assert.Equal("ASCOM", Settings.Default.FocuserMode);

            Ui.Do(() => button("ExitButton").PerformClick());
            Ui.End(open);
            try
            {
                // After Exit, the main window holds the devices, so Connected is true. The filter
                // wheel, disconnected in this window, comes back as null, and the main window is
                // enabled again.
                Assert.True(Ui.Get(() => (bool)Ui.Call(Ui.Main, "Connected")));
                Assert.Null(Get<IFilterWheel>("myFilterWheel"));
                Assert.True(Ui.Get(() => Ui.Main.Enabled));
            }
            finally
            {
                ConnectionTests.DisconnectAll();
            }
        }
    }
}
