using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using RemoteAdmin.Shared;
using StandInController;
using Xunit;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// The start (S1-S3, S5, S6) and the main window's own jobs (M4, M5, M13-M21), run through Main's
    /// handlers. The settings file in Logs is put back after each test.
    /// </summary>
    public class JobsMainTests : IDisposable
    {
        /// <summary>
        /// The settings file's bytes as they were before the test, or null when there was no file.
        /// Dispose writes them back.
        /// </summary>
        private readonly byte[] _settings;

        public JobsMainTests()
        {
            // xUnit makes a new instance for every test and disposes it afterwards, so this
            // snapshot is taken once per test.
            _settings = File.Exists(Settings.FileName) ? File.ReadAllBytes(Settings.FileName) : null;
        }

        public void Dispose()
        {
            // Restoring the file does not touch the in-memory settings, so the configuration name
            // is cleared here as well. Otherwise a name set by a test would carry into the next
            // one.
            Settings.AppParams.ConfigFileName = string.Empty;
            // If there was no file before the test, the one the test made is deleted, so the next
            // test again starts without it.
            if (_settings != null)
                File.WriteAllBytes(Settings.FileName, _settings);
            else if (File.Exists(Settings.FileName))
                File.Delete(Settings.FileName);
        }

        // S1: errors always go to Logs\errorsCTK.txt; the settings come from Logs\settingsCTK.xml
        [Fact]
        public void S1_errors_are_logged_and_settings_load_from_the_settings_file()
        {
            string errors = Path.Combine(Common.PathToSettings, "errorsCTK.txt");
            BelrilixDiagnose.AddErrorsListner(errors);
            // A fresh marker, so lines left in the same log by earlier runs cannot satisfy the
            // assertion.
            string marker = "S1 " + Guid.NewGuid().ToString("N");
            Common.LogError(marker);
            // The error listener keeps the log open for writing. A reader must share ReadWrite
            // (and Delete) with that handle, or the open fails.
            using (var reader = new StreamReader(new FileStream(errors, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                Assert.Contains(marker, reader.ReadToEnd());

            // the errors log made the Logs folder, where the settings are kept
            Assert.Equal(Path.Combine(Common.PathToSettings, "settingsCTK.xml"), Settings.FileName);
            // Save a value, clear it in memory, then load. Only a value that came back from the
            // file can make the assertion pass.
            Settings.AppParams.ConfigFileName = "s1.cfg";
            Settings.Save();
            Settings.AppParams.ConfigFileName = string.Empty;
            Settings.Load();
            Assert.Equal("s1.cfg", Settings.AppParams.ConfigFileName);
        }

        // S2: Main.Init reopens the configuration the settings name
        [Fact]
        public void S2_the_window_opens_with_the_last_configuration()
        {
            string file = Path.Combine(Path.GetTempPath(), "s2-" + Guid.NewGuid().ToString("N") + ".cfg");
            try
            {
                // Emptied first, so the saved configuration holds just the ПС-2 controller.
                Config.Params.RootItem.Items.Clear();
                Common.AddController(Config.Params.RootItem, ItemType.Controller, new ControllerParams { IPAddress = "127.0.0.1", Header = "ПС-2" });
                Assert.True(Config.Save(file));

                using (var main = new MainWindow(file, true))
                {
                    Assert.Contains(main.Tree.Nodes.Cast<TreeNode>(), node => node.Text == "ПС-2");
                    // The window's title ends with the name of the configuration file it opened.
                    Assert.EndsWith(Path.GetFileName(file), main.Form.Text);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        // M4: with nothing changed the window closes without asking
        [Fact]
        public void M4_an_unchanged_configuration_closes_without_asking()
        {
            using (var main = new MainWindow(string.Empty, true))
            {
                main.Form.Close();
                // IsDisposed stands for a close that went through. A cancelled close leaves the
                // form alive, as in the failing-save test.
                Assert.True(main.Form.IsDisposed);
            }
        }

        // S3, S5, S6: Program.Main takes the switches before it opens the window (closed here once shown)
        [Fact]
        public void S3_S5_S6_the_switches_set_the_program_modes()
        {
            // Program is not public, so it is looked up by name.
            Type program = typeof(Main).Assembly.GetType("ClientTK16L.Program");
            // An empty configuration name is saved, so the window that Program.Main opens reopens
            // no configuration.
            Settings.AppParams.ConfigFileName = string.Empty;
            Settings.Save();
            // A Windows Forms timer ticks on the message loop that Program.Main runs, so it can
            // close the shown windows. Main returns only once they are closed.
            var close = new Timer { Interval = 50 };
            close.Tick += delegate
            {
                // ToArray takes a copy, because closing a form changes Application.OpenForms while
                // it is enumerated.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray().Where(f => f.Visible && (f is Main || f is Splash)))
                    form.Close();
            };
            close.Start();
            try
            {
                // Main is private and static. Invoke blocks until its message loop ends.
                program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { new[] { "-TEL4", "-factory", "-ignore_ver_on_autoreads" } });

                Assert.Equal(ProgramMode.Factory, Common.ProgramMode);
                Assert.True(Common.IgnoreVersionOnReadOnlyAutoReads);
                Assert.Equal("MAINSERVER", Common.TkClientServerId);
            }
            finally
            {
                close.Dispose();
                MainWindow.Unhook(Main.This);
                // Program.Main hooks static events. A delegate made again for the same static
                // method compares equal, so -= removes it. Left in place, these handlers would
                // outlive the test.
                Application.ThreadException -= (System.Threading.ThreadExceptionEventHandler) Delegate.CreateDelegate(
                    typeof(System.Threading.ThreadExceptionEventHandler), program, "ApplicationThreadException");
                AppDomain.CurrentDomain.UnhandledException -= (UnhandledExceptionEventHandler) Delegate.CreateDelegate(
                    typeof(UnhandledExceptionEventHandler), program, "ApplicationException");
                AppDomain.CurrentDomain.AssemblyResolve -= (ResolveEventHandler) Delegate.CreateDelegate(
                    typeof(ResolveEventHandler), program, "CurrentDomain_AssemblyResolve");
                // Puts back the statics the switches set, so later tests run without the modes.
                Common.ProgramMode = ProgramMode.None;
                Common.IgnoreVersionOnReadOnlyAutoReads = false;
                Common.TkClientServerId = "Config16L";
                BelrilixTrace.RemoveFileListener();
            }
        }

        // M4: with changes, Yes saves the configuration before the window closes
        [Fact]
        public void M4_closing_with_changes_Yes_saves_them()
        {
            string file = Path.Combine(Path.GetTempPath(), "m4-" + Guid.NewGuid().ToString("N") + ".cfg");
            try
            {
                using (var main = new MainWindow(string.Empty, true))
                using (new ModalDialogs(box => box.DialogResult = DialogResult.Yes))
                {
                    // Saving first makes this file the one the Yes answer writes to; the reload
                    // below shows that.
                    Assert.True(Config.Save(file));
                    // Added after the save, so the controller exists only in memory until the
                    // close saves it.
                    Common.AddController(Config.Params.RootItem, ItemType.Controller, new ControllerParams { IPAddress = "127.0.0.1", Header = "ПС-4" });
                    // Marks unsaved changes, so closing the window asks.
                    Config.SaveEnabled = true;

                    main.Form.Close();

                    Assert.True(main.Form.IsDisposed);
                }
                // Emptied, so ПС-4 can only come back from the file.
                Config.Params.RootItem.Items.Clear();
                Assert.True(Config.Load(file));
                Assert.Equal("ПС-4", ((ControllerParams) Common.GetChildItem(Config.Params.RootItem, ItemType.Controller).ItemParams).Header);
            }
            finally
            {
                // Leaves the shared root empty for the tests that follow.
                Config.Params.RootItem.Items.Clear();
                File.Delete(file);
            }
        }

        // M4: with changes, Yes whose save fails keeps the window open and the changes unsaved
        [Fact]
        public void M4_closing_with_changes_Yes_keeps_the_window_when_the_save_fails()
        {
            string file = Path.Combine(Path.GetTempPath(), "m4-" + Guid.NewGuid().ToString("N") + ".cfg");
            try
            {
                using (var main = new MainWindow(string.Empty, true))
                using (new ModalDialogs(box => box.DialogResult = DialogResult.Yes))
                {
                    Assert.True(Config.Save(file));
                    // The file is replaced by a folder of the same name, so saving to this path
                    // fails.
                    File.Delete(file);
                    Directory.CreateDirectory(file);
                    Config.SaveEnabled = true;

                    main.Form.Close();

                    Assert.False(main.Form.IsDisposed);
                    Assert.True(Config.SaveEnabled);
                    // Cleared so that later tests do not start with unsaved changes.
                    Config.SaveEnabled = false;
                }
            }
            finally
            {
                // The folder made in place of the file.
                Directory.Delete(file);
            }
        }

        // M13: the modem entered in the dialog is added to the tree and selected
        [Fact]
        public void M13_add_radio_modem_through_its_dialog()
        {
            using (var main = new MainWindow())
            using (new ModalDialogs(dialog =>
                {
                    ModalDialogs.Control<TextBox>(dialog, "tbxIPAddress").Text = "127.0.0.1";
                    ModalDialogs.Control<NumericUpDown>(dialog, "numTcpPort").Value = 4661;
                    ModalDialogs.Control<NumericUpDown>(dialog, "numNetNumber").Value = 5;
                    ModalDialogs.Control<Button>(dialog, "btnOK").PerformClick();
                }))
            {
                main.Click("menuAddModem_Click");

                TreeNode node = main.Node(ItemType.RadioModem);
                Assert.Same(node, main.Tree.SelectedNode);
                var modem = (RadioModemParams) ((Item) node.Tag).ItemParams;
                Assert.Equal("РМ 127.0.0.1:4661", modem.Name);
                Assert.Equal(5, modem.NetNumber);
                Assert.True(Config.SaveEnabled);
            }
        }

        // M14: once confirmed, the modem goes with the controllers under it
        [Fact]
        public void M14_delete_radio_modem_after_its_confirmation()
        {
            using (var main = new MainWindow())
            using (new ModalDialogs(box => box.DialogResult = DialogResult.OK))
            {
                Item modem = Common.AddModem(Config.Params.RootItem, new RadioModemParams());
                Common.AddController(modem, ItemType.ControllerModem, new ControllerParams { IPAddress = "127.0.0.1" });
                // The items were added straight to Config.Params. The tree shows them only after
                // ShowConfig.
                main.Form.ShowConfig();
                main.Select(main.Node(ItemType.RadioModem));

                main.Click("menuDeleteModem_Click");

                Assert.Null(Common.GetChildItem(Config.Params.RootItem, ItemType.RadioModem));
                Assert.Null(main.Node(ItemType.ControllerModem));
            }
        }

        // M15: what the preferences dialog takes is what the program reads from Config.Params
        [Fact]
        public void M15_preferences_dialog_sets_the_configuration_params()
        {
            // Config.Params is shared by all tests, so the old values are kept here and put back
            // in finally.
            UserType userType = Config.Params.UserType;
            string password = Config.Params.Password, modemPort = Config.Params.ModemPort;
            int modemSpeed = Config.Params.ModemSpeed;
            try
            {
                using (var main = new MainWindow())
                using (new ModalDialogs(dialog =>
                    {
                        ModalDialogs.Control<ComboBox>(dialog, "cbxUserType").SelectedItem = UserType.Admin;
                        ModalDialogs.Control<TextBox>(dialog, "tbxPassword").Text = "m15";
                        ModalDialogs.Control<ComboBox>(dialog, "cbxModemPort").Text = "COM7";
                        // The speed is typed as text and read back as the number 19200.
                        ModalDialogs.Control<ComboBox>(dialog, "cbxModemSpeed").Text = "19200";
                        ModalDialogs.Control<Button>(dialog, "btnOK").PerformClick();
                    }))
                {
                    main.Click("menuPreference_Click");

                    Assert.Equal(UserType.Admin, Config.Params.UserType);
                    Assert.Equal("m15", Config.Params.Password);
                    Assert.Equal("COM7", Config.Params.ModemPort);
                    Assert.Equal(19200, Config.Params.ModemSpeed);
                    Assert.True(Config.SaveEnabled);
                }
            }
            finally
            {
                Config.Params.UserType = userType;
                Config.Params.Password = password;
                Config.Params.ModemPort = modemPort;
                Config.Params.ModemSpeed = modemSpeed;
            }
        }

        // M17: About shows the program's name and version
        [Fact]
        public void M17_about_shows_the_program_version()
        {
            // Read inside the handler, because the dialog is gone once Click returns.
            string version = null;
            using (var main = new MainWindow())
            using (new ModalDialogs(dialog =>
                {
                    version = ModalDialogs.Control<Label>(dialog, "lblVersion").Text;
                    ModalDialogs.Control<Button>(dialog, "btnOK").PerformClick();
                }))
            {
                main.Click("menuAboutProgram_Click");

                Assert.Equal("Версия " + typeof(Main).Assembly.GetName().Version, version);
            }
        }

        // M5: a controller found on the network is added with the modules installed on it
        [Fact]
        public void M5_search_adds_the_controller_found_with_its_modules()
        {
            string folder = Path.Combine(Path.GetTempPath(), "m5-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var state = new State(folder);
            // Port 0 lets the system pick a free port, which is read back through controller.Port.
            var controller = new TK16LService(IPAddress.Loopback, 0, state);
            controller.AddModule(new EnergyModule(state));
            controller.Start();
            // A listener on port 0 finds a free port. It is stopped at once so that
            // RemoteAdminService can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int portRemoteAdmin = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            new RemoteAdminService(IPAddress.Loopback, portRemoteAdmin, state).Start();
            // WriteAllText creates no folders, so this relies on State having made
            // fs\NANDFLASH\TK16L. The test then expects Energy under the found controller.
            File.WriteAllText(Path.Combine(folder, "fs", "NANDFLASH", "TK16L", "Quarerio.DM.Energy.dll"), "x");
            try
            {
                using (var main = new MainWindow())
                {
                    // menuSearchControllers_Click past the search dialog
                    List<SearchControllerResult> result;
                    main.Get<ProcessController>("_processController").SearchControllers(main.Form, "127.0.0.1", "127.0.0.1",
                        controller.Port, portRemoteAdmin, Config.Params.Password, 3000, 1000, false, out result);
                    // ShowSearchResult is private. It puts the controllers found into the tree.
                    main.Call("ShowSearchResult", result);

                    Item found = Common.GetItem("127.0.0.1", Config.Params.RootItem);
                    Assert.NotNull(Common.GetChildItem(found, ItemType.Energy));
                }
            }
            finally
            {
                controller.Stop();
                Directory.Delete(folder, true);
            }
        }

        // M16: hanging up after a GSM job ends the call, also while the controller link reads: the
        // modem gets ATH, the call to the TK16L port closes, and the next job calls again
        [Fact]
        public void M16_hang_up_ends_the_GSM_call()
        {
            string folder = Path.Combine(Path.GetTempPath(), "m16-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var controller = new TK16LService(IPAddress.Loopback, 0, new State(folder));
            controller.Start();
            var modem = new GsmModemService(Path.Combine(folder, "ttyGSM"), IPAddress.Loopback, controller.Port);
            modem.Start();
            Config.Params.ModemPort = Path.Combine(folder, "ttyGSM");
            // A phone number in the address field, for a call through the modem.
            var phone = new ControllerParams { IPAddress = "+79001234567" };
            try
            {
                using (var main = new MainWindow())
                {
                    // Three rounds. The second and third pass only if a job after a hang-up calls
                    // again.
                    for (int job = 0; job < 3; job++)
                    {
                        Assert.True(phone.Connect(false));
                        // the controller link reads at the moment of the hang-up
                        var reader = new System.Threading.Thread(() =>
                        {
                            try
                            {
                                // The 10-second read is still pending when the hang-up comes. The
                                // IOException it may then end with is expected.
                                ControllerParams.GSMTranster.Read(10000);
                            }
                            catch (IOException)
                            {
                            }
                        });
                        reader.Start();

                        main.Click("menuHangup_Click");

                        Assert.False(ControllerParams.GSMTranster.Connected);
                        Assert.Equal("ATH", modem.Commands.Last());
                        // The controller notices the closed socket on its own thread, so its
                        // client list is polled until it is empty.
                        Assert.True(ControllerStandIn.WaitFor(() => ControllerStandIn.Field<List<Socket>>(controller, "_clients").Count == 0));
                        // Joined, so no reader outlives its round.
                        reader.Join();
                    }
                }
            }
            finally
            {
                phone.Dispose();
                // GSMTranster is static. It is cleared so later tests do not reuse this call.
                ControllerParams.GSMTranster = null;
                Config.Params.ModemPort = string.Empty;
                modem.Stop();
                controller.Stop();
                Directory.Delete(folder, true);
            }
        }

        // M18: a right click selects the node under the cursor, which shows its panel
        [Fact]
        public void M18_right_click_selects_the_node_under_the_cursor()
        {
            using (var main = new MainWindow(string.Empty, true))
            {
                Common.AddController(Config.Params.RootItem, ItemType.Controller, new ControllerParams { IPAddress = "127.0.0.1" });
                main.Form.ShowConfig();
                TreeNode node = main.Node(ItemType.Controller);
                // Lets the tree lay out its nodes, so node.Bounds holds real coordinates.
                Application.DoEvents();
                // The event below carries 0,0. The cursor is put on the node so the handler finds
                // it there.
                Cursor.Position = main.Tree.PointToScreen(new System.Drawing.Point(node.Bounds.X + 5, node.Bounds.Y + node.Bounds.Height / 2));

                main.Call("tvItems_MouseClick", main.Tree, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0));

                Assert.Same(node, main.Tree.SelectedNode);
                Assert.Equal("ControllerControl", main.Info.Controls[0].GetType().Name);
            }
        }

        // M19: expand all opens the whole subtree of the selected node, collapse closes it
        [Fact]
        public void M19_expand_and_collapse_the_selected_subtree()
        {
            using (var main = new MainWindow())
            {
                Item controller = Common.AddController(Config.Params.RootItem, ItemType.Controller, new ControllerParams { IPAddress = "127.0.0.1" });
                // Energy under Modules gives the Modules node a child, so it can be expanded.
                Common.AddItem(Common.GetChildItem(controller, ItemType.Modules), ItemType.Energy, new ClientTK16L.Modules.Energy.EnergyParams());
                main.Form.ShowConfig();
                main.Select(main.Node(ItemType.Controller));

                main.Click("cmExpand_Click");
                Assert.True(main.Node(ItemType.Modules).IsExpanded);

                main.Click("cmCollapse_Click");
                Assert.False(main.Node(ItemType.Controller).IsExpanded);
                // Collapse closes the whole subtree, not just the selected node.
                Assert.False(main.Node(ItemType.Modules).IsExpanded);
            }
        }

        // M20: the program's and RemoteAdmin's log lines reach the log pane; clear empties it
        [Fact]
        public void M20_log_lines_reach_the_pane_and_clear_empties_it()
        {
            using (var main = new MainWindow())
            {
                Common.Log("M20 program");
                RemoteAdmin.Client.Common.Log("M20 RemoteAdmin");
                Assert.Contains(main.Log.Items.Cast<object>(), line => line.ToString().Contains("M20 program"));
                Assert.Contains(main.Log.Items.Cast<object>(), line => line.ToString().Contains("M20 RemoteAdmin"));

                main.Click("cmClear_Click");
                Assert.Empty(main.Log.Items);
            }
        }

        // M21: Ctrl+F in the tree opens the search window the main window made for it
        [Fact]
        public void M21_ctrl_F_in_the_tree_opens_the_search_window()
        {
            using (var main = new MainWindow())
            {
                main.KeyDown(Keys.Control | Keys.F);
                SearchForm search = main.Get<SearchForm>("searchform");
                Assert.True(search.Visible);
                // Hidden, not closed, because closing a shown form disposes it.
                search.Hide();
            }
        }
    }
}
