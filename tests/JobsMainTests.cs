using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using RemoteAdmin.Shared;
using StandInController;
using Xunit;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// The start (S1, S2) and the main window's own jobs (M4, M5, M16, M19-M21), run through Main's
    /// handlers. The settings file in Logs is put back after each test.
    /// </summary>
    public class JobsMainTests : IDisposable
    {
        private readonly byte[] _settings;

        public JobsMainTests()
        {
            _settings = File.Exists(Settings.FileName) ? File.ReadAllBytes(Settings.FileName) : null;
        }

        public void Dispose()
        {
            Settings.AppParams.ConfigFileName = string.Empty;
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
            string marker = "S1 " + Guid.NewGuid().ToString("N");
            Common.LogError(marker);
            using (var reader = new StreamReader(new FileStream(errors, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                Assert.Contains(marker, reader.ReadToEnd());

            // the errors log made the Logs folder, where the settings are kept
            Assert.Equal(Path.Combine(Common.PathToSettings, "settingsCTK.xml"), Settings.FileName);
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
                Config.Params.RootItem.Items.Clear();
                Common.AddController(Config.Params.RootItem, ItemType.Controller, new ControllerParams { IPAddress = "127.0.0.1", Header = "ПС-2" });
                Assert.True(Config.Save(file));

                using (var main = new MainWindow(file, true))
                {
                    Assert.Contains(main.Tree.Nodes.Cast<TreeNode>(), node => node.Text == "ПС-2");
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
                Assert.True(main.Form.IsDisposed);
            }
        }

        // M5: a controller found on the network is added with the modules installed on it
        [Fact]
        public void M5_search_adds_the_controller_found_with_its_modules()
        {
            string folder = Path.Combine(Path.GetTempPath(), "m5-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var state = new State(folder);
            var controller = new TK16LService(IPAddress.Loopback, 0, state);
            controller.AddModule(new EnergyModule(state));
            controller.Start();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int portRemoteAdmin = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            new RemoteAdminService(IPAddress.Loopback, portRemoteAdmin, state).Start();
            File.WriteAllText(Path.Combine(folder, "fs", "NANDFLASH", "TK16L", "Quarerio.DM.Energy.dll"), "x");
            try
            {
                using (var main = new MainWindow())
                {
                    // menuSearchControllers_Click past the search dialog
                    List<SearchControllerResult> result;
                    main.Get<ProcessController>("_processController").SearchControllers(main.Form, "127.0.0.1", "127.0.0.1",
                        controller.Port, portRemoteAdmin, Config.Params.Password, 3000, 1000, false, out result);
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

        // M16: hanging up ends the call of the shared GSM link
        [Fact]
        public void M16_hang_up_ends_the_GSM_call()
        {
            string folder = Path.Combine(Path.GetTempPath(), "m16-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var controller = new TK16LService(IPAddress.Loopback, 0, new State(folder));
            controller.Start();
            var modem = new GsmModemService(Path.Combine(folder, "ttyGSM"), IPAddress.Loopback, controller.Port);
            modem.Start();
            try
            {
                using (var main = new MainWindow())
                {
                    ControllerParams.GSMTranster = new GSMTransfer("+79001234567", @"\\.\" + Path.Combine(folder, "ttyGSM"), 115200);
                    ControllerParams.GSMTranster.Connect();
                    Assert.True(ControllerParams.GSMTranster.Connected);

                    main.Click("menuHangup_Click");

                    Assert.False(ControllerParams.GSMTranster.Connected);
                }
            }
            finally
            {
                ControllerParams.GSMTranster = null;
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
                Application.DoEvents();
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
                Common.AddItem(Common.GetChildItem(controller, ItemType.Modules), ItemType.Energy, new ClientTK16L.Modules.Energy.EnergyParams());
                main.Form.ShowConfig();
                main.Select(main.Node(ItemType.Controller));

                main.Click("cmExpand_Click");
                Assert.True(main.Node(ItemType.Modules).IsExpanded);

                main.Click("cmCollapse_Click");
                Assert.False(main.Node(ItemType.Controller).IsExpanded);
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
                search.Hide();
            }
        }
    }
}
