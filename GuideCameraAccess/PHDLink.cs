using System;
using System.Linq;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Net;
using System.Web.Script.Serialization;

namespace GuideCameraAccess
{
    class PHDLink
    {
        //Definitions
        const Int32 PhdPortNumber = 4400;

        //Local Class Variable declarations
        internal bool isConnected { get; set; }
        private TcpClient phdClient;
        private NetworkStream dataStream;
        private bool isListeningActive;
        private Thread ListeningThread;
        private ThreadControl threadControl;                // this is to pass objects into the safe thread to allow for closing the connection gracefully and terminating the thread.
        /// <summary>
        /// The request and its id are fixed; writeCommand matches the reply only by the "jsonrpc"
        /// text, not by id.
        /// </summary>
        string GetGuideImageCommand = "{\"method\": \"get_star_image\", \"params\": [32], \"id\": 1}";        // count = 1 which should be the next result with the image data.

        /// <summary>
        /// Not referenced.
        /// </summary>
        internal char[] acTerminals = new char[] { ',', '}' };
        
        // class constructors
        internal PHDLink()
        {
            isConnected = false;
        }

        // Property that allows you to start or stop listening for incoming messages.
        internal bool Listening
        {
            get
            {
                return isListeningActive;
            }
            set
            {
                if (value == true && isListeningActive == false)   // Starting Listening
                {
                    // ConnectToPHD rethrows on failure, so the lines below only run with an open
                    // stream.
                    if (!isConnected) ConnectToPHD(ref phdClient, ref dataStream);
                    if (isConnected)
                    {
                        threadControl = new ThreadControl(phdClient, dataStream, true);
                        isListeningActive = true;
                        ListeningThread = new Thread(new ParameterizedThreadStart(Listener));
                        ListeningThread.Start(threadControl);
                    }
                }
                else if (value == false && isConnected == true)                                         // Stopping Listening
                {
                    // Allow the thread to close gracefully.
                    int timeoutCount = 0;
                    // The listener checks this flag each loop, so it exits after at most one read
                    // or a 50 ms sleep.
                    threadControl.KeepRunning = false;
                    while (ListeningThread.IsAlive && timeoutCount++ < 10) Thread.Sleep(1000);      // wait for up to 10 seconds for the thread to terminate

                    // Force close the thread if it doesn't close gracefully after 10 seconds.
                    if (ListeningThread.IsAlive) ListeningThread.Abort();                           
                    // The stream and client are closed only after the thread has stopped or been
                    // aborted, so the listener never reads a closed stream.
                    dataStream.Close();
                    // sending the disconnect command doesn't seem to be necessary as disposing of the objects automatically forces the connection closed on PHD2.
                    phdClient.Close();
                    isListeningActive = false;
                    // Clearing this forces a new TCP connection the next time listening is
                    // started.
                    isConnected = false;
                }
            }
        }

        // Opens the TCP/IP connection to the local PHD2 server.
        private bool ConnectToPHD(ref TcpClient Client, ref NetworkStream Stream)
        {
            // Only the local PHD2 server on port 4400 is contacted.
            IPAddress phdAddress = IPAddress.Parse("127.0.0.1");
            Client = new TcpClient();
            try
            {
                Client.Connect(phdAddress, PhdPortNumber);
                Stream = Client.GetStream();
                isConnected = true;
            }
            catch
            {
                isConnected = false;
                Client.Close();
                // The exception is rethrown after the flag is reset and the socket closed, so
                // callers see the failure and not a false return.
                throw;
            }
            return isConnected;
        }

        // Extracts the event name that starts at the given location of the response, up to the closing quote.
        private bool GetEventName(string Buffer, int EventLocation, ref string Id)
        {
            // The offset is fixed: the event name is taken to start at character 10 of the line,
            // so any other field order yields a wrong name.
            string remainder = Buffer.Substring(EventLocation);
            int endQuote = remainder.IndexOf('"');
            Id = remainder.Substring(0, endQuote);
            // A zero-length name gives false; a missing quote makes IndexOf return -1 and
            // Substring throws.
            return endQuote > 0;
        }

        // Sends a command to PHD2 and waits for up to 10 lines for the JSON-RPC response.
        private string writeCommand(ThreadControl Control, StreamReader Reader, string command)
        {
            string response;
            int lineCount = 0;
            StreamWriter writer = new StreamWriter(Control.myStream);
            writer.WriteLine(command);
            writer.Flush();
            response = Reader.ReadLine();
            // Event notifications may arrive before the reply; up to 10 extra lines are skipped
            // while looking for the JSON-RPC response.
            while (!response.Contains("jsonrpc") && lineCount < 10)
            {
                response = Reader.ReadLine();
                lineCount++;
            }
            // This is a line-count limit, not a time limit: ReadLine still blocks until PHD2 sends
            // a line.
            if (lineCount >= 10) throw new Exception("Write timed out.");
            return response;
        }

        // Function that sends the image to the class that called this class.
        protected void NewImageReady(int[,] e)
        {
            if (ImageReady != null) ImageReady(null, e);
        }

        // Event handler for the image.
        public event GuideImageReadyEvent ImageReady;

        // defintion of the GuideImageReady event to send an image. (overloaded function that allows us to call a class function when an image is received)
        public delegate void GuideImageReadyEvent(object sender, int[,] e);

