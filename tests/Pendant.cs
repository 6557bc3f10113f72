// Test helpers: the real status bar installed in a shown window with the stand-in site, on one UI thread.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A pendant window with the status bar installed, over a virtual controller set up from console lines.</summary>
    internal sealed class Pendant : IDisposable
    {
        private static Thread _uiThread;
        private static SynchronizationContext _ui;

        public readonly Form Window;
        public readonly TafSite Site;
        public readonly TpsCtrlStatusBar Bar;

        /// <summary>Runs a test body on the one UI thread every window of the tests lives on.</summary>
        public static void Run(Action<Pendant> body, params string[] controllerLines)
        {
            Exception failure = null;
            UiThread().Send(_ =>
            {
                try
                {
                    using (Pendant pendant = new Pendant(controllerLines))
                    {
                        body(pendant);
                    }
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            }, null);
            if (failure != null)
            {
                throw new Exception(failure.Message, failure);
            }
        }

        private Pendant(string[] controllerLines)
        {
            VirtualController.Reset();
            foreach (string line in controllerLines)
            {
                VirtualController.Execute(line);
            }
            Window = new Form();
            Window.ClientSize = new System.Drawing.Size(640, 480);
            Window.Show();
            Site = new TafSite(Window);
            Bar = new TpsCtrlStatusBar();
            Window.Controls.Add(Bar);
            Bar.PreInstall(Site, null);
            Bar.Install(Site, null);
            Pump(() => false, 50);
        }

        /// <summary>One device console line.</summary>
        public void Do(params string[] lines)
        {
            foreach (string line in lines)
            {
                VirtualController.Execute(line);
            }
            Application.DoEvents();
        }

        /// <summary>Pumps the message loop until the condition holds or the time is up; returns the condition.</summary>
        public static bool Pump(Func<bool> until, int milliseconds = 3000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return until();
        }

        /// <summary>Runs the action and returns what it wrote to standard error.</summary>
        public static string Errors(Action action)
        {
            System.IO.TextWriter error = Console.Error;
            System.IO.StringWriter errors = new System.IO.StringWriter();
            Console.SetError(errors);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(error);
            }
            return errors.ToString();
        }

        public StatusBarPictureBox Strip
        {
            get { return Bar.Controls.OfType<StatusBarPictureBox>().Single(); }
        }

        /// <summary>The dialog the site holds in the window (inside its frame), or null.</summary>
        public T Dialog<T>() where T : Control
        {
            return Window.Controls.Cast<Control>().SelectMany(frame => frame.Controls.Cast<Control>()).OfType<T>().LastOrDefault();
        }

        public static T Field<T>(object owner, string name)
        {
            Type type = owner.GetType();
            FieldInfo field = null;
            while (field == null && type != null)
            {
                field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                type = type.BaseType;
            }
            return (T)field.GetValue(owner);
        }

        public void Dispose()
        {
            ((DRAVEVIO.Robotics.Taf.Base.ITacSetup)Bar).Uninstall();
            Bar.Dispose();
            Window.Dispose();
            Application.DoEvents();
        }

        private static SynchronizationContext UiThread()
        {
            if (_uiThread == null)
            {
                ManualResetEvent ready = new ManualResetEvent(false);
                _uiThread = new Thread(() =>
                {
                    _ui = new WindowsFormsSynchronizationContext();
                    SynchronizationContext.SetSynchronizationContext(_ui);
                    ready.Set();
                    Application.Run();
                });
                _uiThread.IsBackground = true;
                _uiThread.SetApartmentState(ApartmentState.STA);
                _uiThread.Start();
                ready.WaitOne();
            }
            return _ui;
        }
    }
}
