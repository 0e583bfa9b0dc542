/*
 * Writes entries to the Windows Application event log under a fixed source, registering that
 * source before the first write if it does not exist. An exception is logged as an Error entry
 * with its full ToString text, which includes the stack trace.
 */
using System;
using System.Diagnostics;

namespace Jalrobex
{
    /// <summary>
    /// Writes FocusLock's entries to the Application event log under the source FocusLock,
    /// creating the source on the first entry.
    /// </summary>
    public static class EventLogger
    {
        private const string Source = "FocusLock";
        private const string LogName = "Application";

        public static void LogMessage(Exception exception)
        {
            LogMessage(exception.ToString(), TraceLevel.Error);
        }

        public static void LogMessage(string message, TraceLevel level)
        {
            if (!EventLog.SourceExists(Source))
            {
                EventLog.CreateEventSource(Source, LogName);
            }
            EventLog.WriteEntry(Source, message, EntryType(level));
        }

        /// <summary>
        /// Error and Warning map directly; every other level, including Info, Verbose and Off,
        /// becomes Information.
        /// </summary>
        private static EventLogEntryType EntryType(TraceLevel level)
        {
            switch (level)
            {
                case TraceLevel.Error:
                    return EventLogEntryType.Error;
                case TraceLevel.Warning:
                    return EventLogEntryType.Warning;
                default:
                    return EventLogEntryType.Information;
            }
        }
    }
}