        // This is the thread function that will continuously listen for incoming traffic on the TCP/IP link.
        private void Listener(object Ctrl)
        {
            ThreadControl Control = (ThreadControl)Ctrl;
            StreamReader Reader = new StreamReader(Control.myStream);
            string ResponseBuffer, EventName = "";

            // Keep the loop running until we signal with flag change or if we encounter an error
            while (Control.KeepRunning)
            {
                // Polling DataAvailable keeps ReadLine from blocking, so the KeepRunning flag is
                // still checked.
                if (Control.myStream.DataAvailable)       // Read command response from the PHD2 server.
                {
                    ResponseBuffer = Reader.ReadLine();
                    if (ResponseBuffer.Length > 0)
                    {
                        // The return value is ignored; EventName keeps its previous value if
                        // extraction fails.
                        GetEventName(ResponseBuffer, 10, ref EventName);       // Gets the name of the event in the response.
                        bool requestImage = false;

                        switch (EventName)
                        {
                            case "StartGuiding":
                            case "GuidingStopped":
                            case "StarLost":
                            case "LoopingExposures":        // These events will not send a message with an image in it so we can ignore them
                            // default shares this break, so every event other than GuideStep is
                            // ignored.
                            default:
                                break;
                            case "GuideStep":   // this event is easy for us as we are just looking to capture the image.
                                JavaScriptSerializer jss = new JavaScriptSerializer();
                                try
                                {
                                    // Discard all the parameter from release 1 that we don't intend to use.
                                    jss.Deserialize<GuideEventMinimum>(ResponseBuffer);
                                }
                                catch
                                { }
                                // An image is requested after every GuideStep even when the event
                                // fails to deserialize.
                                requestImage = true;
                                break;

                        }

                        if (requestImage)
                        {
                            Control.myStream.Flush();

                            // Issue command to get image and then process it.
                            try
                            {
                                // Any failure here, including a timeout or bad JSON, is swallowed
                                // and that frame is skipped.
                                string imageReply = writeCommand(Control, Reader, GetGuideImageCommand);
                                // parse the return string into the image and send only the image.
                                JavaScriptSerializer jss = new JavaScriptSerializer();
                                PHD2GuideImageData imageData = jss.Deserialize<PHD2GuideImageData>(imageReply);
                                ProcessPHD2(imageData);
                            }
                            catch
                            {

                            }
                        }
                    }
                    Control.myStream.Flush();
                }
                else Thread.Sleep(50);        // Don't hog the CPU if there is no data to service
            }
        }

        internal void ProcessPHD2(PHD2GuideImageData guideImageObject)
        {
            // Convert from a single dimensional array to a 2 dimensional array
            Array decodedImage;
            
            try
            {
                // The last character of the pixel string is dropped before Base64 decoding, and
                // width and height come from the same reply.
                decodedImage = getIntArrayFromBase64String(guideImageObject.result.pixels.Substring(0,guideImageObject.result.pixels.Length - 1), guideImageObject.result.width, guideImageObject.result.height);
            }
            catch
            {
                throw;
            }
           // The decoded array is already int[,]; this copies it element by element into a second
           // array of the same size.
           int[,] image = objArrToIntArrStatic(decodedImage, decodedImage.GetLength(0), decodedImage.GetLength(1));
            // we should now have a valid imagearray that we can forward to the new image ready event.

            NewImageReady(image);
            
        }
        
        // Function to convert from the 64Base character mapping space into the values
        internal static int[,] getIntArrayFromBase64String(string bitData, int Xsize, int Ysize)
        {
            // Two bytes are read per pixel, so the decoded data must hold at least width*height*2
            // bytes or indexing throws.
            var pixelBytes = Convert.FromBase64String(bitData);		// this should be PHD2's 16 bit implementation Base64 encoded.
            int[,] imageArray = new int[Xsize, Ysize];

            int w = 0;
            for (int c = 0; c < Xsize * Ysize * 2; c += 2)
            {
                // The row index advances each time c reaches a multiple of 2*Xsize; for example,
                // with Xsize 4 the row steps at c = 8, 16, 24.
                if (c > 1 && c % (Xsize * 2) == 0) w++;
                // Pixels are little-endian 16-bit: bytes 0x34 and 0x12 give 0x34 + 0x12*256 =
                // 4660.
                imageArray[(c / 2) % Xsize, w] = pixelBytes[c] + pixelBytes[c + 1] * 256;		// this is a bit of magic to turn the 16 bit representation into a single value
            }
            return imageArray;
        }

        // Simple class to pass the connection objects and the run flag into the listening thread.
        internal class ThreadControl
        {
            internal System.Net.Sockets.TcpClient myClient;
            internal NetworkStream myStream;
            /// <summary>
            /// This is read by the listener thread and written by the controlling thread with no
            /// lock or volatile.
            /// </summary>
            internal bool KeepRunning;

            internal ThreadControl(TcpClient Client, NetworkStream Stream, bool Running)
            {
                myClient = Client;
                myStream = Stream;
                KeepRunning = Running;
            }
        }
        
        // function to convert from a multi dimensional object array to an int array
        private static int[,] objArrToIntArrStatic(System.Array arr, int x, int y)
        {
            int[,] returnData = new int[x, y];
            for (int i = 0; i < x; i++)
            {
                for (int j = 0; j < y; j++)
                {
                    returnData[i, j] = Convert.ToInt32(arr.GetValue(i, j));
                }
            }
            return returnData;
        }
    }
}
