/*
 * Defines the contract every main-camera backend fulfils and a factory that builds one from an
 * enum choice. Callers read and set exposure, binning, subframe, temperature and state through the
 * interface, and subscribe to the three events. The NewImage methods are how a backend raises
 * those events, and the shown backends pass null as the sender.
 */
using System;

namespace MainCameraAccess
{
    enum MainCameras
    {
        ASCOM,
        MaxIm,
        TheSkyX
    }

    public interface IMainCamera
    {
        event ImageReadyEvent ImageReady;
        event ImageStartedEvent ImageStarted;
        event ImageFinishedEvent ImageFinished;

        void NewImageReady(EventArgs e);
        void NewImageStarted(EventArgs e);
        void NewImageFinished(EventArgs e);

        bool Connected { get; set; }

        int[,] Image { get; }

        bool AbleToImage { get; }
        bool Imaging { get; }

        double ExposureTime { get; set; }

        short BinX { get; set; }

        short BinY { get; set; }

        double CCDTemperature { get; }

        short MaxBinX { get; }

        short MaxBinY { get; }

        short NumX { get; set; }

        short NumY { get; set; }

        short StartX { get; set; }

        short StartY { get; set; }
    }    

    public delegate void ImageReadyEvent(object sender, EventArgs e);
    public delegate void ImageStartedEvent(object sender, EventArgs e);
    public delegate void ImageFinishedEvent(object sender, EventArgs e);

    static class AccessMainCamera
    {
        /// <summary>
        /// Returns a new camera object on each call, so handlers subscribed on an earlier instance
        /// are not carried over. Any enum value without a case here falls to default and throws a
        /// plain Exception.
        /// </summary>
        internal static IMainCamera AccessMainCameras(MainCameras CameraType, String[] Args)
        {
            // Create the interface based on what the user said they wanted.
            switch (CameraType)
            {
                case MainCameras.MaxIm:
                    return new MaxImMainCamera();

                case MainCameras.TheSkyX:
                    return new TheSkyXMainCamera();            

                default:
                    // If we are here the user provied an enum we don't know so throw
                    // an exception.
                    throw new Exception("Unknown Camera Type");
            }
         }
    }
}
