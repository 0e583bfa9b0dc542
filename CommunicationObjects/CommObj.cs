using System;

namespace CommunicationObjects
{
    /// <summary>
    /// FocusLock specific communication objects we're interested in sending around and saving
    /// </summary>
    public class CommObj
    {
        public DateTime TimeStamp; //When the command was issued
        public uint TransactionID; //Just an easy to track num attached to communications

        /// <summary>
        /// The constructor builds this, so a new envelope never has a null Command.
        /// </summary>
        public CommandPayload Command;

        public CommObj()
        {
            this.Command = new CommandPayload();
        }
    }

    public class CommandPayload
    {
        public string CommandStr; //ENUMs have problems serializing so using strings
        /// <summary>
        /// Items must be types the XmlSerializer knows, or serializing the envelope fails.
        /// </summary>
        public object[] Payload;

        internal CommandPayload()
        {
        }
    }
}
