// Working replacement for the RedCorona.Net socket server, which no registry here serves. It is
// not that library: it holds only what FocusLockMainForm calls. The server listens on the given
// address and port and accepts clients on a background thread; each kept client's text messages
// end with a newline, and OnRead gets each one without its end.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RedCorona.Net
{
    public enum MessageType { ScriptEnd }

    public delegate bool ClientEvent(Server serv, ClientInfo new_client);

    public delegate void ConnectionRead(ClientInfo ci, string text);

    public class Server
    {
        private readonly TcpListener listener;
        private int nextClientId;

        /// <summary>
        /// Starts listening at once; clientReady, when given, is the first ClientReady handler.
        /// </summary>
        public Server(int port, ClientEvent clientReady, IPAddress address)
        {
            if (clientReady != null)
                ClientReady += clientReady;
            listener = new TcpListener(address, port);
            listener.Start();
            new Thread(AcceptClients) { IsBackground = true, Name = "Scripting server" }.Start();
        }

        /// <summary>
        /// Raised for each new client; a handler that returns true keeps it.
        /// </summary>
        public event ClientEvent ClientReady;

        private void AcceptClients()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                var info = new ClientInfo(Interlocked.Increment(ref nextClientId), client);
                ClientEvent handler = ClientReady;
                if (handler != null && handler(this, info))
                    new Thread(info.ReadMessages) { IsBackground = true, Name = "Scripting client " + info.ID }.Start();
                else
                    client.Close();
            }
        }
    }

    public class ClientInfo
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;

        internal ClientInfo(int id, TcpClient client)
        {
            ID = id;
            this.client = client;
            stream = client.GetStream();
        }

        public int ID { get; private set; }

        public MessageType MessageType { get; set; }

        public event ConnectionRead OnRead;

        public void Send(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            lock (stream)
                stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Ends quietly when the client goes away.
        /// </summary>
        internal void ReadMessages()
        {
            var message = new StringBuilder();
            var buffer = new byte[4096];
            var decoder = Encoding.UTF8.GetDecoder();
            var chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
            try
            {
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    int charCount = decoder.GetChars(buffer, 0, count, chars, 0);
                    for (int i = 0; i < charCount; i++)
                    {
                        if (chars[i] != '\n')
                        {
                            message.Append(chars[i]);
                            continue;
                        }
                        string text = message.ToString().TrimEnd('\r');
                        message.Clear();
                        ConnectionRead handler = OnRead;
                        if (handler != null)
                            handler(this, text);
                    }
                }
            }
            catch (Exception)
            {
                // The client went away, or its message could not be handled: the client is dropped.
            }
            finally
            {
                client.Close();
            }
        }
    }
}
