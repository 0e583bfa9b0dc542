// Stand-in for MaxIm DL's COM interface (namespace MaxIm: Application and CCDCamera), which
// cannot be had here. It is not MaxIm DL: a running MaxIm is one program, so every CCDCamera
// object shares one state (link, filter wheel, guider, main camera), with only the members
// FocusLock calls. While linked, each guide frame of FOCUSLOCK_STUB_FRAMES (see StubShared.cs)
// is put in GuiderArray and announced by Notify(2); the main camera exposes for ExposureTime
// seconds (Notify(0) at the start, Notify(1) at the end), then idles for as long.
using System;
using System.Diagnostics;
using System.Threading;
using FocusLockStubs;

namespace MaxIm
{
    public class Application
    {
        public bool LockApp { get; set; }
    }

    public class CCDCamera
    {
        private const short GuiderFrameEvent = 2;
        private static readonly object stateLock = new object();
        private static readonly string[] filterNames = { "L", "R", "G", "B", "Ha" };
        private static readonly Stopwatch exposureClock = new Stopwatch();
        private static bool linkEnabled;
        private static short filter;
        private static int[,] guiderArray;
        private static double exposureTime = 5;
        private static Thread monitor;
        private static event _CameraEvents_NotifyEventHandler notify;

        public event _CameraEvents_NotifyEventHandler Notify
        {
            add { notify += value; }
            remove { notify -= value; }
        }

        public bool LinkEnabled
        {
            get { return linkEnabled; }
            set
            {
                lock (stateLock)
                {
                    linkEnabled = value;
                    if (value && monitor == null)
                    {
                        exposureClock.Restart();
                        monitor = new Thread(Monitor) { IsBackground = true, Name = "MaxIm stand-in" };
                        monitor.Start();
                    }
                }
            }
        }

        public short Filter
        {
            get { CheckLink(); return filter; }
            set
            {
                CheckLink();
                if (value < 0 || value >= filterNames.Length)
                    throw new ArgumentOutOfRangeException("Filter", "No filter slot " + value);
                filter = value;
            }
        }

        public object FilterNames
        {
            get { CheckLink(); return filterNames.Clone(); }
        }

        public object GuiderArray
        {
            get { CheckLink(); return guiderArray; }
        }

        public short GuiderXSize
        {
            get { return (short)(guiderArray == null ? 0 : guiderArray.GetLength(0)); }
        }

        public short GuiderYSize
        {
            get { return (short)(guiderArray == null ? 0 : guiderArray.GetLength(1)); }
        }

        public CameraStatusCode CameraStatus
        {
            get
            {
                if (!linkEnabled)
                    return CameraStatusCode.csNoCamera;
                return IsExposing() ? CameraStatusCode.csExposing : CameraStatusCode.csIdle;
            }
        }

        public double ExposureTime
        {
            get { return exposureTime; }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("ExposureTime");
                exposureTime = value;
            }
        }

        public short BinX { get; set; } = 1;
        public short BinY { get; set; } = 1;
        public short MaxBinX { get { return 3; } }
        public short MaxBinY { get { return 3; } }
        public short NumX { get; set; } = 1024;
        public short NumY { get; set; } = 768;
        public short StartX { get; set; }
        public short StartY { get; set; }
        public double Temperature { get { CheckLink(); return -10.0; } }

        private static void CheckLink()
        {
            if (!linkEnabled)
                throw new InvalidOperationException("MaxIm DL is not linked to the camera");
        }

        private static bool IsExposing()
        {
            double cycle = 2 * exposureTime;
            return exposureClock.Elapsed.TotalSeconds % cycle < exposureTime;
        }

        /// <summary>
        /// Raises the events a linked MaxIm raises, on its own thread, as the program would.
        /// </summary>
        private static void Monitor()
        {
            long lastFrame = -1;
            bool wasExposing = false;
            while (true)
            {
                if (linkEnabled)
                {
                    long frameNumber;
                    int[,] frame = StubFrames.TryGetFrame(out frameNumber);
                    if (frame != null && frameNumber != lastFrame)
                    {
                        lastFrame = frameNumber;
                        guiderArray = (int[,])frame.Clone();
                        Raise(GuiderFrameEvent);
                    }
                    bool exposing = IsExposing();
                    if (exposing != wasExposing)
                    {
                        wasExposing = exposing;
                        Raise((short)(exposing ? 0 : 1));
                    }
                }
                Thread.Sleep(20);
            }
        }

        private static void Raise(short eventCode)
        {
            var handler = notify;
            if (handler == null)
                return;
            try
            {
                handler(eventCode);
            }
            catch (Exception exception)
            {
                // A client's failing handler does not stop the host program.
                Trace.WriteLine("MaxIm stand-in: event handler failed: " + exception.Message);
            }
        }
    }
}
