/*
 * Drives the main window's plot view and profile save and load through the Ui helper, and checks
 * the results against the lock library held in the main form's private sharpLockLibrary field. The
 * plot test connects ASCOM devices and waits for guide frames. It then requires both charts to
 * track the library's history index before Clear Plots resets every count to zero. The profile
 * test saves device settings and lock parameters, overwrites them, loads the file back and
 * compares, then checks a file begun without a system name. Library state carries over between
 * tests, so each test restores it in a finally block.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using FocusLockUI;
using FocusLockUI.Properties;
using SharpLock;
using XMLSettingsFile;
using Xunit;

namespace FocusLock.Tests
{
    /// <summary>
    /// View > View Plots and Clear Plots; File > Save Profile and Load Profile.
    /// </summary>
    public class PlotAndProfileTests
    {
        /// <summary>
        /// Every test in the class runs on test frames, which are chosen before any device
        /// connects.
        /// </summary>
        public PlotAndProfileTests()
        {
            Ui.UseTestFrames();
        }

        /// <summary>
        /// Read by reflection on every access, so it always returns the library the main form
        /// currently holds.
        /// </summary>
        internal static SharpLockLibrary Library
        {
            get { return Ui.Field<SharpLockLibrary>(typeof(FocusLockMainForm), "sharpLockLibrary"); }
        }

        /// <summary>
        /// Waits until the displayed frame number has moved count past its value at the call; for
        /// example, from 7 to at least 10 when count is 3. Ui.Get reads the number on the UI
        /// thread.
        /// </summary>
        internal static void WaitForFrames(int count)
        {
            double start = Ui.Get(() => Library.getFrameNumberDisplay());
            Ui.WaitUntil(() => Ui.Get(() => Library.getFrameNumberDisplay()) >= start + count, count + " guide frames");
        }

        [Fact]
        public void ViewPlotsDrawsTheHistoryAndClearPlotsEmptiesIt()
        {
            ConnectionTests.UseAscomDevices(withFilterWheel: false);
            ConnectionTests.ConnectAll();
            try
            {
                WaitForFrames(3);
                Ui.Click(Ui.Main, "viewPlotsToolStripMenuItem");
                ViewPlotsForm plots = Ui.WaitForForm<ViewPlotsForm>();
                Chart position = Ui.Field<Chart>(plots, "PositionGraph");
                Chart roundness = Ui.Field<Chart>(plots, "FocusLockPlot");
                // Point counts must equal the history index, and at least three entries must exist
                // so the clear below has something to empty.
                Ui.WaitUntil(() => Ui.Get(() => position.Series["Position"].Points.Count == Library.getHistoryIndex() &&
                    roundness.Series["Current"].Points.Count == Library.getHistoryIndex() && Library.getHistoryIndex() >= 3), "the plots to follow the history");

                // Clicking and reading inside one Ui.Get keeps a new frame from adding a point
                // between the clear and the counts.
                int[] afterClear = Ui.Get(() =>
                {
                    Ui.Field<Button>(plots, "ClearPlots").PerformClick();
                    return new[] { Library.getHistoryIndex(), position.Series["Position"].Points.Count, roundness.Series["Average"].Points.Count };
                });
                Assert.Equal(new[] { 0, 0, 0 }, afterClear);
                Ui.Close(plots);
                // Closing the plots window leaves the form undisposed.
                Assert.False(plots.IsDisposed);
            }
            finally
            {
                ConnectionTests.DisconnectAll();
            }
        }

        [Fact]
        public void ASavedProfileLoadsBackUnchanged()
        {
            GC.KeepAlive(Ui.Main);
            // The trailing backslash is needed because the folder is joined to file names by plain
            // concatenation, as in the Load call below.
            string folder = Path.Combine(Ui.Home, "profiles") + "\\";
            Directory.CreateDirectory(Path.Combine(Ui.Home, "profiles"));
            Ui.Do(() =>
            {
                Settings.Default.FocuserMode = "TheSkyX";
                Settings.Default.FocuserName = "Profile.Focuser";
                Settings.Default.CameraMode = "MaxIm";
                Settings.Default.CameraName = "Profile.Camera";
                Settings.Default.FilterWheelMode = "SGP";
                Settings.Default.FilterWheelName = "Profile.Wheel";
                Library.setKs(0.25);
                Library.setTimeConstant(12); // Kc follows from Ks and the time constant
                Library.setOffsetReference(1.5);
                Library.setReferenceRelativeRoundnessAngleValue(30);
                Library.LoadValues();
                var file = new XMLReadWriteSettings();
                file.setupFile(folder, "night.xml", "night");
                // saveSetting is non-public on the main form and is called by reflection with the
                // prepared file.
                Ui.Call(Ui.Main, "saveSetting", file);

                // Each saved value is overwritten with a different one, so only the load below can
                // bring back the expected values.
                Settings.Default.FocuserMode = "ASCOM";
                Settings.Default.FocuserName = "Other";
                Settings.Default.CameraMode = "ASCOM";
                Settings.Default.FilterWheelName = "Other";
                Library.setKs(0);
                Library.setKc(0);
                Library.setTimeConstant(10);
                Library.setOffsetReference(0);
                Library.setReferenceRelativeRoundnessAngleValue(0);

                file = new XMLReadWriteSettings();
                file.loadSettings(folder, "night.xml");
                Ui.Call(Ui.Main, "loadSetting", file);
            });
            try
            {
                Assert.Equal(new[] { "TheSkyX", "Profile.Focuser", "MaxIm", "Profile.Camera", "SGP", "Profile.Wheel" },
                    new[] { Settings.Default.FocuserMode, Settings.Default.FocuserName, Settings.Default.CameraMode, Settings.Default.CameraName, Settings.Default.FilterWheelMode, Settings.Default.FilterWheelName });
                // Kc is zeroed before the load, so it must come back from the profile; with a time
                // constant of 12 and Ks of 0.25 it is (1 - exp(-1/12)) / 0.25, about 0.0800 / 0.25
                // = 0.3198.
                Assert.Equal(new[] { 0.25, (1 - Math.Exp(-1 / 12.0)) / 0.25, 12, 1.5, 30 },
                    new[] { Library.getKs(), Library.getKc(), Library.getTimeConstant(), Library.getOffsetReference(), Library.getReferenceRelativeRoundnessAngle() }, new RoundedComparer());

                // A file begun without a system name is whole XML too.
                var plain = new XMLReadWriteSettings();
                plain.setupFile(folder, "plain.xml");
                plain.writeSettings("First", "1");
                plain.writeSettings("Second", "2");
                plain.saveSettings();
                var written = new System.Xml.XmlDocument();
                written.Load(folder + "plain.xml");
                // Two writes must give exactly two child elements under the root element.
                Assert.Equal(2, written.DocumentElement.ChildNodes.Count);
            }
            finally
            {
                // Puts back the library values that the other tests start from.
                Ui.Do(() => { Library.setKs(0); Library.setKc(0); Library.setTimeConstant(10); Library.setOffsetReference(0); Library.setReferenceRelativeRoundnessAngleValue(0); });
            }
        }

        /// <summary>
        /// Treats doubles within 1e-9 as equal; the constant hash puts every value in one bucket,
        /// so Equals alone decides.
        /// </summary>
        private class RoundedComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double x, double y) { return Math.Abs(x - y) < 1e-9; }
            public int GetHashCode(double value) { return 0; }
        }
    }
}
