using System;
using TheSkyXConnection;

using TheSkyXLib;
using System.Timers;

namespace GuideCameraAccess
{
    class TheSkyXGuideCamera : Camera, IGuideCamera
    {
        #region Variable and Property Definitions
        // Guide camera interface definitions    
        public event ImageReadyEvent ImageReady;

        // Class Local Variable definitions
        bool connected;                 // Local Variable to store connection status.
        /// <summary>
        /// Starts at 0, so the first image with any other Julian day, including NaN, counts as new.
        /// </summary>
        double myLastJD;                // Variable defining the last JD image time that was captured from TSX.

        // lock object to ensure that there is no conflict between accessors to shared camera instance.
        private object lockObj = new object();

        //Class constructors
        public TheSkyXGuideCamera()
        {
            UpdateTimer.Elapsed += UpdateCameraStatus;
        }

        public bool Connected
        {
            get
            {
                return isConnected();
            }
            set
            {
                connected = value;
                UpdateTimer.Enabled = value;
                // Dropping all subscribers on disconnect means a caller must resubscribe after
                // reconnecting.
                if (!value) ImageReady = null;

                // Perform a reattach attempt when we disconnect so we don't hold onto the image file lock.
                // The lock keeps a timer tick from reading the image object while it is replaced.
                lock (lockObj)
                {
                    try
                    {
                        // This runs on both connect and disconnect, so the autoguider image object is
                        // recreated either way.
                        TSXConnection.TSXGuideImage = (ccdsoftImage)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("7E27BA6D-4521-4593-929A-AB2E0089E1F3")));
                        TSXConnection.TSXGuideImage.AttachToActiveAutoguider();
                    }
                    catch
                    {
                        //the image may be open somewhere else through tools like cartes
                        //just let it slide if we can't connect now.
                    }
                }
            }
        }
        #endregion

        // return the image to the successfuly connection application.
        public int[,] Image
        {
            get { return LastImageArray; }
        }

        #region Support Functions
        ////////////////////////////////////////////////////////////////////////////////
        // Locals routines
        ////////////////////////////////////////////////////////////////////////////////
        // Local Function to check the connection status of TSX	
        private bool isConnected()
        {
            return connected;
        }

        // Function used to transmit a new image notification received form TSX to the remote bellatia code
        public void NewImageReady(EventArgs e)
        {
            if (ImageReady != null)
            {
                ImageReady(null, e);
            }
        }

        // This function is fired by the generic Camera class based on a time interval 
        // specified result is an image update request
        // this is half based on guesswork as the sample code in bellatia doesn't mention the use of this function...
        // so we will not be getting image details based on the server reporting in.
        private void UpdateCameraStatus(object source, ElapsedEventArgs e)
        {
            // we don't have to connect to the instance as TSX will use the last connected object to get the image.
            // TSX will return NAN as the JD if there isn't an image from the camera yet.

            lock (lockObj)
            {
                // The lock keeps overlapping timer ticks from replacing the shared TSX image
                // object while it is being read.
                if (isConnected())
                {
                    // This shouldn't be required to be instantiated here but if we don't it doesn't receive an image.
                    try
                    {
                        // A new COM image object is created on every 50 ms tick while connected.
                        TSXConnection.TSXGuideImage = (ccdsoftImage)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("7E27BA6D-4521-4593-929A-AB2E0089E1F3")));
                        // ensure that we are attached to the correct instance
                        try { TSXConnection.TSXGuideImage.AttachToActiveAutoguider(); } catch { }

                        // NaN never equals itself, so while TSX reports NaN this check passes on
                        // every tick and the read below is attempted.
                        if (myLastJD != TSXConnection.TSXGuideImage.JulianDay)
                        {
                            // guide image has been updated
                            // get the image, convert it and then pass it either directly to the check thread or to a thread safe object
                            try
                            {
                                // Get Guide Image
                                // we are recoding this as the change to the local image generator re-uses the upper thread
                                // if we pass the full data back we are limited to a returned image around 500 pixels horizontal  

                                myLastJD = TSXConnection.TSXGuideImage.JulianDay;
                                // Julian day is recorded before conversion, so a frame that fails
                                // to convert is not retried.
                                LastImageArray = TSXConnection.LineArrayToImageArray((Array)TSXConnection.TSXGuideImage.DataArray, TSXConnection.TSXGuideImage.WidthInPixels, TSXConnection.TSXGuideImage.HeightInPixels);
                                NewImageReady(EventArgs.Empty);      // notify client that a new image is available.
                            }
                            catch
                            {
                                //just return.
                            }
                        }
                    }
                    catch
                    {
                        //the image may be open somewhere else through tools like cartes
                        //just let it slide if we can't connect now.
                        return;
                    }
                }
            }
        }
        #endregion
    }
}
