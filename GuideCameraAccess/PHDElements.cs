/*
 * Data shapes that JavaScriptSerializer fills from PHD2's JSON text on PHDLink's listening thread.
 * GuideEventMinimum takes a GuideStep event line. PHD2GuideImageData takes the JSON-RPC reply to
 * get_star_image, and its nested Result carries the frame size and pixel text that ProcessPHD2
 * turns into an int array.
 */
using System.Collections.Generic;
using System.Linq;

namespace GuideCameraAccess
{
    // class required to receive JSON serialized messages
    class GuideEventMinimum
    {
        internal string Event { get; set; }
        internal double Timestamp { get; set; }
        internal string Host { get; set; }
        internal int Inst { get; set; }
        internal int Frame { get; set; }
        internal double Time { get; set; }
        internal string Mount { get; set; }
        internal double dx { get; set; }
        internal double dy { get; set; }
        internal double RADistanceRaw { get; set; }
        internal double DECDistanceRaw { get; set; }
        internal double RADistanceGuide { get; set; }
        internal double DECDistanceGuide { get; set; }
        internal int RADuration { get; set; }
        internal string RADirection { get; set; }
        internal int StarMass { get; set; }
        internal double SNR { get; set; }
        internal double AvgDist { get; set; }
        internal bool RALimited { get; set; }
        internal bool DecLimited { get; set; }
        internal int ErrorCode { get; set; }
    }

    // classes to receive the image from PHD2 through the socket.

    class PHD2GuideImageData
    {
        public string jsonrpc { get; set; }
        /// <summary>
        /// ProcessPHD2 reads result with no null check, so a reply without one throws, and the
        /// listener's catch drops that frame.
        /// </summary>
        public Result result { get; set; }
        public int id { get; set; }
    }

    class Result
    {
        public int frame { get; set; }
        /// <summary>
        /// Width is the X size and height the Y size of the decoded int[width, height] array. For
        /// example, width 4 and height 2 need 16 decoded bytes.
        /// </summary>
        public int width { get; set; }
        public int height { get; set; }
        public List<double> star_pos { get; set; }
        /// <summary>
        /// Base64 text of 16-bit pixels, decoded by getIntArrayFromBase64String.
        /// </summary>
        public string pixels { get; set; }
    }


}
