// Stand-in for the ASCOM driver platform (ASCOM.DriverAccess), which cannot be had here.
// It is not ASCOM: each class simulates one device of its type per process, with only the
// members FocusLock calls, so the program's ASCOM back-ends can connect, move and read frames.
// The camera serves the guide frames of FOCUSLOCK_STUB_FRAMES (see StubShared.cs).
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FocusLockStubs;

namespace ASCOM.DriverAccess
{
    public class Focuser
    {
        internal static readonly string[] DriverIds = { "Stub.Focuser" };
        private static readonly SimulatedDrive drive = new SimulatedDrive(5000, 10000);
        private static bool connected;

        public Focuser(string driverId)
        {
            AscomDriver.CheckInstalled(driverId, DriverIds);
        }

        public static string Choose(string currentId)
        {
            return AscomDriver.Choose("Focuser", DriverIds, currentId);
        }

        public bool Connected
        {
            get { return connected; }
            set { connected = value; }
        }

        public bool Link
        {
            get { return connected; }
            set { connected = value; }
        }

        public short InterfaceVersion
        {
            // Fixed at 3 here, where ASCOM asks the driver which interface version it implements.
            get { return 3; }
        }

        public int Position
        {
            get { AscomDriver.CheckConnected(connected); return drive.Position; }
        }

        public int MaxStep
        {
            get { return drive.MaxStep; }
        }

        public bool IsMoving
        {
            get { AscomDriver.CheckConnected(connected); return drive.IsMoving; }
        }

        public double StepSize
        {
            get { return 2.5; }
        }

        public double Temperature
        {
            // Always 12.5 once connected, where an ASCOM focuser reports the reading of its
            // temperature probe.
            get { AscomDriver.CheckConnected(connected); return 12.5; }
        }

        public string Name
        {
            get { return "Stand-in Focuser"; }
        }

        public void Move(int position)
        {
            AscomDriver.CheckConnected(connected);
            drive.MoveTo(position);
        }

        /// <summary>
        /// Does nothing here, whereas the ASCOM.DriverAccess class releases its driver object on
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class FilterWheel
    {
        internal static readonly string[] DriverIds = { "Stub.FilterWheel" };
        private static readonly string[] names = { "L", "R", "G", "B", "Ha" };
        private static bool connected;
        private static short position;

        public FilterWheel(string driverId)
        {
            AscomDriver.CheckInstalled(driverId, DriverIds);
        }

        public static string Choose(string currentId)
        {
            return AscomDriver.Choose("FilterWheel", DriverIds, currentId);
        }

        public bool Connected
        {
            get { return connected; }
            set { connected = value; }
        }

        public short Position
        {
            get { AscomDriver.CheckConnected(connected); return position; }
            set
            {
                AscomDriver.CheckConnected(connected);
                if (value < 0 || value >= names.Length)
                    throw new ArgumentOutOfRangeException("Position", "No filter slot " + value);
                position = value;
            }
        }

        public string[] Names
        {
            get { AscomDriver.CheckConnected(connected); return (string[])names.Clone(); }
        }

        public void Dispose()
        {
        }
    }

    public class Camera
    {
        internal static readonly string[] DriverIds = { "Stub.Camera" };
        private static bool connected;

        public Camera(string driverId)
        {
            AscomDriver.CheckInstalled(driverId, DriverIds);
        }

        public static string Choose(string currentId)
        {
            return AscomDriver.Choose("Camera", DriverIds, currentId);
        }

        public bool Connected
        {
            get { return connected; }
            set { connected = value; }
        }

        public bool ImageReady
        {
            get
            {
                long frameNumber;
                AscomDriver.CheckConnected(connected);
                return StubFrames.TryGetFrame(out frameNumber) != null;
            }
        }

        /// <summary>
        /// Each frame gets its own start time, one frame period after the one before.
        /// </summary>
        public string LastExposureStartTime
        {
            get
            {
                AscomDriver.CheckConnected(connected);
                // The time is computed from the frame count and a fixed base rather than read from
                // a clock, whereas ASCOM gives the UTC start of the last real exposure.
                return new DateTime(2000, 1, 1).AddMilliseconds(StubFrames.FrameNumber * StubFrames.FramePeriodMs).ToString("yyyy-MM-ddTHH:mm:ss.fff");
            }
        }

        public object ImageArray
        {
            get
            {
                long frameNumber;
                AscomDriver.CheckConnected(connected);
                int[,] frame = StubFrames.TryGetFrame(out frameNumber);
                if (frame == null)
                    throw new InvalidOperationException("No image is available");
                return frame.Clone();
            }
        }
    }

    internal static class AscomDriver
    {
        internal static void CheckInstalled(string driverId, string[] installed)
        {
            if (!installed.Contains(driverId))
                throw new Exception("The ASCOM driver " + driverId + " is not installed");
        }

        internal static void CheckConnected(bool connected)
        {
            if (!connected)
                throw new InvalidOperationException("The device is not connected");
        }

        /// <summary>
        /// A plain chooser: OK returns the picked driver id, Cancel an empty string.
        /// </summary>
        internal static string Choose(string deviceType, string[] driverIds, string currentId)
        {
            using (var form = new Form { Text = "ASCOM " + deviceType + " Chooser", ClientSize = new Size(300, 150), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen })
            {
                var list = new ListBox { Location = new Point(10, 10), Size = new Size(280, 95) };
                list.Items.AddRange(driverIds);
                list.SelectedItem = driverIds.Contains(currentId) ? currentId : driverIds[0];
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(130, 115) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(215, 115) };
                form.Controls.AddRange(new Control[] { list, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                return form.ShowDialog() == DialogResult.OK && list.SelectedItem != null ? (string)list.SelectedItem : "";
            }
        }
    }
}
