using System;
using TheSkyXConnection;
using System.Timers;

namespace MainCameraAccess
{
    class TheSkyXMainCamera : Camera, IMainCamera
    {
        private bool connected;
        private double myLastJD;

        public TheSkyXMainCamera()
        {
            // Polling is the only source of ImageReady for TheSkyX. ImageStarted and ImageFinished
            // are never raised by this class.
            UpdateTimer.Elapsed += new ElapsedEventHandler(UpdateCameraStatus);
        }

        // These are the trigger events which will tell subsribers when they can use a new image.

        public event ImageReadyEvent ImageReady;
        public event ImageStartedEvent ImageStarted;
        public event ImageFinishedEvent ImageFinished;

        // Events we actually get from the camera.

        public void NewImageReady(EventArgs e)
        {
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
                return isConnected();
            }
            // The value is stored without contacting TheSkyX. A new image object is created and
            // attached on every set, including when the value is false.
            set
            {
                // This sets a local varable to keep track of connec
                // state. It is a property but works more
                // like a function.

                connected = value;
                UpdateTimer.Enabled = value;

                // Since the TheSkyX_Main_Image is called in MainCameraConnection
                // we have to have this here so it gets it right.

                TSXConnection.TSXMainImage = new TheSkyXLib.ccdsoftImage();

                // This will auto link to an image provided an image camera is
                // set in sky x. It seems to error if we try to do this before
                // a camera is set. So I would recommend doing this after
                // asking the user to set up a camera (at least the first time
                // Timer is used for this.
                try 
                {   
                  // Attaching fails until a camera is chosen in TheSkyX. The error is swallowed,
                  // so a failed attach shows up later as exceptions in the polling handler.
                  TSXConnection.TSXMainImage.AttachToActiveImager();
                  // The image already open is not a new one.
                  myLastJD = TSXConnection.TSXMainImage.JulianDay;
                }
                catch
                { }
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
                // Reports true only when TheSkyX returns exactly 1.
                return (TSXConnection.TSXHardwareConnection.IsExposureComplete == 1);
            }
        }

        public bool Imaging
        {
            get
            {
                // This is a substring match on the status text, so any status containing
                // "Exposing" counts as imaging.
                return (TSXConnection.TSXHardwareConnection.Status.Contains("Exposing"));
            }
        }

        public double ExposureTime
        {
            get
            {
                return TSXConnection.TSXHardwareConnection.ExposureTime;
            }
            set
            {
                TSXConnection.TSXHardwareConnection.ExposureTime = value;
            }

        }

        public Int16 BinX
        {
            get
            {
                return Convert.ToInt16(TSXConnection.TSXHardwareConnection.BinX);
            }
            set
            {
                // The reason there is no value check here is that TSX takes care of it for me
                // by default. It seems to use the highest possible value if the requested bin 
                // is too high.
                TSXConnection.TSXHardwareConnection.BinX = value;
            }
        }

        public Int16 BinY
        {
            get
            {
                return Convert.ToInt16(TSXConnection.TSXHardwareConnection.BinY);
            }
            set
            {
                // The reason there is no value check here is that TSX takes care of it for me
                // by default. It seems to use the highest possible value if the requested bin 
                // is too high.
                TSXConnection.TSXHardwareConnection.BinY = value;
            }
        }

        public double CCDTemperature
        {
            get
            {
                return TSXConnection.TSXHardwareConnection.Temperature;
            }
        }

        public Int16 MaxBinX
        {
            get
            {
                // There is no interface to ask the camera model for its maximum bin values,
                // so 3 is returned for both as that seems to work with most cams.
                return 3;
            }
        }

        public Int16 MaxBinY
        {
            get
            {
                // There is no interface to ask the camera model for its maximum bin values,
                // so 3 is returned for both as that seems to work with most cams.
                return 3;
            }
        }

        public Int16 NumX
        {
            get
            {
                return Convert.ToInt16(TSXConnection.TSXHardwareConnection.WidthInPixels);
            }
            // The setters are ignored. The getters always return the full sensor size, so the
            // subframe cannot be changed through this class.
            set
            {
            }
        }

        public Int16 NumY
        {
            get
            {
                return Convert.ToInt16(TSXConnection.TSXHardwareConnection.HeightInPixels);
            }
            set
            {
            }
        }

        /// <summary>
        /// These are only stored locally and never sent to TheSkyX.
        /// </summary>
        public Int16 StartX
        {
            get;
            set;
        }

        public Int16 StartY
        {
            get;
            set;
        }

        private bool isConnected()
        {
            return connected;
        }

        /// <summary>
        /// Runs on the timer thread every 50 ms, and only while the local connected flag is set.
        /// Subscribers to ImageReady therefore run on that thread.
        /// </summary>
        private void UpdateCameraStatus(Object source, ElapsedEventArgs e)
        {
            if (isConnected())
            {
                try
                {
                    // I can't figure out how to tell when an image is in process or when it is complete
                    // so I instead created this hack. I watch to see when the image julian day time
                    // changes and I assume that the image events are done at that point.
                    if (myLastJD != TSXConnection.TSXMainImage.JulianDay)
                    {
                        try
                        {
                            // Save the current julian time for checking if up update the next time we run
                            // this routine, once the image has been read.
                            double imageJD = TSXConnection.TSXMainImage.JulianDay;

                            // Width and height are passed along with the data so the flat line
                            // array can be reshaped into two dimensions.
                            LastImageArray = TSXConnection.LineArrayToImageArray((Array)TSXConnection.TSXMainImage.DataArray, TSXConnection.TSXMainImage.WidthInPixels, TSXConnection.TSXMainImage.HeightInPixels);
                            myLastJD = imageJD;

                            NewImageReady(EventArgs.Empty);
                        }
                        catch
                        {
                            // If we are here the connect was lost. That might happen because the user closed
                            // The application. I don't know are there is any good way to handle this situation
                            // so I am ignoring it.
                            return;
                        }
                    }
                }

                catch
                {
                    // Sometimes the query throws a dispatch exception, mostly on connect if TSX
                    // is taking to long to return the query, so it is ignored here.
                    return;
                }
            }
        }
    }
}
