// The host's part only: what the pendant's application framework does to show the status bar, with the
// stand-in site and the virtual controller's console on standard input.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;

namespace Example
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            VirtualController.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "controller.txt"));

            Form window = new Form();
            window.Text = "Teach pendant";
            window.ClientSize = new Size(640, 480);
            TafSite site = new TafSite(window);

            TpsCtrlStatusBar statusBar = new TpsCtrlStatusBar();
            statusBar.Location = new Point(0, 0);
            window.Controls.Add(statusBar);
            window.Load += delegate
            {
                statusBar.PreInstall(site, null);
                statusBar.Install(site, null);
                // Another pendant app opening a view: "view operator" or "view event" on the console.
                VirtualController.Unhandled += (word, rest) =>
                {
                    if (word == "view")
                    {
                        TpsCtrlStatusBar.ViewType type = rest == "event" ? TpsCtrlStatusBar.ViewType.Event : TpsCtrlStatusBar.ViewType.Operator;
                        window.BeginInvoke(new MethodInvoker(() => TpsCtrlStatusBar.OpenView(type)));
                    }
                };
                // The framework's user authorization: a log-on asked for through the reflector logs that user on.
                TafReflector.SubscribeCategory(site, (sender, message) =>
                {
                    LogonInfo logon = message.Data as LogonInfo;
                    if (message.Message == "Logon" && logon != null)
                    {
                        Console.WriteLine("framework: UAS Logon " + logon.User);
                        VirtualController.Execute("user " + logon.User);
                    }
                }, "UAS");
                VirtualController.StartConsole(Console.In);
            };
            Application.Run(window);
        }
    }
}
