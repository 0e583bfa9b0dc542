/*
 * Keeps app-wide static handles to TheSkyX objects: the guide image, the main camera image, the
 * hardware camera and the application, along with flags saying whether the focuser and filter
 * wheel should be reconnected. ImageOppPerformed counts image operations, and every hundredth call
 * runs restartTSXConnection. That method kills the first adaptor process found, rebuilds the
 * hardware and main image handles, and reconnects devices according to the flags.
 * LineArrayToImageArray reshapes a flat pixel array into a two-dimensional one. Nothing in this
 * class sets the two flags, so callers must.
 */
using System;

namespace TheSkyXConnection {
    public static class TSXConnection {
        public static TheSkyXLib.ccdsoftImage TSXGuideImage = new TheSkyXLib.ccdsoftImage();

        // for the main camera
        public static TheSkyXLib.ccdsoftImage TSXMainImage = new TheSkyXLib.ccdsoftImage();

        public static void ConnectTSXMainCamera() {
            TSXMainImage = new TheSkyXLib.ccdsoftImage();
            TSXMainImage.AttachToActiveImager();
        }

        // for the hardware connection
        public static TheSkyXLib.ccdsoftCamera TSXHardwareConnection = new TheSkyXLib.ccdsoftCamera();

        public static TheSkyXLib.Application app = new TheSkyXLib.Application();

        public static bool focConnected = false;
        public static bool filtConnected = false;

        //closes the software adapter connection and restarts it so
        //connection is not overloaded
        public static void restartTSXConnection() {
            System.Diagnostics.Process[] proc = null;
            try {
                // Only the first matching process is killed, but every element of the array is
                // disposed in the finally block.
                proc = System.Diagnostics.Process.GetProcessesByName("CCDSoft2XAdaptor");
                if (proc != null && proc.Length > 0) {
                    System.Diagnostics.Process p = proc[0];
                    if (!p.HasExited) {
                        p.Kill();
                    }
                }
            }
            finally {
                if (proc != null) {
                    foreach (System.Diagnostics.Process p in proc) {
                        p.Dispose();
                    }
                }
                // This runs in finally, so the handles are rebuilt even if finding or killing the
                // process throws; reconnect errors are swallowed.
                TSXHardwareConnection = new TheSkyXLib.ccdsoftCamera();
                if (focConnected) {
                    try {
                        TSXHardwareConnection.focConnect();
                    } catch { }
                }
                if (filtConnected) {
                    try {
                        TSXHardwareConnection.filterWheelConnect();
                        // The real-time filter index property is read only on builds above 10225.
                        if (Convert.ToInt32(app.build) > 10225) {
                            TSXHardwareConnection.PropLng("m_nFilterIndex Real-Time");
                        }
                    } catch { }
                }
                TSXMainImage = new TheSkyXLib.ccdsoftImage();
                TSXMainImage.AttachToActiveImager();
            }
        }
        /// <summary>
        /// Replaces only the hardware camera object, without killing the adaptor or reconnecting
        /// the focuser or filter wheel.
        /// </summary>
        public static void RestartConnection() {
            TSXHardwareConnection = new TheSkyXLib.ccdsoftCamera();
        }
        //helper function to convert image arrays into arrays
        //that TSX 2.0 can take in
        public static int[,] LineArrayToImageArray(Array lineArray, int Xsize, int Ysize) {
            int[,] imageArray = new int[Xsize, Ysize];
            int k = 0;
            for (int i = 0; i < Xsize * Ysize; i++) {
                // Input is row-major and the first index is x, so k moves to the next row each
                // time i passes a multiple of Xsize; with Xsize 3, i=4 goes to [1,1].
                if (i > 0 && i % Xsize == 0) {
                    k++;
                }
                // lineArray needs at least Xsize*Ysize elements that unbox to int, or GetValue or
                // the cast throws.
                imageArray[(i % Xsize), k] = (int)lineArray.GetValue(i);
            }
            return imageArray;
        }
        private static int counter = 0;
        public static void ImageOppPerformed() {
            counter++;
            // counter is incremented before the test, so restarts happen on calls 100, 200 and so
            // on.
            if (counter % 100 == 0) {
                restartTSXConnection();
            }
        }

        /// <summary>
        /// Does the same kill and dispose as restartTSXConnection but leaves the static handles
        /// unchanged.
        /// </summary>
        public static void killTSXConnection() {
            System.Diagnostics.Process[] proc = null;
            try {
                proc = System.Diagnostics.Process.GetProcessesByName("CCDSoft2XAdaptor");
                if (proc != null && proc.Length > 0) {
                    System.Diagnostics.Process p = proc[0];
                    if (!p.HasExited) {
                        p.Kill();
                    }
                }
            }
            finally {
                if (proc != null) {
                    foreach (System.Diagnostics.Process p in proc) {
                        p.Dispose();
                    }
                }
            }
        }
    }
}
