using System;

namespace GuideCameraAccess
{
    // This class defines the method of accessing the various guide camera types
    static class AccessGuideCamera
    {
        // This function selects the guide camera based on the enum specified
        internal static IGuideCamera AccessGuideCameras(GuideCameras CameraType, string[] Args)
        {
            switch (CameraType)
            {
                case GuideCameras.ASCOM:
                    // Only the ASCOM source reads Args, and it needs at least one element holding
                    // the driver ProgID.
                    return new ASCOMGuideCamera(Args[0]);
                case GuideCameras.MaxIm:
                    return new MaxImGuideCamera();
                case GuideCameras.PHD2:
                    return new PHD2GuideCamera();
                case GuideCameras.TheSkyX:
                    return new TheSkyXGuideCamera();
                default:
                    // Raised for any enum value not listed, such as one added to GuideCameras
                    // later without a case here.
                    throw new System.Exception("Unknown Camera Type");
            }
        }
    }
}
