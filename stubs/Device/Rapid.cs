// Stand-in for the controller's RAPID domain (Dcl.Rapid): tasks, task selection panel, execution state and build
// errors, as views on the virtual controller's RAPID state (see VirtualController.Rapid.cs).
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>Only Normal tasks run RAPID programs the operator starts; Static and SemiStatic run in the background.</summary>
    public enum TaskType
    {
        Normal,
        Static,
        SemiStatic
    }

    public enum TaskSelectionState
    {
        Activated,
        Deactivated
    }

    /// <summary>Execution state of one task. RapidRunning is another name for Running.</summary>
    public enum ExecutionState
    {
        Stopped = 0,
        Running = 1,
        RapidRunning = Running
    }

    /// <summary>Execution state of RAPID as a whole.</summary>
    public enum ExecutionStatus
    {
        Stopped,
        Running
    }

    public enum ExecutionCycle
    {
        None,
        Once,
        Forever,
        Unknown
    }

    public enum ExecutionLevel
    {
        Normal,
        User,
        Trap
    }

    /// <summary>Name and type of one RAPID task.</summary>
    public class TaskInfo
    {
        internal TaskInfo(VirtualController.RapidTaskState state)
        {
            State = state;
        }

        internal VirtualController.RapidTaskState State { get; }

        public string Name
        {
            get { return State.Name; }
        }

        public TaskType Type
        {
            get { return State.Type; }
        }
    }

    /// <summary>A build error of a task's program, shown as an event message.</summary>
    public class BuildError : EventMessage
    {
        internal BuildError(string task, string module, int line, string text, DateTime time)
            : base(EventType.Error, default(EventLog.DomainType), 0, time)
        {
            Task = task;
            Module = module;
            Line = line;
            Title = text;
            Description = text;
        }

        public string Task { get; }

        public string Module { get; }

        public int Line { get; }
    }

    /// <summary>A view on the RAPID domain of the virtual controller.</summary>
    public class Rapid : IDisposable
    {
        public delegate void RapidExecutionStateChangeHandler(object sender, ExecutionStateArgs args);

        public delegate void TaskPanelEventHandler(object sender, TaskPanelEventArgs e);

        /// <summary>The execution state of every task.</summary>
        public class ExecutionStateArgs : EventArgs
        {
            internal ExecutionStateArgs(TaskExecutionState[] tasks)
            {
                Task = tasks;
            }

            public TaskExecutionState[] Task { get; }
        }

        public class TaskExecutionState
        {
            public string Name { get; set; }

            public ExecutionState State { get; set; }
        }

        public class TaskPanelEventArgs : EventArgs
        {
        }

        /// <summary>One row of the task selection panel.</summary>
        public class TaskPanelItem
        {
            internal TaskPanelItem(string name, TaskSelectionState state, bool motion)
            {
                Name = name;
                State = state;
                Motion = motion;
            }

            public string Name { get; }

            public TaskSelectionState State { get; }

            /// <summary>True for a motion task.</summary>
            public bool Motion { get; }
        }

        public event RapidExecutionStateChangeHandler ExecutionStateChange;

        public event TaskPanelEventHandler TaskPanelChanged;

        public Rapid()
        {
            VirtualController.AddRapidView(this);
        }

        public TaskInfo[] Tasks
        {
            get
            {
                lock (VirtualController.Sync)
                {
                    return VirtualController.RapidTasks.ConvertAll(t => new TaskInfo(t)).ToArray();
                }
            }
        }

        /// <summary>Running while any task runs.</summary>
        public ExecutionStatus Execution
        {
            get
            {
                lock (VirtualController.Sync)
                {
                    bool running = VirtualController.RapidTasks.Exists(t => t.State == ExecutionState.Running);
                    return running ? ExecutionStatus.Running : ExecutionStatus.Stopped;
                }
            }
        }

        public TaskPanelItem[] GetTaskPanel()
        {
            lock (VirtualController.Sync)
            {
                return VirtualController.RapidTasks.ConvertAll(t => new TaskPanelItem(t.Name, t.Panel, t.Motion)).ToArray();
            }
        }

        public void Dispose()
        {
            VirtualController.RemoveRapidView(this);
        }

        internal void OnExecutionStateChange(ExecutionStateArgs args)
        {
            RapidExecutionStateChangeHandler handler = ExecutionStateChange;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        internal void OnTaskPanelChanged(TaskPanelEventArgs args)
        {
            TaskPanelEventHandler handler = TaskPanelChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }

    /// <summary>A view on one RAPID task of the virtual controller.</summary>
    public class Task : IDisposable
    {
        public delegate void PCPChangeHandler(object sender, PCPArgs args);

        /// <summary>Result of a program build: Status 0 = built without errors.</summary>
        public class BuildStatusArgs : EventArgs
        {
            internal BuildStatusArgs(int status)
            {
                Status = status;
            }

            public int Status { get; }
        }

        public class PCPArgs : EventArgs
        {
        }

        private readonly VirtualController.RapidTaskState _state;

        /// <summary>Raised with sender = this task and e = BuildStatusArgs.</summary>
        public event EventHandler BuildStatus;

        /// <summary>Program pointer changes; the virtual controller has no program pointer and never raises it.</summary>
        public event PCPChangeHandler PCPChange;

        public Task(TaskInfo info)
        {
            _state = info.State;
            VirtualController.AddRapidView(this);
        }

        internal VirtualController.RapidTaskState State
        {
            get { return _state; }
        }

        public ExecutionState ExecutionState
        {
            get
            {
                lock (VirtualController.Sync)
                {
                    return _state.State;
                }
            }
        }

        public BuildError[] GetBuildErrors()
        {
            lock (VirtualController.Sync)
            {
                List<BuildError> errors = new List<BuildError>();
                foreach (VirtualController.RapidBuildErrorState error in _state.BuildErrors)
                {
                    errors.Add(new BuildError(_state.Name, error.Module, error.Line, error.Text, error.Time));
                }
                return errors.ToArray();
            }
        }

        public void Dispose()
        {
            VirtualController.RemoveRapidView(this);
        }

        internal void OnBuildStatus(BuildStatusArgs args)
        {
            EventHandler handler = BuildStatus;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
