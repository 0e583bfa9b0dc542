/*
 * Adapts the MaxIm camera connection at
 * MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess to IMainCamera. Most properties
 * forward straight to that object, so every instance of this class reads and changes the same
 * camera. Connection state comes from IsConnected, which AbleToImage and Imaging call before
 * reading CameraStatus; it turns a failing link query into an ObjectDisposedException that reaches
 * the caller. Binning setters are checked against the camera's own maxima before being passed on.
 * MaxImCameraEventHandler turns MaxIm's short event codes into ImageStarted and ImageFinished
 * notifications.
 */
using MaxImConnection;
using System;

namespace MainCameraAccess
{
    class MaxImMainCamera : Camera, IMainCamera
    {
        public MaxImMainCamera()
        {            
        }

        // These are the trigger events which will tell subsribers when they can use a new image.
        public event ImageReadyEvent ImageReady;
        public event ImageStartedEvent ImageStarted;
        public event ImageFinishedEvent ImageFinished;

        // Events we actually get from the camera.
        public void NewImageReady(EventArgs e)
        {
            // Raises ImageReady with a null sender; the null check skips the call when nobody has
            // subscribed, since invoking a null delegate would throw.
            if (ImageReady != null)
            {
                ImageReady(null, e);
            }           
        }

        public void NewImageStarted(EventArgs e)
        {
            if (ImageStarted != null)
            {
                ImageStarted(null, e);
            }
        }

        public void NewImageFinished(EventArgs e)
        {
            if (ImageFinished != null)
            {
                ImageFinished(null, e);
            }
        }

        // Properties used by the main app to get information about the main camera.
        public bool Connected
        {
            get
            {
                // Reports the live link state rather than a stored flag, so reading Connected can
                // throw ObjectDisposedException when the link query fails.
                return IsConnected();
            }
            set
            {
            }
        }

        public int[,] Image
        {
            get
            {
                return LastImageArray;
            }
        }

        public bool AbleToImage
        {
            get
            {
                // Checking the link first keeps the status read from hitting a missing connection
                // object; only csIdle counts as able, so states such as csReading or csDownloading
                // return false.
                if (IsConnected())
                {
                    return (MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.CameraStatus == MaxIm.CameraStatusCode.csIdle);
                }
                else
                {
                    return false;
                }
            }
        }

        public bool Imaging
        {
            get
            {
                if (IsConnected())
                {
                    // Only csExposing counts; csExposingDark, csExposingFlat and the other
                    // exposing variants return false here.
                    return (MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.CameraStatus == MaxIm.CameraStatusCode.csExposing);
                }
                else
                {
                    return false;
                }
            }
        }

        public double ExposureTime
        {
            get
            {
                // Reads without a connection check, so it depends on the connection object already
                // existing.
                return MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.ExposureTime;
            }
            set
            {
                MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.ExposureTime = value;
            }

        }

        public Int16 BinX
        {
            get
            {
                return MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.BinX;
            }
            set
            {
                // Accepts 1 through MaxBinX; with MaxBinX 3, a value of 2 is passed on while 0 or
                // 4 throws. MaxBinX is queried again on each set and again when building the
                // message.
                if ((value > 0) && (value <= MaxBinX))
                {
                    MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.BinX = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("The binning may not be set to a value greater then MaxBinX which is: " + MaxBinX);
                }
            }
        }

        public Int16 BinY
        {
            get
            {
                return MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.BinY;
            }
            set
            {
                if ((value > 0) && (value <= MaxBinY))
                {
                    MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.BinY = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("The binning may not be set to a value greater then MaxBinY which is: " + MaxBinY);
                }
            }
        }

        public double CCDTemperature
        {
            get
            {
                // Any failure reading Temperature, such as no connection object, is swallowed and
                // -274 is returned, so this getter does not throw.
                try
                {
                    return MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.Temperature;
                }
                catch
                {
                    return -274;
                }
            }
        }

        public Int16 MaxBinX
        {
            get
            {
                return MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.MaxBinX;
            }
        }

        public Int16 MaxBinY
        {
            get
            {
                return MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.MaxBinY;
            }
        }

        /// <summary>
        /// NumX, NumY, StartX and StartY are forwarded without any range check here.
        /// </summary>
        public Int16 NumX
        {
            get
            {
                return MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.NumX;
            }
            set
            {
                MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.NumX = value;
            }
        }

        public Int16 NumY
        {
            get
            {
                return MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.NumY;
            }
            set
            {
                MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.NumY = value;
            }
        }

        public Int16 StartX
        {
            get
            {
                return MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.StartX;
            }
            set
            {
                MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.StartX = value;
            }
        }

        public Int16 StartY
        {
            get
            {
                return MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.StartY;
            }
            set
            {
                MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.StartY = value;
            }
        }

        /// <summary>
        /// Has three outcomes: false when no connection object exists, the LinkEnabled value when
        /// it can be read, and ObjectDisposedException when reading LinkEnabled throws.
        /// </summary>
        private bool IsConnected()
        {
            bool linkEnabled;

            // See if the interface is created.
            if (MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess != null)
            {
                try
                {
                    // We have an interface so lets' see if it is functional.
                    linkEnabled = MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess.LinkEnabled;
                }
                catch
                {
                    // If we got an error then the interface was disposed of and MaxIm was
                    // likley closed.
                    throw new ObjectDisposedException(@"FocusLock has lost the connection to the MaxIm server. This is a critical error and normally implies that MaxIm has been closed.");
                }
            }
            else
            {
                // If we are here there is no interface.
                return false;
            }

            return linkEnabled;
        }

        /// <summary>
        /// Its short parameter matches MaxIm's _CameraEvents_NotifyEventHandler delegate. Code 0
        /// raises ImageStarted, code 1 raises ImageFinished, and any other code is ignored.
        /// </summary>
        private void MaxImCameraEventHandler(short e)
        {
            // Without a connection object, the notification is dropped before any event fires.
            if (MaxImConnection.MaxImConnection.MaxImMainCameraConnectionAccess == null)
            {
                return;
            }

            if (e == 0 /* 0 = TakeImageStart 1 = TakeImageEnd*/)
            {
                NewImageStarted(EventArgs.Empty);
            }
            else if (e == 1)
            {
                NewImageFinished(EventArgs.Empty);
            }
        }
    }
}
