// Stand-in for the pendant framework's application-site contracts (WinCore.TPAppFwk.Base), with one site class that
// shows dialogs and launched application controls inside a host window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk.Base
{
    /// <summary>What an application control gets from the framework hosting it.</summary>
    public interface ITafSite
    {
        void GetContainerContext(object owner, out TacContainerContext context);
        TacLaunchInfo GetTacLaunchInfo(string assemblyPath, string typeName);
        void LaunchTPAppControl(ref TacLaunchInfo info, out TacContainerContext context);
    }

    /// <summary>Opens and closes dialogs on top of the pendant's screen.</summary>
    public interface ITafTPDialogSite
    {
        void OpenDialog(ref TacContainerContext ctx, Control dialog, out TacDialogStatus status);
        void CloseDialog(ref TacContainerContext ctx, Control dialog, out object result);
        bool SystemDialogOpen { get; }
    }

    /// <summary>Tells the framework which of its own UI elements stay enabled while a window is up.</summary>
    public interface ITafUIEnableStates
    {
        void SetEnabledStates(Control owner, EnableStates states);
    }

    public enum EnableStates
    {
        All_enabled,
        All_disabled
    }

    public enum TacDialogStatus
    {
        Opened,
        Failed
    }

    /// <summary>The container a control or dialog is shown in.</summary>
    public class TacContainerContext
    {
        internal TacContainerContext(object owner)
        {
            Owner = owner;
        }

        internal object Owner { get; }
    }

    /// <summary>Which application control to launch, and (written by the site) how the launch went.</summary>
    public class TacLaunchInfo
    {
        public string AssemblyName { get; set; }
        public string ControlType { get; set; }
        public object InitParam { get; set; }
        public object InitData { get; set; }
        public bool CreateNewInstance { get; set; }
        public string ResourceAssembly { get; set; }
        public string ResourceBaseName { get; set; }
        /// <summary>The running number the site gave the launched instance (from 1).</summary>
        public int InstanceID { get; set; }
        /// <summary>0 when the control was started, negative when the launch failed.</summary>
        public int Status { get; set; }
    }

    /// <summary>Launch info of an application started by the RAPID instruction UIShow.</summary>
    public class UIShowTacLaunchInfo : TacLaunchInfo
    {
        public bool NoCloseBtn { get; set; }
    }

    /// <summary>
    /// The site over one host window: dialogs are shown on top of it in a frame below the status bar, launched
    /// application controls fill the area below the status bar. All UI work runs on the window's thread.
    /// </summary>
    public class TafSite : ITafSite, ITafTPDialogSite, ITafUIEnableStates
    {
        private const int StatusBarHeight = 45;
        private const int TitleHeight = 24;

        private readonly Control _window;
        private readonly Dictionary<Control, Panel> _dialogFrames = new Dictionary<Control, Panel>();
        private int _lastInstanceId;

        public TafSite(Control window)
        {
            _window = window ?? throw new ArgumentNullException(nameof(window));
            EnabledStates = EnableStates.All_enabled;
        }

        /// <summary>The state last set through SetEnabledStates.</summary>
        public EnableStates EnabledStates { get; private set; }

        public bool SystemDialogOpen
        {
            get { return false; }
        }

        public void SetEnabledStates(Control owner, EnableStates states)
        {
            EnabledStates = states;
        }

        public void GetContainerContext(object owner, out TacContainerContext context)
        {
            context = new TacContainerContext(owner);
        }

        public void OpenDialog(ref TacContainerContext ctx, Control dialog, out TacDialogStatus status)
        {
            if (dialog == null)
            {
                status = TacDialogStatus.Failed;
                return;
            }
            OnWindowThread(() =>
            {
                Panel frame;
                if (!_dialogFrames.TryGetValue(dialog, out frame))
                {
                    // The dialog sits in a frame of its own size, which the dialog may move and resize.
                    frame = new Panel();
                    frame.Size = dialog.Size;
                    frame.Location = DialogLocation(dialog.Size);
                    dialog.Location = new Point(0, 0);
                    frame.Controls.Add(dialog);
                    _dialogFrames.Add(dialog, frame);
                    _window.Controls.Add(frame);
                }
                frame.Visible = true;
                dialog.Visible = true;
                frame.BringToFront();
            });
            ITacDialog tacDialog = dialog as ITacDialog;
            if (tacDialog != null)
            {
                OnWindowThread(tacDialog.OpenDialog);
            }
            if (ctx == null)
            {
                ctx = new TacContainerContext(dialog);
            }
            status = TacDialogStatus.Opened;
        }

        public void CloseDialog(ref TacContainerContext ctx, Control dialog, out object result)
        {
            object dialogResult = null;
            if (dialog != null)
            {
                OnWindowThread(() =>
                {
                    Panel frame;
                    if (_dialogFrames.TryGetValue(dialog, out frame))
                    {
                        _dialogFrames.Remove(dialog);
                        _window.Controls.Remove(frame);
                        frame.Controls.Remove(dialog);
                        frame.Dispose();
                    }
                    ITacDialog tacDialog = dialog as ITacDialog;
                    if (tacDialog != null)
                    {
                        tacDialog.CloseDialog(out dialogResult);
                    }
                });
            }
            result = dialogResult;
        }

        public TacLaunchInfo GetTacLaunchInfo(string assemblyPath, string typeName)
        {
            TacLaunchInfo info = new TacLaunchInfo();
            info.AssemblyName = assemblyPath;
            info.ControlType = typeName;
            return info;
        }

        /// <summary>
        /// Creates the named control type from the named assembly and shows it below the status bar. Writes
        /// InstanceID and Status into the given object: Status -1 = assembly not found, -2 = no such control type,
        /// -3 = the control could not be created or installed.
        /// </summary>
        public void LaunchTPAppControl(ref TacLaunchInfo info, out TacContainerContext context)
        {
            TacLaunchInfo launch = info;
            Control control = null;
            Assembly assembly = FindAssembly(launch.AssemblyName);
            Type type = assembly == null ? null : assembly.GetType(launch.ControlType ?? string.Empty, false, true);
            if (assembly == null)
            {
                Fail(launch, -1, "assembly not found");
            }
            else if (type == null || !typeof(Control).IsAssignableFrom(type))
            {
                Fail(launch, -2, "no control type " + launch.ControlType);
            }
            else
            {
                try
                {
                    OnWindowThread(() => control = Show(launch, type));
                    launch.InstanceID = Interlocked.Increment(ref _lastInstanceId);
                    launch.Status = 0;
                }
                catch (Exception ex)
                {
                    Fail(launch, -3, (ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex).Message);
                }
            }
            context = new TacContainerContext(control);
        }

        private Control Show(TacLaunchInfo launch, Type type)
        {
            Control control = (Control)Activator.CreateInstance(type);
            Panel frame = new Panel();
            frame.Location = new Point(0, StatusBarHeight);
            frame.Size = new Size(_window.ClientSize.Width, Math.Max(0, _window.ClientSize.Height - StatusBarHeight));
            control.Dock = DockStyle.Fill;
            frame.Controls.Add(control);
            UIShowTacLaunchInfo uiShow = launch as UIShowTacLaunchInfo;
            if (uiShow == null || !uiShow.NoCloseBtn)
            {
                frame.Controls.Add(TitleStrip(frame, launch.ControlType));
            }
            try
            {
                ITacSetupPrePhase prePhase = control as ITacSetupPrePhase;
                ITacSetup setup = control as ITacSetup;
                if ((prePhase != null && !prePhase.Install(this, launch.InitData)) || (setup != null && !setup.Install(this, launch.InitData)))
                {
                    throw new InvalidOperationException("Install returned false");
                }
            }
            catch
            {
                frame.Dispose();
                throw;
            }
            _window.Controls.Add(frame);
            frame.BringToFront();
            return control;
        }

        /// <summary>A title with a close button; closing uninstalls and disposes the launched control.</summary>
        private Control TitleStrip(Panel frame, string title)
        {
            Panel strip = new Panel();
            strip.Dock = DockStyle.Top;
            strip.Height = TitleHeight;
            strip.BackColor = SystemColors.ActiveCaption;
            Label text = new Label();
            text.Text = title;
            text.Dock = DockStyle.Fill;
            text.TextAlign = ContentAlignment.MiddleLeft;
            Button close = new Button();
            close.Text = "X";
            close.Dock = DockStyle.Right;
            close.Width = 40;
            close.Click += delegate
            {
                foreach (ITacSetup setup in frame.Controls.OfType<ITacSetup>())
                {
                    setup.Uninstall();
                }
                _window.Controls.Remove(frame);
                frame.Dispose();
            };
            strip.Controls.Add(text);
            strip.Controls.Add(close);
            return strip;
        }

        private Point DialogLocation(Size size)
        {
            Size area = _window.ClientSize;
            int x = Math.Max(0, (area.Width - size.Width) / 2);
            int y = StatusBarHeight + Math.Max(0, (area.Height - StatusBarHeight - size.Height) / 2);
            return new Point(x, y);
        }

        /// <summary>A loaded assembly of that name, else the file (as given or beside the program), else a load by name.</summary>
        private static Assembly FindAssembly(string nameOrPath)
        {
            if (string.IsNullOrEmpty(nameOrPath))
            {
                return null;
            }
            try
            {
                string simpleName = Path.GetFileName(nameOrPath);
                string extension = Path.GetExtension(simpleName).ToLowerInvariant();
                if (extension == ".dll" || extension == ".exe")
                {
                    simpleName = Path.GetFileNameWithoutExtension(simpleName);
                }
                foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (string.Equals(loaded.GetName().Name, simpleName, StringComparison.OrdinalIgnoreCase))
                    {
                        return loaded;
                    }
                }
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, nameOrPath);
                if (File.Exists(path))
                {
                    return Assembly.LoadFrom(path);
                }
                return Assembly.Load(simpleName);
            }
            catch (Exception ex) when (ex is IOException || ex is BadImageFormatException || ex is ArgumentException)
            {
                return null;
            }
        }

        private static void Fail(TacLaunchInfo launch, int status, string reason)
        {
            launch.Status = status;
            Console.Error.WriteLine("site: launch of {0} from {1} failed: {2}", launch.ControlType, launch.AssemblyName, reason);
        }

        private void OnWindowThread(Action action)
        {
            if (_window.InvokeRequired)
            {
                _window.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
