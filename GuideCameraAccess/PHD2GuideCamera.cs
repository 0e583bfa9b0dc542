using System;

namespace GuideCameraAccess
{
    // This class contains both class variable definitions and general function definitions
    class PHD2GuideCamera : Camera, IGuideCamera
    {
        // Interface definitions required for the IGuideCamera interface
        public event ImageReadyEvent ImageReady;
        
        //Class local variables
        bool connected;
        /// <summary>
        /// Null until the first timer tick while connected; the tick creates it and subscribes
        /// SendImage once.
        /// </summary>
        PHDLink phdLink;

        //Class constructors
        public PHD2GuideCamera()
        {
            // Perform an forced update of the camera status with PHD2
            UpdateTimer.Elapsed += new System.Timers.ElapsedEventHandler(UpdateCameraStatus);
            // The base constructor already starts the timer, so every 50 ms tick now runs
            // UpdateCameraStatus.
            UpdateTimer.Start();
        }
        
        // IGuideCamera interface access mechanism for the PHD connection status
        public bool Connected
        {
            get
            {
                return isConnected();                
            }
            set
            {
                // The setter and the timer ticks take turns, so no tick opens a link alongside
                // the one being stopped.
                lock (UpdateTimer)
                {
                    if (!value)
                    {
                        // We are disconnecting so stop and clear the phd link.
                        if (phdLink != null) phdLink.Listening = false;
                        phdLink = null;
                        // Dropping all subscribers on disconnect means a caller must resubscribe to
                        // ImageReady after reconnecting.
                        ImageReady = null;
                    }
                    // Only the flag is stored; the socket is opened lazily by the next timer tick.
                    connected = value;
                    UpdateTimer.Enabled = value;
                }
            }
        }

        // Returns the latest image from the guide camera (PHD2)
        public int[,] Image
        {
            get { return LastImageArray; }
        }

        // Called when a new guide image is available and sends an event to the calling program if defined.
        public void NewImageReady(EventArgs e)
        {
            if (ImageReady != null)
            {
                ImageReady(null, e);
            }
        }

        // Event handler that receives the image from the PHDLink class
        private void SendImage(object sender, int[,] image)
        {
            // The image is stored before the event fires, so handlers reading Image see the new
            // frame.
            LastImageArray = image;
            NewImageReady(EventArgs.Empty);
        }

        // Function that updates the camera connection status and requests a new image from the connection status flags.
        private void UpdateCameraStatus(object source, System.Timers.ElapsedEventArgs e)
        {
            // One tick at a time, so overlapping ticks open no second link.
            lock (UpdateTimer)
            {
                if (isConnected())
                {
                    // Listen and wait for an incoming image if we are not listening yet.
                    if (phdLink == null)
                    {
                        phdLink = new PHDLink();
                        phdLink.ImageReady += new PHDLink.GuideImageReadyEvent(SendImage);
                    }
                    if (phdLink.Listening == false)
                    {
                        try
                        {
                            // Setting this opens the socket to PHD2 and starts the listener thread; a
                            // connection failure throws.
                            phdLink.Listening = true;
                        }
                        catch
                        {
                            // On failure the link is discarded, so the next tick builds a fresh one
                            // and retries.
                            phdLink = null;
                        }
                    }
                }
            }
        }

        // Logic that determines if PHD2 is connected or not.
        private bool isConnected()
        {
            return connected;
        }
    }
}
