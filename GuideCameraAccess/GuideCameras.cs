namespace GuideCameraAccess
{
    // This is the enum that defines the options that we will support

    enum GuideCameras
    {
        /// <summary>
        /// These values select the class built in AccessGuideCameras; any new value needs a case
        /// there.
        /// </summary>
        ASCOM,
        MaxIm,
        PHD2,
        TheSkyX
    }
}
