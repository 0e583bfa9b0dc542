using System;

namespace GuideCameraAccess
{
    // This class is needed to standardize the access to the various camera types.
    public interface IGuideCamera
    { 

        /// <summary>
        /// Raised with a null sender and empty args; the frame itself is read from Image.
        /// </summary>
        event ImageReadyEvent ImageReady;  // event used to pass along new image indicator. 

        void NewImageReady(EventArgs e);

        bool Connected { get; set; }

        /// <summary>
        /// Returns the last stored frame and stays null until the first image arrives.
        /// </summary>
        int[,] Image { get; }
    }

    // This delegate is needed to defin the events
    public delegate void ImageReadyEvent(object sender, EventArgs e);

}
