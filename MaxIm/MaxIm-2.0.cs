/*
 * Declares MaxIm COM interop types: a delegate for camera notifications that carries a 16-bit
 * event code, and the CameraStatusCode enum of camera states. The TypeIdentifier attributes give
 * each type the type-library GUID and name used for .NET type equivalence, so these local
 * declarations match the COM types at run time.
 */
namespace MaxIm {
    using System.Runtime.InteropServices;
    using System;
    using System.Security.Permissions;


    /// <summary>
    /// Delegate for the camera notify event. </summary>
    [
        TypeIdentifier("b4955ec7-f7f2-11d2-aa9c-444553540000", "MaxIm._CameraEvents_NotifyEventHandler")
    ]
    public delegate void _CameraEvents_NotifyEventHandler([In] System.Int16 EventCode);

    /// <summary>
    /// enum CameraStatusCode </summary>
    [
        System.Runtime.InteropServices.GuidAttribute("D45BA231-415C-4F31-9E68-EF97FB6C2872"), 
        TypeIdentifier("b4955ec7-f7f2-11d2-aa9c-444553540000", "MaxIm.CameraStatusCode")
    ]
    public enum CameraStatusCode {
        csNoCamera=0,
        csError=1,
        /// <summary>
        /// MaxImMainCamera treats only csIdle as able to image and only csExposing as imaging.
        /// </summary>
        csIdle=2,
        csExposing=3,
        csReading=4,
        csDownloading=5,
        csFlushing=6,
        csWaitTrigger=7,
        csWaiting=8,
        csDelay=9,
        csExposingAutoDark=10,
        csExposingBias=11,
        csExposingDark=12,
        csExposingFlat=13,
        csSequence=14,
        csFilterWheelMoving=15,
        csTracking=16,
        csCameraBusy=17,
        csNoGuideStar=18,
        csMotors=19,
        csWaitingForManualShutter=20,
        csExposingAuto=21,
        csReadingAuto=22,
        csDownloadingAuto=23,
        csExposingRed=24,
        csExposingGreen=25,
        csExposingBlue=26,
        csExposingVideo=27
    }

}
