using System;

// Used for .net replacement typelib generation of MaxIm DL
using MaxIm;

namespace GuideCameraAccess
{
    // This class wraps around the interface definitions contained in MaxIM.
    class MaxImGuideCamera : Camera, IGuideCamera
    {

        /// <summary>
        /// MaxImCameraEventHandler is subscribed when Connected is set, and the base timer runs
        /// with no handler.
        /// </summary>
        public MaxImGuideCamera()
        {

        }

        ////////////////////////////////////////////////////////////////////////////////
        // Properties
        ////////////////////////////////////////////////////////////////////////////////
        public bool Connected
        {
            get
            {
                return IsConnected();
            }
            set
            {
                // As for the MaxIm filter wheel, the shared link is created once and left enabled
                // on disconnect; only the frame handler is removed.
                if (value)
                {
                    if (MaxImConnection.MaxImConnection.MaxImConnectionAccess == null)
                        MaxImConnection.MaxImConnection.MaxImConnectionAccess = new CCDCamera();
                    MaxImConnection.MaxImConnection.MaxImConnectionAccess.LinkEnabled = true;
                    MaxImConnection.MaxImConnection.MaxImConnectionAccess.Notify -= MaxImCameraEventHandler;
                    MaxImConnection.MaxImConnection.MaxImConnectionAccess.Notify += MaxImCameraEventHandler;
                }
                else if (MaxImConnection.MaxImConnection.MaxImConnectionAccess != null)
                {
                    MaxImConnection.MaxImConnection.MaxImConnectionAccess.Notify -= MaxImCameraEventHandler;
                }
            }
        }

        public int[,] Image
        {
            get { return LastImageArray; }
        }

        // Function used to establish connection to MaxIm DL
        private bool IsConnected()
        {
            if (MaxImConnection.MaxImConnection.MaxImConnectionAccess != null)
            {
                bool returnData;
                try
                {
                    returnData = MaxImConnection.MaxImConnection.MaxImConnectionAccess.LinkEnabled;
                }
                catch
                {
                    // Any failure reading LinkEnabled is reported as a lost link rather than as
                    // false.
                    throw new ObjectDisposedException("FocusLock has lost the connection to the MaxIm server. This is a critical error and normally implies that MaxIm has been closed.");
                }
                return returnData;
            }
            else return false;
        }

        ////////////////////////////////////////////////////////////////////////////////
        // Event Handler Section
        ////////////////////////////////////////////////////////////////////////////////

        public event ImageReadyEvent ImageReady;

        // Function to generate a new image ready event when called
        public void NewImageReady(EventArgs e)
        {
            if (ImageReady != null)
            {
                ImageReady(null, e);
            }
        }

        // This is the event handler that receives events from the MaxIm interface.
        private void MaxImCameraEventHandler(Int16 e)
        {
            // A null connection means MaxIm is not attached, so the event is ignored.
            if (MaxImConnection.MaxImConnection.MaxImConnectionAccess == null) return;

            Array tempImageArray = (Array)MaxImConnection.MaxImConnection.MaxImConnectionAccess.GuiderArray;
            // The size comes from GuiderXSize and GuiderYSize, not from the array's own bounds.
            LastImageArray = objArrToIntArr(tempImageArray, MaxImConnection.MaxImConnection.MaxImConnectionAccess.GuiderXSize, MaxImConnection.MaxImConnection.MaxImConnectionAccess.GuiderYSize);
            NewImageReady(EventArgs.Empty);
        }
    }
}
