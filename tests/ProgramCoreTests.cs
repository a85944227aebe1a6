using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ClientTK16L;
using ClientTK16L.Modules.Energy;
using Quarerio.Energy.Common;
using Xunit;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// The configuration tree jobs of the main window (M1-M12), run through Config and Common.
    /// </summary>
    public class ProgramCoreTests
    {
        private static Item AddEnergyController(Item root, string header, out Item energy)
        {
            ControllerParams cp = new ControllerParams();
            cp.IPAddress = "127.0.0.1";
            cp.Header = header;
            Item controller = Common.AddController(root, ItemType.Controller, cp);
            // The energy module goes under the controller's Modules child.
            energy = Common.AddItem(Common.GetChildItem(controller, ItemType.Modules), ItemType.Energy, new EnergyParams());
            return controller;
        }

        private static Item AddMeter(Item point, string serial, enum_Energy_Meter_Type type)
        {
            MeterEnergyParams mep = new MeterEnergyParams();
            mep.SerialNumber = serial;
            mep.MeterType = type;
            Item meter;
            Assert.True(Common.AddMeter(point, mep, true, out meter));
            return meter;
        }

        // M1-M3: the tree, its owners and the password come back from the saved file; the
        // password is not stored in plain text.
        [Fact]
        public void SavedConfigurationOpensAgain()
        {
            // The password is static and shared by all tests, so it is saved here and restored.
            string password = Config.Params.Password;
            try
            {
                SaveAndOpen();
            }
            finally
            {
                // Controllers connect with the configured password, so other tests get it back.
                Config.Params.Password = password;
            }
        }

        private static void SaveAndOpen()
        {
            // Save and Load work on the static root, so it is cleared of other tests' items.
            Config.Params.RootItem.Items.Clear();
            Item energy;
            AddEnergyController(Config.Params.RootItem, "ПС-1", out energy);
            PointEnergyParams pep = new PointEnergyParams();
            pep.ID = "T1";
            Item point;
            Assert.True(Common.AddPoint(energy, pep, true, out point));
            AddMeter(point, "100200", enum_Energy_Meter_Type.Mercury);
            Config.Params.Password = "пароль-123";

            string file = Path.Combine(Path.GetTempPath(), "ProgramCoreTests.cfg");
            Assert.True(Config.Save(file));
            // The file must not hold the password in plain text.
            Assert.DoesNotContain("пароль-123", File.ReadAllText(file));
            // The password is cleared so that its value after Load can only have come from the
            // file.
            Config.Params.Password = string.Empty;

            Assert.True(Config.Load(file));
            Assert.Equal("пароль-123", Config.Params.Password);
            Assert.Equal(file, Settings.AppParams.ConfigFileName);
            Item controller = Common.GetItem("ПС-1", Config.Params.RootItem);
            Assert.NotNull(controller);
            Item meter = Common.GetChildItem(controller, ItemType.MeterEnergy);
            Assert.Equal("100200", ((MeterEnergyParams)meter.ItemParams).SerialNumber);
            Assert.Same(controller, Common.GetParentItem(meter, ItemType.Controller));
        }

        // M6/M7: a controller gets its fixed children, a radio-modem controller also the virtual
        // ports; the root is sorted; deleting removes the subtree.
        [Fact]
        public void ControllerIsAddedWithItsChildrenAndDeleted()
        {
            Item root = new Item();
            Item energy;
            Item second = AddEnergyController(root, "Б", out energy);
            Item first = AddEnergyController(root, "А", out energy);
            // "Б" was added first but "А" is at index 0, because the root is sorted by header.
            Assert.Same(first, root.Items[0]);
            // The fixed children of a controller, in this order.
            Assert.Equal(new[] { ItemType.Administration, ItemType.Network, ItemType.Time, ItemType.Modem, ItemType.JournalUSPD, ItemType.Modules },
                first.Items.ConvertAll(i => i.ItemType).ToArray());

            ControllerModemParams cmp = new ControllerModemParams();
            cmp.NumberTK = 5;
            Item viaModem = Common.AddController(root, ItemType.ControllerModem, cmp);
            Assert.NotNull(Common.GetChildItem(viaModem, ItemType.VirtualPorts));

            Common.DeleteItem(second);
            Assert.Null(Common.GetItem("Б", root));
        }

        // M8-M11: a Mercury meter gets the three stores, another type loses them; a node and a
        // device are deleted.
        [Fact]
        public void MeterStoresFollowTheMeterTypeAndNodesAreDeleted()
        {
            Item energy;
            // A root of its own, so the static configuration is not touched.
            AddEnergyController(new Item(), "ПС", out energy);
            PointEnergyParams pep = new PointEnergyParams();
            pep.ID = "T2";
            Item point;
            Assert.True(Common.AddPoint(energy, pep, true, out point));
            Item meter = AddMeter(point, "1", enum_Energy_Meter_Type.Mercury);
            // A Mercury meter has 7 children, 3 of them the stores; after SET_4TM, 7 - 3 = 4
            // remain.
            Assert.Equal(7, meter.Items.Count);

            MeterEnergyParams mep = (MeterEnergyParams)meter.ItemParams;
            mep.MeterType = enum_Energy_Meter_Type.SET_4TM;
            Assert.True(Common.SetMeterState(meter, mep));
            Assert.Equal(4, meter.Items.Count);
            Assert.Null(Common.GetChildItem(meter, ItemType.PowerStore));

            Common.DeleteItem(meter);
            Assert.Empty(point.Items);
            Common.DeleteItem(point);
            Assert.Empty(energy.Items);
        }

        // M12: a meter copied onto a point is a deep copy under a new serial, with its own stores.
        [Fact]
        public void PastedMeterIsADeepCopyWithANewSerial()
        {
            Config.Params.RootItem.Items.Clear();
            Item energy;
            AddEnergyController(Config.Params.RootItem, "ПС-2", out energy);
            PointEnergyParams pep = new PointEnergyParams();
            pep.ID = "T3";
            Item point;
            Assert.True(Common.AddPoint(energy, pep, true, out point));
            Item meter = AddMeter(point, "555", enum_Energy_Meter_Type.Mercury);

            // A bare Main: ShowConfig fills the tree from the static root.
            using (Main main = new Main())
            {
                main.ShowConfig();
                TreeView tree = (TreeView)Field(main, "tvItems");
                ((ToolStripMenuItem)Field(main, "cmCopyDeviceTi")).Tag = meter;
                // The selected node is the paste target.
                tree.SelectedNode = FindNode(tree.Nodes, point);
                typeof(Main).GetMethod("cmPasteDeviceTi_Click", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(main, new object[] { null, null });
            }

            Assert.Equal(2, point.Items.Count);
            // The copy is added after the original, so it is at index 1.
            MeterEnergyParams copy = (MeterEnergyParams)point.Items[1].ItemParams;
            Assert.NotSame(meter.ItemParams, copy);
            Assert.StartsWith("Copy", copy.SerialNumber);
            Assert.Equal(enum_Energy_Meter_Type.Mercury, copy.MeterType);
            Assert.NotNull(Common.GetChildItem(point.Items[1], ItemType.CommandStore));
            Assert.Equal("555", ((MeterEnergyParams)meter.ItemParams).SerialNumber);
        }

        // S4: -rtc sets ProgramMode.TestRtc, which shows the time panel's RTC read button.
        [Fact]
        public void RtcModeShowsTheRtcReadButton()
        {
            ProgramMode saved = Common.ProgramMode;
            try
            {
                Common.ProgramMode = ProgramMode.None;
                using (TimeControl plain = new TimeControl())
                    Assert.False(((Button)Field(plain, "btnReadTimeRtc")).Visible);
                Common.ProgramMode |= ProgramMode.TestRtc;
                using (TimeControl rtc = new TimeControl())
                    Assert.True(((Button)Field(rtc, "btnReadTimeRtc")).Visible);
            }
            finally
            {
                // ProgramMode is static; other tests get their mode back.
                Common.ProgramMode = saved;
            }
        }

        private static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        private static TreeNode FindNode(TreeNodeCollection nodes, Item item)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Tag == item) return node;
                TreeNode found = FindNode(node.Nodes, item);
                if (found != null) return found;
            }
            return null;
        }
    }
}
