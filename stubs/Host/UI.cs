// Stand-in for the pendant framework's log of errors raised on the pendant itself (UI): an in-memory, append-only list.
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;

namespace DRAVEVIO.Robotics.UI
{
    /// <summary>The pendant's own error log: entries are appended and read by index; listeners hear of each append.</summary>
    public static class FPLog
    {
        private static readonly object _sync = new object();
        private static readonly List<FPLogMsg> _messages = new List<FPLogMsg>();
        private static readonly OwnerHandlerList _handlers = new OwnerHandlerList();

        public static int Count
        {
            get
            {
                lock (_sync)
                {
                    return _messages.Count;
                }
            }
        }

        public static FPLogMsg Get(int index)
        {
            lock (_sync)
            {
                return _messages[index];
            }
        }

        /// <summary>Appends an entry and raises the change handlers on the calling thread.</summary>
        public static void Add(string title, string description)
        {
            FPLogMsg message = new FPLogMsg();
            message.Title = title;
            message.DescriptionInfo = description;
            lock (_sync)
            {
                _messages.Add(message);
            }
            _handlers.Raise(new FPLogEventArgs());
        }

        public static void AddChangeEventEventHandler(object owner, EventHandler handler)
        {
            _handlers.Add(owner, handler);
        }

        public static void RemoveChangeEventEventHandler(object owner, EventHandler handler)
        {
            _handlers.Remove(handler);
        }
    }

    /// <summary>One log entry; the *Resource values are resource keys, the others literal text (each may be null).</summary>
    public class FPLogMsg
    {
        internal FPLogMsg()
        {
        }

        public string TitleResource { get; internal set; }
        public string Title { get; internal set; }
        public string DescriptionInfoResource { get; internal set; }
        public string DescriptionInfo { get; internal set; }
        public string ExtendedInfoResource { get; internal set; }
        public string ExtendedInfo { get; internal set; }
    }

    /// <summary>Passed to the change handlers when an entry is appended.</summary>
    public class FPLogEventArgs : EventArgs
    {
    }
}
