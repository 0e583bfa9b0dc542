// Stand-in for TheSkyX's COM interface (namespace TheSkyXLib: Application, ccdsoftCamera,
// ccdsoftImage), which cannot be had here. It is not TheSkyX: a running TheSkyX is one program,
// so every object shares one state (focuser, filter wheel, main camera, images), with only the
// members FocusLock calls. The autoguider image is the current frame of FOCUSLOCK_STUB_FRAMES
// (see StubShared.cs); the main camera exposes for ExposureTime seconds, then idles for as long,
// and its image changes with each finished exposure.
using System;
using System.Diagnostics;
using FocusLockStubs;

namespace TheSkyXLib
{
    public class Application
    {
        public string build
        {
            // Always the same build string here, whereas the real Application reports the build of
            // the running program.
            get { return "12000"; }
        }
    }

    public class ccdsoftCamera
    {
        private static readonly SimulatedDrive focuser = new SimulatedDrive(5000, 10000);
        private static readonly string[] filterNames = { "L", "R", "G", "B", "Ha" };
        internal static readonly Stopwatch exposureClock = Stopwatch.StartNew();
        internal static double exposureTime = 5;
        private static int focuserConnected;
        private static bool filterWheelConnected;
        private static int filterIndex;
        private static int binX = 1, binY = 1;

        public void focConnect()
        {
            focuserConnected = 1;
        }

        public int focIsConnected
        {
            get { return focuserConnected; }
        }

        public int focPosition
        {
            get { CheckFocuser(); return focuser.Position; }
        }

        public int focMaximumLimit
        {
            get { return focuser.MaxStep; }
        }

        public int focMinimumLimit
        {
            get { return 0; }
        }

        public void focMoveIn(int steps)
        {
            CheckFocuser();
            focuser.MoveTo(focuser.Position - steps);
        }

        public void focMoveOut(int steps)
        {
            CheckFocuser();
            focuser.MoveTo(focuser.Position + steps);
        }

        public double focTemperature
        {
            // A fixed 11.0 while the focuser is connected, not a reading from a focuser probe.
            get { CheckFocuser(); return 11.0; }
        }

        public void filterWheelConnect()
        {
            filterWheelConnected = true;
        }

        public int lNumberFilters
        {
            get { CheckFilterWheel(); return filterNames.Length; }
        }

        public string szFilterName(int index)
        {
            CheckFilterWheel();
            return filterNames[index];
        }

        public int FilterIndexZeroBased
        {
            get { CheckFilterWheel(); return filterIndex; }
            set
            {
                CheckFilterWheel();
                if (value < 0 || value >= filterNames.Length)
                    throw new ArgumentOutOfRangeException("FilterIndexZeroBased", "No filter slot " + value);
                filterIndex = value;
            }
        }

        public int PropLng(string name)
        {
            if (name == "m_nFilterIndex Real-Time")
                return FilterIndexZeroBased;
            throw new ArgumentException("Unknown property " + name);
        }

        public int BinX
        {
            get { return binX; }
            set { binX = Math.Max(1, Math.Min(3, value)); }
        }

        public int BinY
        {
            get { return binY; }
            set { binY = Math.Max(1, Math.Min(3, value)); }
        }

        public double ExposureTime
        {
            get { return exposureTime; }
            set { exposureTime = value; }
        }

        public double Temperature
        {
            // Always -10.0, where the real property reads the temperature of the camera sensor.
            get { return -10.0; }
        }

        public string Status
        {
            get { return IsExposing ? "Exposing" : "Ready"; }
        }

        public int IsExposureComplete
        {
            get { return IsExposing ? 0 : 1; }
        }

        public int WidthInPixels
        {
            get { return 1024; }
        }

        public int HeightInPixels
        {
            get { return 768; }
        }

        internal static bool IsExposing
        {
            get { return exposureClock.Elapsed.TotalSeconds % (2 * exposureTime) < exposureTime; }
        }

        private static void CheckFocuser()
        {
            if (focuserConnected <= 0)
                throw new InvalidOperationException("The focuser is not connected in TheSkyX");
        }

        private static void CheckFilterWheel()
        {
            if (!filterWheelConnected)
                throw new InvalidOperationException("The filter wheel is not connected in TheSkyX");
        }
    }

    public class ccdsoftImage
    {
        private const double JulianDayOfFirstFrame = 2460000.5;
        private bool autoguider;
        private bool attached;

        public void AttachToActiveImager()
        {
            attached = true;
            autoguider = false;
        }

        public void AttachToActiveAutoguider()
        {
            attached = true;
            autoguider = true;
        }

        /// <summary>
        /// NaN until an image exists, as TheSkyX reports it.
        /// </summary>
        public double JulianDay
        {
            get
            {
                long frameNumber;
                if (!attached || StubFrames.TryGetFrame(out frameNumber) == null)
                    return double.NaN;
                double seconds = autoguider
                    ? frameNumber * StubFrames.FramePeriodMs / 1000.0
                    : Math.Floor(ccdsoftCamera.exposureClock.Elapsed.TotalSeconds / (2 * ccdsoftCamera.exposureTime)) * 2 * ccdsoftCamera.exposureTime;
                return JulianDayOfFirstFrame + seconds / 86400.0;
            }
        }

        /// <summary>
        /// The image as a flat array, row after row.
        /// </summary>
        public object DataArray
        {
            get
            {
                int[,] frame = CurrentFrame();
                int width = frame.GetLength(0), height = frame.GetLength(1);
                var line = new int[width * height];
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        line[x + y * width] = frame[x, y];
                return line;
            }
        }

        public int WidthInPixels
        {
            get { return CurrentFrame().GetLength(0); }
        }

        public int HeightInPixels
        {
            get { return CurrentFrame().GetLength(1); }
        }

        private int[,] CurrentFrame()
        {
            long frameNumber;
            int[,] frame = attached ? StubFrames.TryGetFrame(out frameNumber) : null;
            if (frame == null)
                throw new InvalidOperationException("No image is attached");
            return frame;
        }
    }
}
