using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using StandInController;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// The stand-in controller (kernel with its account module, and RemoteAdmin) on 127.0.0.1 with a
    /// copy of the sample state, and one controller in the program's configuration tree pointing at
    /// it, as the menu "Добавить TK16L" leaves it. While it lives, the message boxes the panels show
    /// are closed with OK, the window of a long RemoteAdmin request is closed once it has shown its
    /// result, and any other dialog goes to Dialog; the lines the program logs are collected.
    /// </summary>
    internal sealed class ControllerStandIn : IDisposable
    {
        public readonly string StateFolder;
        public readonly TK16LService Kernel;
        private readonly RemoteAdminService _remoteAdmin;
        public readonly ControllerParams Controller;
        public readonly Item ControllerItem;
        public readonly List<string> Log = new List<string>();

        private bool _resultShown;
        private readonly HashSet<Form> _answered = new HashSet<Form>();

        /// <summary>
        /// Answers the dialog a panel's button opens (fills it and presses its OK)
        /// </summary>
        public Action<Form> Dialog;
        private readonly System.Windows.Forms.Timer _closeMessageBoxes = new System.Windows.Forms.Timer { Interval = 50 };
        private static readonly FieldInfo MainThis = typeof(Main).GetField("_main", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly object _mainWindow = MainThis.GetValue(null);
        private readonly Item _rootItem = Config.Params.RootItem;
        private readonly UserType _userType = Config.Params.UserType;
        private readonly string _password = Config.Params.Password;

        public ControllerStandIn()
        {
            StateFolder = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));
            CopyFolder(Path.Combine(SolutionFolder(), "stubs", "StandInController", "sample-state"), StateFolder);
            var state = new State(StateFolder);
            Kernel = new TK16LService(IPAddress.Loopback, 0, state);
            // the kernel's account module (time); the hosted modules keep static state other tests use
            Kernel.AddModule(new KernelAccountModule(state));
            Kernel.Start();
            int portRemoteAdmin = FreePort();
            _remoteAdmin = new RemoteAdminService(IPAddress.Loopback, portRemoteAdmin, state);
            _remoteAdmin.Start();

            // no main window: the panels' message boxes have no owner (another test's may be closed)
            MainThis.SetValue(null, null);
            Config.Params.RootItem = new Item();
            Config.Params.UserType = UserType.Admin;
            Config.Params.Password = Quarerio.TK16L.Common.Password.GetPasswordDefault(UserType.Admin);
            Controller = new ControllerParams { IPAddress = "127.0.0.1", PortTK16L = Kernel.Port, PortRemoteAdmin = portRemoteAdmin, AnswerTimeout = 3000 };
            ControllerItem = Common.AddController(Config.Params.RootItem, ItemType.Controller, Controller);

            Common.LogEvent += OnLog;
            _closeMessageBoxes.Tick += delegate
            {
                Form[] forms;
                try
                {
                    forms = Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException)
                {
                    return; // a request's thread opened or closed a window meanwhile: next tick
                }
                // the window of a long request waits to be closed once its result has been shown
                if (_resultShown)
                    foreach (Button close in forms.Where(f => f is Quarerio.Common.Server.FrmProgramInfo).Select(f => f.Controls.Find("btnCancel", true).Single()))
                    {
                        close.PerformClick();
                        _resultShown = false;
                    }
                // a request's result box runs on the request's thread: closed on that thread
                foreach (Form form in forms.Where(f => f.GetType().FullName.Contains("MessageBox") && _answered.Add(f)))
                {
                    Form box = form;
                    _resultShown |= box.Text == "Выполнение";
                    if (box.InvokeRequired)
                        box.BeginInvoke((MethodInvoker)delegate { box.DialogResult = DialogResult.OK; });
                    else
                        box.DialogResult = DialogResult.OK;
                }
                foreach (Form form in forms.Where(f => f.Modal && Dialog != null && _answered.Add(f) && !f.GetType().FullName.Contains("MessageBox")
                    && !(f is Quarerio.Common.Server.FrmProgramInfo) && !(f is RemoteAdmin.Client.FrmProcessSplash)))
                    Dialog(form);
            };
            _closeMessageBoxes.Start();
        }

        public void Dispose()
        {
            _closeMessageBoxes.Dispose();
            Common.LogEvent -= OnLog;
            Controller.Dispose();
            Kernel.Stop();
            _remoteAdmin.Stop();
            MainThis.SetValue(null, _mainWindow);
            Config.Params.RootItem = _rootItem;
            Config.Params.UserType = _userType;
            Config.Params.Password = _password;
            Directory.Delete(StateFolder, true);
        }

        /// <summary>
        /// The params of the controller's child of the given type
        /// </summary>
        public T Child<T>(ItemType itemType)
        {
            return (T)ControllerItem.Items.First(i => i.ItemType == itemType).ItemParams;
        }

        /// <summary>
        /// A panel as IParams.Show puts it on the main window's right side
        /// </summary>
        public static T Show<T>(IParams itemParams) where T : Control
        {
            var owner = new Panel();
            owner.CreateControl();
            itemParams.Show(owner, null);
            T panel = (T)owner.Controls[0];
            panel.CreateControl();
            return panel;
        }

        /// <summary>
        /// Runs the panel's private handler (a button's Click, a field's Validated)
        /// </summary>
        public static void Raise(Control panel, string handler)
        {
            panel.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { null, EventArgs.Empty });
        }

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// Lets the panel's callbacks through (they come back on the UI thread) until done holds
        /// </summary>
        public static bool WaitFor(Func<bool> done, int milliseconds = 5000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!done())
            {
                if (DateTime.UtcNow > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public bool Logged(string text)
        {
            lock (Log)
                return Log.Any(line => line.Contains(text));
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void OnLog(string message)
        {
            lock (Log)
                Log.Add(message);
        }

        private static string SolutionFolder()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "ClientTK16L.csproj")))
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            return folder;
        }

        private static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            foreach (string folder in Directory.GetDirectories(source))
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
        }
    }
}
