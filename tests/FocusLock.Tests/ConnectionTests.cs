using System;
using System.Linq;
using System.Windows.Forms;
using FocusLockUI;
using FocusLockUI.Properties;
using Xunit;

namespace FocusLock.Tests
{
    /// <summary>
    /// File > Connect All, Disconnect All and Connection Settings in the main window.
    /// </summary>
    public class ConnectionTests
    {
        public ConnectionTests()
        {
            Ui.UseTestFrames();
        }

        internal static void UseAscomDevices(bool withFilterWheel)
        {
            GC.KeepAlive(Ui.Main); // the window upgrades the settings as it opens
            // Settings.Default is one object for the whole process, so each test sets every value
            // it depends on instead of relying on what earlier tests left.
            Settings.Default.FocuserMode = "ASCOM";
            Settings.Default.FocuserName = "Stub.Focuser";
            Settings.Default.CameraMode = "ASCOM";
            Settings.Default.CameraName = "Stub.Camera";
            Settings.Default.FilterWheelMode = "ASCOM";
            Settings.Default.FilterWheelName = "Stub.FilterWheel";
            Settings.Default.connectFilterWheelOnConnectAllToolStripMenuItemChecked = withFilterWheel;
            Settings.Default.autoStartOnConnect = false;
            Settings.Default.OnlyFocusBetweenExposures = false;
        }

        internal static void ConnectAll()
        {
            DisconnectAll(); // whatever an earlier test left
            Ui.Click(Ui.Main, "connectAllToolStripMenuItem");
            Assert.True(Ui.Get(() => (bool)Ui.Call(Ui.Main, "Connected")));
        }

        /// <summary>
        /// Disconnect All, then the polling of the devices it let go is stopped: Connect All
        /// builds new ones each time.
        /// </summary>
        internal static void DisconnectAll()
        {
            // The device fields are read before the click, so the instances that Disconnect All
            // lets go can still be handed to Ui.StopPolling afterwards.
            object[] devices = Ui.Get(() => new[] { "myCamera", "myFilterWheel", "myMainCamera" }.Select(name => Ui.Field<object>(Ui.Main, name)).ToArray());
            Ui.Click(Ui.Main, "disconnectAllToolStripMenuItem");
            Assert.False(Ui.Get(() => (bool)Ui.Call(Ui.Main, "Connected")));
            Ui.StopPolling(devices);
        }

        [Fact]
        public void ConnectAllOpensTheDevicesAndTheGuideImageShows()
        {
            FocusLockMainForm main = Ui.Main;
            UseAscomDevices(withFilterWheel: false);
            try
            {
                ConnectAll();
                var wheel = Ui.Field<FilterWheelAccess.IFilterWheel>(main, "myFilterWheel");
                // Either no wheel object or an unconnected one passes, because with the option off
                // Connect All must not connect the wheel.
                Assert.True(wheel == null || !wheel.Connected);
                Ui.WaitUntil(() => Ui.Get(() => Ui.Field<PictureBox>(main, "LastCameraImage").Image != null), "the guide image");
                Assert.True(Ui.Get(() => Ui.Field<Button>(main, "SetupLock").Enabled));
                DisconnectAll();

                UseAscomDevices(withFilterWheel: true);
                ConnectAll();
                Assert.True(Ui.Get(() => Ui.Field<FilterWheelAccess.IFilterWheel>(main, "myFilterWheel").Connected));
            }
            finally
            {
                DisconnectAll();
            }
        }

        [Fact]
        public void ConnectAllShowsWhichDeviceCouldNotConnect()
        {
            UseAscomDevices(withFilterWheel: false);
            DisconnectAll();
            // This is set after UseAscomDevices and the disconnect, so the focuser is the only
            // device with a bad name; a test that connects resets it first through
            // UseAscomDevices.
            Settings.Default.FocuserName = "Missing.Focuser";
            // The click is only begun, because connecting fails with a message; message gets that
            // text from Ui.Answer before Ui.End.
            var click = Ui.BeginClick(Ui.Main, "connectAllToolStripMenuItem");
            string message = Ui.Answer();
            Ui.End(click);
            Assert.Contains("unable to connect to your focuser", message);
            Assert.Contains("Missing.Focuser", message);
            Assert.False(Ui.Get(() => (bool)Ui.Call(Ui.Main, "Connected")));
        }
    }
}
