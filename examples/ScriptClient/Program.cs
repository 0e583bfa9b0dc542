/*
 * Sends one command to a server over TCP as a serialized CommObj followed by a newline, waits for
 * one reply line, deserializes it and prints its command string and payload. The exit code is 2
 * when no command is given, 1 when there is no reply or the reply's command string is "Error", and
 * 0 otherwise.
 */
using System;
using System.IO;
using System.Net.Sockets;
using CommunicationObjects;

namespace ScriptClient
{
    /// <summary>
    /// Sends one scripting command to a running FocusLock and prints its reply.
    /// Usage: ScriptClient COMMAND [HOST] [PORT]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: ScriptClient COMMAND [HOST] [PORT]");
                return 2;
            }
            string host = args.Length > 1 ? args[1] : "127.0.0.121";
            int port = args.Length > 2 ? int.Parse(args[2]) : 9478;

            var request = new CommObj { TimeStamp = DateTime.Now, TransactionID = 1 };
            request.Command.CommandStr = args[0];

            using (var client = new TcpClient(host, port))
            using (var reader = new StreamReader(client.GetStream()))
            using (var writer = new StreamWriter(client.GetStream()))
            {
                writer.Write(Serializer.SerializeObject(request) + "\n");
                writer.Flush();
                // The timeout is set only after the request is flushed, so it covers just the wait
                // for the reply; after 30000 ms ReadLine throws IOException, which is handled like
                // a closed connection.
                client.ReceiveTimeout = 30000;
                string line;
                try
                {
                    line = reader.ReadLine();
                }
                catch (IOException)
                {
                    line = null;
                }
                if (line == null)
                {
                    Console.WriteLine("No reply.");
                    return 1;
                }
                CommObj reply = Serializer.DeSerializeObject<CommObj>(line);
                // A null payload is joined as an empty array, so the printed line then ends after
                // the colon.
                Console.WriteLine(reply.Command.CommandStr + ": " + string.Join(", ", reply.Command.Payload ?? new object[0]));
                return reply.Command.CommandStr == "Error" ? 1 : 0;
            }
        }
    }
}
