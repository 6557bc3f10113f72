// Stand-in for the robot controller's communication layer (Dcl.IOSystem): the I/O signals and the I/O system
// subscription (console lines `signal` and `iochange`).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DRAVEVIO.Robotics.Dcl.Internal;
using VC = DRAVEVIO.Robotics.Dcl.VirtualController;

namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
    public class IOSystem : IDisposable
    {
        internal static readonly List<IOSystem> Views = new List<IOSystem>();

        private IOSystemHandler _subscribers;

        public IOSystem()
        {
            lock (VC.Sync)
            {
                Views.Add(this);
            }
        }

        /// <summary>Every signal: the virtual controller's signals carry no kind, so no filter applies.</summary>
        public IODataInfoCollection GetSignals(IOFilterType filter)
        {
            List<IODataInfo> signals = new List<IODataInfo>();
            lock (VC.Sync)
            {
                foreach (string name in VC.Signals.Keys)
                {
                    signals.Add(new IODataInfo(name));
                }
            }
            return new IODataInfoCollection(signals);
        }

        /// <summary>The handler is called whenever the I/O configuration changes (console line `iochange`).</summary>
        public void SubscribeIOSystem(IOSystemHandler handler)
        {
            lock (VC.Sync)
            {
                _subscribers += handler;
            }
        }

        public void ReadSignal(IODataInfo signal, out IOSignalState state)
        {
            lock (VC.Sync)
            {
                state = new IOSignalState(Value(signal));
            }
        }

        public void WriteSignal(IODataInfo signal, int value)
        {
            VC.Report("WriteSignal " + signal.Name + " " + value);
            lock (VC.Sync)
            {
                Value(signal);
                VC.Signals[signal.Name] = value;
            }
        }

        public void Dispose()
        {
            lock (VC.Sync)
            {
                Views.Remove(this);
            }
        }

        private static int Value(IODataInfo signal)
        {
            int value;
            if (!VC.Signals.TryGetValue(signal.Name, out value))
            {
                throw new GeneralException("No signal " + signal.Name + ".", VC.ErrFailed);
            }
            return value;
        }

        internal static void RaiseIOSystemChange()
        {
            VC.Broadcast(Views, view => VC.Raise(view._subscribers, new EventServerMsg()));
        }
    }

    public delegate void IOSystemHandler(EventServerMsg evtMsg);

    public class IODataInfo
    {
        internal IODataInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class IODataInfoCollection : ReadOnlyCollection<IODataInfo>
    {
        internal IODataInfoCollection(IList<IODataInfo> signals)
            : base(signals)
        {
        }
    }

    /// <summary>A signal filter. The virtual controller's signals carry no kind, so only All is named.</summary>
    public enum IOFilterType
    {
        All = 0
    }

    public struct IOSignalState
    {
        internal IOSignalState(int value)
        {
            Value = value;
        }

        public int Value { get; }
    }
}
