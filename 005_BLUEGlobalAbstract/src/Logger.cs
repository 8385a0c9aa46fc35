/*
 * Offers two logging sinks: the Windows Event Log and one XML file per call in FilePaths.LogDir.
 * The exception overloads of WriteToEventLog flatten an exception into one text, and the shorter
 * overloads supply a fixed default log name. Every event-log path ends in the four-argument string
 * overload, which registers the source if needed and writes with the shared EventId. Write builds
 * an XML record with an application-settings header and the exception details. If building or
 * saving that file fails, Write falls back to the event log for both its own error and the
 * original exception.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace BLUE.Global.Abstract
{
    public class Logger
    {
        /// <summary>
        /// Event id attached to every entry. It is public, static and mutable, so changing it
        /// affects all later writes from any caller.
        /// </summary>
        public static int EventId = 23010;

        public static void WriteToEventLog(string Source, System.Exception e, System.Diagnostics.EventLogEntryType EntryType)
        {
            Logger.WriteToEventLog(Source, "TelnoNor", e, EntryType);
        }
        /// <summary>
        /// A null exception writes nothing. Otherwise the message, inner exception, stack trace and
        /// full ToString are joined with dashed separator lines into one entry.
        /// </summary>
        public static void WriteToEventLog(string Source, string LogName, System.Exception e, System.Diagnostics.EventLogEntryType EntryType)
        {
            if (e == null)
                return;

            string InnerError = System.Convert.ToString(e.InnerException == null ? "Null" : System.Convert.ToString(e.InnerException));
            string Message = e.Message + "\n-----------------\n";
            Message += "Inner: " + InnerError + "\n-----------------\n";
            Message += "Stack: " + e.StackTrace + "\n-----------------\n";
            Message += "ToString: " + e.ToString();
            Logger.WriteToEventLog(Source, LogName, Message, EntryType);
        }
        public static void WriteToEventLog(string iSource, string iMessage, System.Diagnostics.EventLogEntryType iEntryType)
        {
            Logger.WriteToEventLog(iSource, "TelnoNor", iMessage, iEntryType);
        }
        /// <summary>
        /// LogName is used only when the source must be created; WriteEntry writes to whichever log
        /// the source is already registered under. Creating a source normally needs administrative
        /// rights. Every failure here is swallowed, so a failed write leaves no trace and never
        /// reaches the caller.
        /// </summary>
        public static void WriteToEventLog(string Source, string LogName, string Message, System.Diagnostics.EventLogEntryType EntryType)
        {
            try
            {
                if (!System.Diagnostics.EventLog.SourceExists(Source))
                {
                    System.Diagnostics.EventLog.CreateEventSource(Source, LogName);
                }

                System.Diagnostics.EventLog.WriteEntry(Source, Message, EntryType, EventId);
            }
            catch { }
        }

        public static void Write(string iSource, string iLogName, System.Exception e, System.Diagnostics.EventLogEntryType EntryType)
        {
            Write(iSource, iLogName, e, EntryType, null);
        }

        /// <summary>
        /// The "o" header holds the server flag and relay flag (as 1/0), the app version, the
        /// terminal id, the network type as an int, and the server id. "t" is the local time in
        /// 12-hour form without seconds. EntryType is not stored in the file and is used only by
        /// the fallback. With a null exception the record holds just the header.
        /// </summary>
        public static void Write(string iSource, string iLogName, System.Exception e, System.Diagnostics.EventLogEntryType EntryType, string iExtra)
        {
            try
            {

                StringBuilder sXmlString = new StringBuilder();
                // The log name is not XML-escaped, so a quote or '<' in it can make the file
                // malformed.
                sXmlString.Append("<log o='" + (AppSettings.IsServer == true ? "1" : "0") + "," + (AppSettings.HasRelayServer == true ? "1" : "0") + "," + AppSettings.AppVer.Version + "," + AppSettings.Terminal.Id.ToString() + "," + ((int)AppSettings.NetworkType).ToString() + "," + AppSettings.ServerId.ToString() + "' n='" + iLogName + "' t='" + DateTime.Now.ToString("MMM dd,yy hh:mm tt") + "' >");
                if (e != null)
                {
                    // SecurityElement.Escape replaces the five XML special characters. It returns
                    // null for null input, so a null Source or iExtra produces an empty element.
                    sXmlString.Append("<src>" + System.Security.SecurityElement.Escape(e.Source) + "</src>");
                    sXmlString.Append("<str>" + System.Security.SecurityElement.Escape(e.ToString()) + "</str>");
                    sXmlString.Append("<ext>" + System.Security.SecurityElement.Escape(iExtra) + "</ext>");
                }
                sXmlString.Append("</log>");
                // The file name combines a random number from 100 to 4999 with the current ticks
                // to make collisions between near-simultaneous calls unlikely. Seeding from a new
                // Guid keeps two Random instances created in the same instant from producing the
                // same number. A name clash would overwrite the earlier file.
                Random Num = new Random(Guid.NewGuid().GetHashCode());
                File.WriteAllText(FilePaths.LogDir + "log_" + Num.Next(100, 5000).ToString() + "_" + DateTime.Now.Ticks.ToString() + ".xml", sXmlString.ToString());

            }
            catch (Exception ex)
            {
                // If the original exception was null, the second call returns at once because of
                // the null check in WriteToEventLog.
                WriteToEventLog("BLUE", "Logger", ex, EventLogEntryType.Error);
                WriteToEventLog("BLUE", "Logger", e, EntryType);
            }
        }


    }
}
