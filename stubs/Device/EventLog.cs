// Stand-in for the robot controller's communication layer (Dcl): the controller's event log. Every EventLog is a
// view on the one log of the virtual controller (console lines `domain` and `event`).
using System;
using System.Collections;
using System.Collections.Generic;
using VC = DRAVEVIO.Robotics.Dcl.VirtualController;

namespace DRAVEVIO.Robotics.Dcl
{
    public class EventLog : IDisposable
    {
        internal static readonly List<EventLog> Views = new List<EventLog>();

        /// <summary>
        /// Event-log domains: `(DomainType)N` is domain number N. The special values are negative so that they never
        /// meet a numbered domain.
        /// </summary>
        public enum DomainType
        {
            /// <summary>Every domain.</summary>
            ALL = -1,
            /// <summary>Not a domain: the log-file writer's start value.</summary>
            UNKNOWN = -2,
            /// <summary>Messages made on the pendant itself.</summary>
            Base = -3,
            COMMON = 0,
            OPERATIONAL = 1,
            SYSTEM = 2,
            HARDWARE = 3,
            PROGRAM = 4,
            MOTION = 5,
            IO = 6,
            USER = 7,
            INTERNAL = 8,
            PROCESS = 9,
            CONFIGURATION = 10,
            RAPID = 11
        }

        public EventLog(DomainType domain)
        {
            Domain = domain;
            lock (VC.Sync)
            {
                Views.Add(this);
            }
        }

        /// <summary>The domain this view reads and clears (ALL = every domain).</summary>
        public DomainType Domain { get; set; }

        /// <summary>
        /// Raised with e = the new EventMessage when a message of any domain is logged: Domain only chooses what
        /// GetEvents reads and Clear clears (the event view filters new messages by its domain itself).
        /// </summary>
        public event EventHandler NewMsg;

        /// <summary>Starts the log system; the virtual controller's texts are not translated, so there is nothing to do.</summary>
        public static void Init(string language)
        {
        }

        public static void Close()
        {
        }

        /// <summary>Every read starts at the oldest message already, so there is nothing to do.</summary>
        public static void StartSeqNoFromBeginning()
        {
        }

        /// <summary>ALL first, then the enabled domains in number order.</summary>
        public static DomainType[] GetEnabledDomains()
        {
            lock (VC.Sync)
            {
                List<DomainType> domains = new List<DomainType>();
                domains.Add(DomainType.ALL);
                foreach (int number in VC.Domains.Keys)
                {
                    domains.Add((DomainType)number);
                }
                return domains.ToArray();
            }
        }

        public static string GetEventLogDescription(DomainType domain)
        {
            if (domain == DomainType.ALL)
            {
                return "All";
            }
            lock (VC.Sync)
            {
                string description;
                return VC.Domains.TryGetValue((int)domain, out description) ? description : domain.ToString();
            }
        }

        /// <summary>The messages of this view's domain, oldest first.</summary>
        public EventList GetEvents()
        {
            EventList events = new EventList();
            lock (VC.Sync)
            {
                foreach (EventMessage message in VC.Events)
                {
                    if (Shows(message))
                    {
                        events.Add(message);
                    }
                }
            }
            return events;
        }

        /// <summary>Clears this view's domain; GeneralException 0xC0048415 without the grant UAS_EVENTLOG_CLEAR.</summary>
        public void Clear()
        {
            VC.Report("Clear " + Domain);
            lock (VC.Sync)
            {
                CheckClearRight();
                VC.Events.RemoveAll(Shows);
            }
        }

        /// <summary>Clears every domain; GeneralException 0xC0048415 without the grant UAS_EVENTLOG_CLEAR.</summary>
        public void ClearAll()
        {
            VC.Report("ClearAll");
            lock (VC.Sync)
            {
                CheckClearRight();
                VC.Events.Clear();
            }
        }

        public void Dispose()
        {
            lock (VC.Sync)
            {
                Views.Remove(this);
            }
        }

        private static void CheckClearRight()
        {
            if (!VC.Grants.Contains("UAS_EVENTLOG_CLEAR"))
            {
                throw new GeneralException("The user may not clear the event log.", VC.ErrNoDeleteAccess);
            }
        }

        private bool Shows(EventMessage message)
        {
            return Domain == DomainType.ALL || message.Domain == Domain;
        }

        internal static void RaiseNewMsg(EventMessage message)
        {
            VC.Broadcast(Views, view => VC.Raise(view.NewMsg, view, message));
        }
    }

    public enum EventType
    {
        Error,
        Warning,
        Info,
        Information = Info,
        ConfirmYes,
        ConfirmNo
    }

    /// <summary>One event-log message.</summary>
    public class EventMessage : EventArgs
    {
        /// <param name="number">The message's sequence number.</param>
        public EventMessage(EventType type, EventLog.DomainType domain, int number, DateTime time)
        {
            Type = type;
            Domain = domain;
            SequenceNumber = number;
            Time = time;
            Arguments = new string[0];
        }

        public string Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Consequences { get; internal set; }

        public string Causes { get; internal set; }

        public string Actions { get; internal set; }

        public EventType Type { get; }

        public DateTime Time { get; }

        public EventLog.DomainType Domain { get; }

        public int SequenceNumber { get; }

        public string[] Arguments { get; internal set; }
    }

    /// <summary>EventMessages, oldest first.</summary>
    public class EventList : ArrayList
    {
    }
}
