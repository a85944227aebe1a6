using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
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
        private readonly string _stateFolder;
        private readonly TK16LService _service;

        public JobsStandIn()
        {
            _stateFolder = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));
            CopyFolder(SampleState(), _stateFolder);
            State state = new State(_stateFolder);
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

        public void Dispose()
        {
            Controller.Dispose();
            Config.Params.RootItem.Items.Remove(ControllerItem);
            _service.Stop();
            try { Directory.Delete(_stateFolder, true); } catch (IOException) { }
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
