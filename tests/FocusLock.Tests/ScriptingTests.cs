/*
 * Exercises the main window's TCP scripting server and the CommunicationObjects types it uses.
 * Send serializes a CommObj with transaction ID 42, writes it as one newline-ended line, and reads
 * one reply line back. The client test sends commands in turn over a single connection with all
 * devices disconnected, so IsConnected answers false and StartLock is refused. The other tests
 * round-trip CommObj through Serializer text and files, and check ClientIdentity equality and
 * instance numbering.
 */
using System;
using System.IO;
using System.Net.Sockets;
using CommunicationObjects;
using Xunit;

namespace FocusLock.Tests
{
    /// <summary>
    /// The scripting server of the main window, and the CommunicationObjects rules it rests on.
    /// </summary>
    public class ScriptingTests
    {
        /// <summary>
        /// Each request ends with a newline and each reply is read with ReadLine, so every call
        /// consumes exactly one reply line; the fixed transaction ID lets callers check that it is
        /// echoed.
        /// </summary>
        private static CommObj Send(StreamWriter writer, StreamReader reader, string command)
        {
            var request = new CommObj { TransactionID = 42, TimeStamp = DateTime.Now };
            request.Command.CommandStr = command;
            writer.Write(Serializer.SerializeObject(request) + "\n");
            writer.Flush();
            try
            {
                // When no line arrives, ReadLine fails once the client's ReceiveTimeout expires,
                // and that failure surfaces as an IOException.
                return Serializer.DeSerializeObject<CommObj>(reader.ReadLine());
            }
            catch (IOException)
            {
                return null; // no reply within the read timeout
            }
        }

        [Fact]
        public void ScriptingClientGetsRepliesErrorsAndNoReplyForAnUnknownCommand()
        {
            GC.KeepAlive(Ui.Main);
            // Disconnecting first fixes the answers below: IsConnected is false and StartLock is
            // refused.
            ConnectionTests.DisconnectAll();
            // The 3000 ms ReceiveTimeout bounds each ReadLine, so the unknown command below ends
            // in a null reply instead of blocking forever.
            using (var client = new TcpClient("127.0.0.121", 9478) { ReceiveTimeout = 3000 })
            using (var reader = new StreamReader(client.GetStream()))
            using (var writer = new StreamWriter(client.GetStream()))
            {
                CommObj reply = Send(writer, reader, CommandStrings.IsConnected);
                Assert.Equal("IsConnected", reply.Command.CommandStr);
                Assert.Equal(42u, reply.TransactionID);
                // The answer comes back as the single entry of the object array Payload.
                Assert.Equal(new object[] { false }, reply.Command.Payload);

                reply = Send(writer, reader, CommandStrings.FocusLockVersionNumber);
                Assert.Equal(typeof(FocusLockUI.FocusLockMainForm).Assembly.GetName().Version.ToString(), reply.Command.Payload[0]);

                reply = Send(writer, reader, CommandStrings.StartLock);
                Assert.Equal("Error", reply.Command.CommandStr);
                // The error reply gives the message first and the refused command's name second.
                Assert.Equal(new object[] { "FocusLock must have the Lock available in order to start.", "StartLock" }, reply.Command.Payload);

                // A line that is no serialized command gets an Error reply too.
                writer.Write("not a command\n");
                writer.Flush();
                // The raw text is written and its reply read directly, because Send always
                // serializes a CommObj.
                Assert.Equal("Error", Serializer.DeSerializeObject<CommObj>(reader.ReadLine()).Command.CommandStr);

                // An unknown command gets no reply at all, so Send times out and returns null.
                Assert.Null(Send(writer, reader, "NoSuchCommand"));
            }
        }

        [Fact]
        public void SerializerRoundTripsCommandsInTextAndFiles()
        {
            var message = new CommObj { TransactionID = 7, TimeStamp = new DateTime(2026, 12, 14, 20, 0, 0) };
            message.Command.CommandStr = CommandStrings.IsAtFocus;
            message.Command.Payload = new object[] { true, "text", 3.5 };

            CommObj back = Serializer.DeSerializeObject<CommObj>(Serializer.SerializeObject(message));
            Assert.Equal(7u, back.TransactionID);
            Assert.Equal(message.TimeStamp, back.TimeStamp);
            Assert.Equal("IsAtFocus", back.Command.CommandStr);
            Assert.Equal(message.Command.Payload, back.Command.Payload);

            // None of these nested folders exist beforehand, so the file overload must create them
            // to succeed.
            string file = Path.Combine(Ui.Home, "serializer", "missing", "folders", "command.xml");
            Serializer.SerializeObject(message, file);
            back = Serializer.DeSerializeObjectFromFile<CommObj>(file);
            Assert.Equal(message.Command.Payload, back.Command.Payload);

            // Empty text and, below, a null path both give null instead of throwing.
            Assert.Null(Serializer.DeSerializeObject<CommObj>(""));
            Assert.Null(Serializer.DeSerializeObjectFromFile<CommObj>(null));
        }

        [Fact]
        public void ClientIdentityEqualityAndHashFollowNameAndNumber()
        {
            var first = new ClientIdentity("Focuser", 1);
            Assert.Equal(first, new ClientIdentity("Focuser", 1));
            Assert.Equal(first.GetHashCode(), new ClientIdentity("Focuser", 1).GetHashCode());
            Assert.NotEqual(first, new ClientIdentity("Focuser", 2));
            Assert.NotEqual(first, new ClientIdentity("Camera", 1));
            // A null name with number 0 must hash to 0.
            Assert.Equal(0, new ClientIdentity(null, 0).GetHashCode());
            Assert.False(first.Equals("Focuser"));

            // Instances of one program are numbered by start time, the oldest 0.
            var self = System.Diagnostics.Process.GetCurrentProcess();
            int sameName = System.Diagnostics.Process.GetProcessesByName(self.ProcessName).Length;
            int number = InstanceMethods.GetProgramInstanceNumber(self.ProcessName, self.Id);
            // The number must fall between 0 and one less than the count of same-named processes,
            // so it is 0 when this process runs alone.
            Assert.InRange(number, 0, sameName - 1);
        }
    }
}
