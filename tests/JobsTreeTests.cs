using System.Windows.Forms;
using ClientTK16L.Modules.Discovery;
using ClientTK16L.Modules.Energy;
using ClientTK16L.Modules.PIKA16;
using ClientTK16L.Modules.PLC;
using ClientTK16L.Modules.TMDA;
using Quarerio.Energy.Common;
using Xunit;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// T rows: selecting an item of each type in the main window's tree shows its panel
    /// in the right pane.
    /// </summary>
    public class JobsTreeTests
    {
        /// <summary>
        /// A configuration holding every item type, built as Common builds it for M5/M6/M8/M10/M13
        /// </summary>
        private static void BuildConfig()
        {
            // Every ItemType in the theory must be reachable from this tree. Types not added here
            // by name (Administration, Time, the PLC stores and others) have to come from what the
            // Common.Add* calls add themselves.
            Item root = Config.Params.RootItem;
            Item controller = Common.AddController(root, ItemType.Controller, new ControllerParams { IPAddress = "127.0.0.1" });
            Item modules = Common.GetChildItem(controller, ItemType.Modules);

            Item energy = Common.AddItem(modules, ItemType.Energy, new EnergyParams());
            Item point;
            // The point and meter give the PointEnergy and MeterEnergy rows an item to select.
            Common.AddPoint(energy, new PointEnergyParams { ID = "T1" }, false, out point);
            Item meter;
            Common.AddMeter(point, new MeterEnergyParams { SerialNumber = "1", MeterType = enum_Energy_Meter_Type.Mercury }, false, out meter);

            Common.AddItem(modules, ItemType.UK, new UKParams());
            Common.AddItem(Common.AddItem(modules, ItemType.RadioPort, new RadioPortParams()), ItemType.DeviceRP, new DeviceRPParams());
            Common.AddItem(Common.AddItem(modules, ItemType.TMDA, new TMDAParams()), ItemType.DeviceTMDA, new DeviceTMDAParams());
            Common.AddItem(Common.AddItem(modules, ItemType.PIKA16, new PIKA16Params()), ItemType.DevicePIKA16, new DevicePIKA16Params());
            Common.AddItem(Common.AddItem(modules, ItemType.Modbus, new ModbusParams()), ItemType.DeviceModbus, new DeviceModbusParams());
            Item plc = Common.AddItem(modules, ItemType.PLC, new PLCParams());
            Item device;
            Common.AddDevicePLC(plc, new DevicePLCParams(), false, out device);
            // meter is reused as the out target; only the item in the tree matters.
            Common.AddMeterPLC(device, new MeterPLCParams(), false, out meter);
            Common.AddItem(modules, ItemType.Discovery, new DiscoveryParams());

            // The radio modem sits at the root and holds a ControllerModem, whose VirtualPorts
            // child serves T16.
            Item modem = Common.AddModem(root, new RadioModemParams());
            Common.AddController(modem, ItemType.ControllerModem, new ControllerModemParams());
        }

        [Theory]
        [InlineData(ItemType.Controller, "ControllerControl")]                        // T1
        [InlineData(ItemType.Administration, "AdminControl")]                         // T2
        [InlineData(ItemType.JournalUSPD, "JournalUspdControl")]                      // T3
        [InlineData(ItemType.Energy, "EnergyControl")]                                // T4
        [InlineData(ItemType.PointEnergy, "PointEnergyControl")]                      // T5
        [InlineData(ItemType.MeterEnergy, "MeterEnergyControl")]                      // T6
        [InlineData(ItemType.ProfileEnergy, "ProfileEnergyControl")]                  // T7
        [InlineData(ItemType.DrumsEnergy, "DrumsEnergyControl")]                      // T8
        [InlineData(ItemType.JournalMeterEnergy, "JournalMeterControl")]              // T9
        [InlineData(ItemType.JournalWorkEnergy, "JournalWorkControl")]                // T10
        [InlineData(ItemType.AdministrationGlobal, "AdminGlobalControl")]             // T11
        [InlineData(ItemType.Time, "TimeControl")]                                    // T12
        [InlineData(ItemType.Network, "NetworkControl")]                              // T13
        [InlineData(ItemType.RadioModem, "RadioModemControl")]                        // T14
        [InlineData(ItemType.ControllerModem, "ControllerModemControl")]              // T15
        [InlineData(ItemType.VirtualPorts, "VirtualPortsControl")]                    // T16
        [InlineData(ItemType.Modules, "ModulesControl")]                              // T17
        [InlineData(ItemType.UK, "UKControl")]                                        // T18
        [InlineData(ItemType.RadioPort, "RadioPortControl")]                          // T19
        [InlineData(ItemType.DeviceRP, "DeviceRPControl")]                            // T20
        [InlineData(ItemType.TMDA, "TMDAControl")]                                    // T21
        [InlineData(ItemType.DeviceTMDA, "DeviceTMDAControl")]                        // T22
        [InlineData(ItemType.Modbus, "ModbusControl")]                                // T23
        [InlineData(ItemType.DeviceModbus, "DeviceModbusControl")]                    // T24
        [InlineData(ItemType.Modem, "ModemControl")]                                  // T25
        [InlineData(ItemType.PLC, "PLCControl")]                                      // T26
        [InlineData(ItemType.DevicePLC, "DevicePLCControl")]                          // T27
        [InlineData(ItemType.MeterPLC, "MeterPLCControl")]                            // T28
        [InlineData(ItemType.DrumsPLC, "DrumsPLCControl")]                            // T29
        [InlineData(ItemType.PowerStorePLC, "PowerStorePLCControl")]                  // T30
        [InlineData(ItemType.TariffStorePLC, "TariffStorePLCControl")]                // T31
        [InlineData(ItemType.WorkStorePLC, "WorkStorePLCControl")]                    // T32
        [InlineData(ItemType.TopologyPLC, "TopologyPLCControl")]                      // T33
        [InlineData(ItemType.ProfileStorePLC, "ProfileStorePLCControl")]              // T34
        [InlineData(ItemType.MeterStorePLC, "MeterStorePLCControl")]                  // T35
        [InlineData(ItemType.CommandStorePLC, "CommandStorePLCControl")]              // T36
        [InlineData(ItemType.PowerStore, "PowerStoreControl")]                        // T37
        [InlineData(ItemType.TariffStore, "TariffStoreControl")]                      // T37
        [InlineData(ItemType.CommandStore, "CommandStoreControl")]                    // T37
        [InlineData(ItemType.PIKA16, "PIKA16Control")]                                // T39
        [InlineData(ItemType.DevicePIKA16, "DevicePIKA16Control")]                    // T40
        [InlineData(ItemType.Discovery, "DiscoveryControl")]                          // T41
        public void Selecting_an_item_shows_its_panel(ItemType type, string panel)
        {
            using (var main = new MainWindow())
            {
                // The configuration is built after the window exists and before ShowConfig, so the
                // tree is filled from it.
                BuildConfig();
                main.Form.ShowConfig();

                // tvItems.AfterSelect → ShowItemParams → IParams.Show(pnlInfo, main)
                main.Select(main.Node(type));

                // The panel is the first control of the info pane. It is matched by type name, so
                // renaming a panel class breaks its row.
                Assert.Equal(panel, main.Info.Controls[0].GetType().Name);
            }
        }
    }
}
