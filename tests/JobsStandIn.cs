using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using StandInController;
using Xunit;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// The stand-in controller with its sample state on 127.0.0.1 (all its modules, as its Program
    /// registers them), a controller of the program's configuration pointing at it and connected
    /// as ControllerParams.Connect does it, and the main window the panels refresh their tree in.
    /// Shared by the job tests of the module panels.
    /// </summary>
    public sealed class JobsStandIn : IDisposable
    {
        public readonly ControllerParams Controller;
        public readonly Item ControllerItem;
        public readonly Main MainWindow;
        public readonly string StateFolder;
        private readonly TK16LService _service;

        public JobsStandIn()
        {
            StateFolder = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));
            CopyFolder(SampleState(), StateFolder);
            State state = new State(StateFolder);
            _service = new TK16LService(IPAddress.Loopback, 0, state);
            StandInController.Program.AddModules(_service, state);
            _service.Start();

            // Main.This is set by Main_Load; the panels' Fill* methods refresh its tree.
            MainWindow = new Main();
            typeof(Main).GetField("_main", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, MainWindow);
            Controller = new ControllerParams { IPAddress = "127.0.0.1", PortTK16L = _service.Port, AnswerTimeout = 3000 };
            ControllerItem = Common.AddController(Config.Params.RootItem, ItemType.Controller, Controller);
            Assert.True(Controller.Connect(false));
        }

        /// <summary>A module item under the controller's Modules, as Main's module detection adds it.</summary>
        public Item AddModule(ItemType type, IParams moduleParams)
        {
            Item modules = Common.GetChildItem(ControllerItem, ItemType.Modules);
            Item item = Common.GetChildItem(modules, type);
            if (item != null)
                modules.Items.Remove(item);
            return Common.AddItem(modules, type, moduleParams);
        }

        /// <summary>
        /// The controller, connected again where a panel's Complete closed the link.
        /// </summary>
        public ControllerParams Connected()
        {
            if (!Controller.Connected)
                Assert.True(Controller.Connect(false));
            return Controller;
        }

        /// <summary>The item's panel as Main shows it on selection (IParams.Show), in a window of its own.</summary>
        public static Control ShowPanel(Item item)
        {
            Form form = new Form();
            Panel owner = new Panel();
            form.Controls.Add(owner);
            ((IParams)item.ItemParams).Show(owner, null);
            Control panel = owner.Controls[0];
            // the answers are marshalled to the panel's thread (Invoke) once it has its window
            form.CreateControl();
            Assert.NotEqual(IntPtr.Zero, panel.Handle);
            return panel;
        }

        /// <summary>
        /// A journal panel's "Считать" as the button does it, with the dates set in its pickers;
        /// the window messages are pumped until the panel's Complete enables the button again
        /// (and has closed the link).
        /// Returns the panel's grid.
        /// </summary>
        public static DataGridView ReadPanel(Control panel, DateTime start, DateTime end)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            Func<string, object> field = name => panel.GetType().GetField(name, flags).GetValue(panel);
            ((DateTimePicker)field("dtpDateStart")).Value = start;
            ((DateTimePicker)field("dtpDateEnd")).Value = end;
            Button read = (Button)field("btnRead");
            panel.GetType().GetMethod("btnRead_Click", flags).Invoke(panel, new object[] { read, EventArgs.Empty });
            // well before the panel's own timeout (AnswerTimeout + 1 s), which shows a message box
            DateTime until = DateTime.Now.AddMilliseconds(2500);
            while (!read.Enabled && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(read.Enabled, "no answer");
            // where Complete closes the link, the next job connects again once it is closed
            ControllerBase controller = (ControllerBase)field("_controller");
            until = DateTime.Now.AddMilliseconds(1000);
            while (controller.ClientManager.Connected && controller.ClientManager.IsAnyWorkInProcess && DateTime.Now < until)
                Thread.Sleep(10);
            return (DataGridView)field("dataGridView");
        }

        /// <summary>
        /// A panel's export (HtmlTableExporter.MakeReport) past its save dialog: the heading that
        /// MakeReport makes for the panel's item, and the file CreateHtmpDoc writes of the grid.
        /// Returns the file's text.
        /// </summary>
        public static string Export(IParams itemParams, string info, DataGridView grid, DateTime from, DateTime to)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            Type exporter = typeof(Main).Assembly.GetType("ClientTK16L.HtmlTableExporter", true);
            object[] args = { itemParams, info, from, to, null, null };
            Assert.True((bool)exporter.GetMethod("CreateExportInfoEnergy", flags).Invoke(null, args)
                || (bool)exporter.GetMethod("CreateExportInfoEnergyPLC", flags).Invoke(null, args));
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".html");
            Assert.True((bool)exporter.GetMethod("CreateHtmpDoc").Invoke(null, new object[] { (string)args[4], file, grid }));
            string text = File.ReadAllText(file);
            File.Delete(file);
            return text;
        }

        public void Dispose()
        {
            Controller.Dispose();
            Config.Params.RootItem.Items.Remove(ControllerItem);
            _service.Stop();
            // The hosted RadioPort and ModbusUniversal modules live on for the whole test process
            // (their settings and trace are static): their folders stay, their trace listener goes.
            BelrilixTrace.RemoveFileListener();
        }

        private static string SampleState()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "stubs", "StandInController", "sample-state");
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }

    [CollectionDefinition("Jobs")]
    public class JobsCollection : ICollectionFixture<JobsStandIn>
    {
    }

    /// <summary>
    /// One answer of the controller, as the handler a panel sets on ControllerBase receives it.
    /// </summary>
    public sealed class Answer<T>
    {
        private readonly ManualResetEvent _done = new ManualResetEvent(false);
        private TMy_Exception _exception;
        private ErrorCode _errorCode;
        private T _value;

        public void Done(TMy_Exception exc, ErrorCode errorCode, T value)
        {
            _exception = exc;
            _errorCode = errorCode;
            _value = value;
            _done.Set();
        }

        /// <summary>The answer's value, once it came without an exception and with ErrorCode OK.</summary>
        public T Wait()
        {
            Assert.True(_done.WaitOne(5000), "no answer");
            Assert.Null(_exception);
            Assert.Equal(ErrorCode.OK, _errorCode);
            return _value;
        }
    }
}
