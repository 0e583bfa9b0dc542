using System;
using ASCOM.DriverAccess;

// for timer events
using System.Timers;

namespace GuideCameraAccess
{
    // This class is the ASCOM Guide camera interface.
    class ASCOMGuideCamera : Camera, IGuideCamera
    {
        ////////////////////////////////////////////////////////////////////////////////////
        // Definitions
        ////////////////////////////////////////////////////////////////////////////////////
        //Local Variables
        private ASCOM.DriverAccess.Camera myASCOMCamera;
        /// <summary>
        /// A sentinel that no real start time matches, so the first ready image is always
        /// delivered.
        /// </summary>
        private string LastExpStartTime = "NONE";
        /// <summary>
        /// Whether the last tick found an image ready, so a ready image is not taken for a new one
        /// when the start time cannot be read.
        /// </summary>
        private bool imageStillReady;

        // Interface definitions
        public event ImageReadyEvent ImageReady;

        ////////////////////////////////////////////////////////////////////////////////
        // Constructors and Destructors
        ////////////////////////////////////////////////////////////////////////////////
        //Constructor
        public ASCOMGuideCamera()
        {
            // This constructor uses the ProgID already saved in settings.
            UpdateTimer.Elapsed += UpdateCameraStatus;
        }

        //Constructor for when the camera ID is being set into the class
        public ASCOMGuideCamera(string CameraID)
        {
            UpdateTimer.Elapsed += UpdateCameraStatus;
            // PHD expects the ProgID so we store to the same property as the maxIM interface.
            Properties.Settings.Default.ProgID = CameraID;
            // The ProgID is persisted to user settings, so it is reused by the parameterless
            // constructor and later sessions.
            Properties.Settings.Default.Save();
        }




        // IGuideCamera interface access mechanism for the connection status
        public bool Connected
        {
            get
            {
                return isConnected();
            }
            set
            {
                // The driver object is created only once and reused on later connects and
                // disconnects.
                if (myASCOMCamera == null)
                {
                    if (Properties.Settings.Default.ProgID != "" )
                    {
                        myASCOMCamera = new ASCOM.DriverAccess.Camera(Properties.Settings.Default.ProgID);
                    }
                }
                // If no ProgID is saved, myASCOMCamera stays null and this line throws.
                myASCOMCamera.Connected = value;
                if (!value) ImageReady = null;
                UpdateTimer.Enabled = value;

            }
        }

        public int[,] Image
        {
            get { return LastImageArray; }
        }


        ////////////////////////////////////////////////////////////////////////////////
        // Functions
        ////////////////////////////////////////////////////////////////////////////////
        public void NewImageReady(EventArgs e)
        {
            if (ImageReady != null)
            {
                ImageReady(null, e);
            }
        }

        private void UpdateCameraStatus(object source, ElapsedEventArgs e)
        {
            // A tick that finds the one before it still reading the image leaves it to that one.
            if (isConnected() && System.Threading.Monitor.TryEnter(UpdateTimer))
            {
                try
                {
                    if (myASCOMCamera.ImageReady == true)
                    {
                        string exposureStartTime;
                        try
                        {
                            // Some drivers throw here; the current time is then used so each ready
                            // image still counts as new, once while it stays ready.
                            exposureStartTime = myASCOMCamera.LastExposureStartTime;
                        }
                        catch
                        {
                            // A fallback stamp to the second can make two images within the same
                            // second look alike, and the second is skipped.
                            exposureStartTime = imageStillReady ? LastExpStartTime : DateTime.Now.ToString();
                        }
                        // Determine if this is a new image or not
                        // ASCOM is supplying an image when not being instructed to do so, hence condition to check if new image before triggering the following code.
                        if (exposureStartTime != LastExpStartTime)
                        {
                            // The driver returns an object; it is cast to Array so its dimensions
                            // can be read.
                            Array tempImageArray = (Array)myASCOMCamera.ImageArray;		// needs to be cast as an ASCOM array not a .net array.
                            LastImageArray = objArrToIntArr(tempImageArray, tempImageArray.GetLength(0), tempImageArray.GetLength(1));
                            LastExpStartTime = exposureStartTime;
                            NewImageReady(EventArgs.Empty);
                        }
                        imageStillReady = true;
                    }
                    else imageStillReady = false;
                }
                catch
                {
                    // The rethrow runs on the timer thread, so the caller's thread never sees it.
                    throw;
                }
                finally
                {
                    System.Threading.Monitor.Exit(UpdateTimer);
                }
            }
        }

        private bool isConnected()
        {
            if (myASCOMCamera != null)
            {
                return myASCOMCamera.Connected;
            }
            else return false;
        }
    }
}
