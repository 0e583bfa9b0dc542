using System;

namespace CommunicationObjects
{
    /// <summary>
    /// FocusLock specific command strings
    /// </summary>
    /// <remarks>
    /// Checking for known strings is faster than doing a switch on a pseudo-enum string...
    /// </remarks>
    public static class CommandStrings
    {
        /// <summary>
        /// These are const, so their text is copied into each calling assembly at build time.
        /// Changing a value needs every client and the server rebuilt.
        /// </summary>
        public const string IsLockReady = "IsLockReady";
        public const string IsAtFocus = "IsAtFocus"; //Can also be used to ask OrientationController if they are in the same orientation
        public const string IsConnected = "IsConnected";
        public const string IsLockRunning = "IsLockRunning";
        //Follow up responses back simply exchange the command and sets server time stamp and their own transaction id's, but we don't need the extra overhead since usually synchronous
        public const string Connect = "Connect";
        public const string Disconnect = "Disconnect";
        public const string StartLock = "StartLock";
        public const string StopLock = "StopLock";
        public const string CloseFocusLock = "CloseFocusLock";
        /// <summary>
        /// The string value is "InterfaceVersionNumber", not the field name.
        /// </summary>
        public const string FocusLockVersionNumber = "InterfaceVersionNumber"; //Not versioned, not old strings
        // Changed to this in order to account for the divergence of clients. String indicates basic interface version number; Updated on top reading differently serializable object versions for interfaces?
    }
}
