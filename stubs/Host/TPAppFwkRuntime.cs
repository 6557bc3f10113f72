// Stand-in for the pendant framework's runtime (WinCore.TPAppFwkRuntime): an in-process message reflector,
// published and subscribed by category.
using System;
using System.Collections.Generic;
using System.Threading;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime
{
    public delegate void TafReflectorEventHandler(object sender, TafReflectionMessage message);

    /// <summary>Implemented by owners that keep an object alive while a delivery to them is in progress.</summary>
    public interface IPendingEventHandlerObjects
    {
        void AddPendingObject(object obj);
        void RemovePendingObject(object obj);
    }

    /// <summary>A message between pendant applications: a category, a message text and optional data.</summary>
    public class TafReflectionMessage
    {
        public TafReflectionMessage(string category, string message)
            : this(category, message, null)
        {
        }

        public TafReflectionMessage(string category, string message, object originator)
        {
            Category = category;
            Message = message;
            Originator = originator;
        }

        public string Category { get; }
        public string Message { get; }
        public object Data { get; set; }
        /// <summary>The object that sent the message (null when not given).</summary>
        public object Originator { get; }
    }

    /// <summary>The Data of a TPX_OP_MESSAGE_RESPONSE answer: which button or list row another application chose.</summary>
    public class OPMessageResponse
    {
        public object Originator { get; set; }
        public string ButtonText { get; set; }
        public int ButtonIndex { get; set; }
        public int ListIndex { get; set; }
    }

    /// <summary>
    /// Delivers each message synchronously to every handler subscribed to its category, on the thread the handler
    /// subscribed from (the UI thread) when that thread has a synchronization context.
    /// </summary>
    public static class TafReflector
    {
        private static readonly object _sync = new object();
        private static readonly List<Subscription> _subscriptions = new List<Subscription>();

        public static void SubscribeCategory(object subscriber, TafReflectorEventHandler handler, params string[] categories)
        {
            lock (_sync)
            {
                foreach (string category in categories)
                {
                    _subscriptions.Add(new Subscription(subscriber, handler, category));
                }
            }
        }

        /// <summary>Removes, for each category, the last subscription whose handler equals the given delegate.</summary>
        public static void UnsubscribeCategory(object subscriber, TafReflectorEventHandler handler, params string[] categories)
        {
            lock (_sync)
            {
                foreach (string category in categories)
                {
                    int index = _subscriptions.FindLastIndex(s => s.Category == category && s.Handler == handler);
                    if (index >= 0)
                    {
                        _subscriptions.RemoveAt(index);
                    }
                }
            }
        }

        public static void SendTafReflectorMessage(TafReflectionMessage message)
        {
            List<Subscription> receivers;
            lock (_sync)
            {
                receivers = _subscriptions.FindAll(s => s.Category == message.Category);
            }
            foreach (Subscription receiver in receivers)
            {
                Action deliver = () => PendingDelivery.Run(receiver.Subscriber, message, () => receiver.Handler(message.Originator, message));
                if (receiver.Context != null)
                {
                    receiver.Context.Send(_ => deliver(), null);
                }
                else
                {
                    deliver();
                }
            }
        }

        /// <summary>Re-enables the framework window's close button; this stand-in has none, so nothing changes.</summary>
        public static void ActivateTafCloseButton()
        {
        }

        /// <summary>The framework's "refresh the status bar" event.</summary>
        public static class UpdateStatusBar
        {
            private static readonly OwnerHandlerList _handlers = new OwnerHandlerList();

            public static void Add(object owner, EventHandler handler)
            {
                _handlers.Add(owner, handler);
            }

            public static void Remove(object owner, EventHandler handler)
            {
                _handlers.Remove(handler);
            }

            /// <summary>Raises the event on the calling thread (what the framework does when the bar must be redrawn).</summary>
            public static void Raise()
            {
                _handlers.Raise(EventArgs.Empty);
            }
        }

        private sealed class Subscription
        {
            public Subscription(object subscriber, TafReflectorEventHandler handler, string category)
            {
                Subscriber = subscriber;
                Handler = handler;
                Category = category;
                Context = SynchronizationContext.Current;
            }

            public SynchronizationContext Context { get; }
            public object Subscriber { get; }
            public TafReflectorEventHandler Handler { get; }
            public string Category { get; }
        }
    }

    /// <summary>Event handlers registered with their owner, raised on the calling thread with (null, args).</summary>
    internal sealed class OwnerHandlerList
    {
        private readonly List<KeyValuePair<object, EventHandler>> _handlers = new List<KeyValuePair<object, EventHandler>>();

        public void Add(object owner, EventHandler handler)
        {
            lock (_handlers)
            {
                _handlers.Add(new KeyValuePair<object, EventHandler>(owner, handler));
            }
        }

        /// <summary>Removes the last registration of an equal delegate.</summary>
        public void Remove(EventHandler handler)
        {
            lock (_handlers)
            {
                int index = _handlers.FindLastIndex(entry => entry.Value == handler);
                if (index >= 0)
                {
                    _handlers.RemoveAt(index);
                }
            }
        }

        public void Raise(EventArgs args)
        {
            List<KeyValuePair<object, EventHandler>> handlers;
            lock (_handlers)
            {
                handlers = new List<KeyValuePair<object, EventHandler>>(_handlers);
            }
            foreach (KeyValuePair<object, EventHandler> entry in handlers)
            {
                PendingDelivery.Run(entry.Key, args, () => entry.Value(null, args));
            }
        }
    }

    /// <summary>Runs one delivery, registering the delivered object with an owner that asks to keep it while pending.</summary>
    internal static class PendingDelivery
    {
        public static void Run(object owner, object delivered, Action deliver)
        {
            IPendingEventHandlerObjects pending = owner as IPendingEventHandlerObjects;
            if (pending != null)
            {
                pending.AddPendingObject(delivered);
            }
            try
            {
                deliver();
            }
            finally
            {
                if (pending != null)
                {
                    pending.RemovePendingObject(delivered);
                }
            }
        }
    }
}
