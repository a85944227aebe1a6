// Stand-in for a TK-16L controller: no controller can be had on the machines that build and test
// ClientTK16L, so this console program answers in its place, on the loopback address only.
// It serves the TK16L kernel protocol (TK16LService) and the RemoteAdmin service (RemoteAdminService)
// from the state kept in a folder, with the project's own server-side code, and the links
// other than TCP: a GSM modem (GsmModemService), a radio modem (RadioModemService) and an IP485
// port with Modbus devices (IP485DeviceService).
//
// usage: mono StandInController.exe [address] [tk16lPort] [remoteAdminPort] [stateFolder]
//        defaults: 127.0.0.1 4660 3100 ./standin-state
//
// The state folder: kernel/ and registry/ (TK16LService, RemoteAdminService); fs/, the controller's
// file system (RemoteAdminService; fs/NANDFLASH/TK16L holds the installed module files);
// modules/<moduleType>.xml, each module's configuration as a description read serves it;
// modules/<moduleType>/ and archive/<moduleType>/, the folders of the hosted modules (HostedModule);
// data.xml, the readings, journals and device states (StandInData); plc-topology.xml (PLCModule).
// sample-state/ is a filled state folder, which stubs/start.sh copies on its first start.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace StandInController
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            IPAddress address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
            int portTK16L = args.Length > 1 ? int.Parse(args[1]) : 4660;
            int portRemoteAdmin = args.Length > 2 ? int.Parse(args[2]) : 3100;
            string stateFolder = Path.GetFullPath(args.Length > 3 ? args[3] : "standin-state");
            if (address.GetAddressBytes()[0] != 127)
            {
                Console.Error.WriteLine("The stand-in listens on the loopback range 127.0.0.0/8 only.");
                return 2;
            }
            Directory.CreateDirectory(stateFolder);
            var state = new State(stateFolder);
            var tk16l = new TK16LService(address, portTK16L, state);
            var remoteAdmin = new RemoteAdminService(address, portRemoteAdmin, state);
            AddModules(tk16l, state);
            tk16l.Start();
            remoteAdmin.Start();
            // the links other than TCP: GSM modem on a pseudo-terminal, radio modem on TCP 4661,
            // IP485 port of line 1 (10001) with a TMDA and a PIKA16 module
            new GsmModemService(Path.Combine(stateFolder, "ttyGSM"), address, portTK16L).Start();
            new RadioModemService(address, 4661, 0, 0, portTK16L, portRemoteAdmin).Start();
            new IP485DeviceService(address, 10001, ModbusDevice.TMDA(stateFolder), ModbusDevice.PIKA16(stateFolder)).Start();
            Console.WriteLine("Stand-in controller on {0}: TK16L {1}, RemoteAdmin {2}, state {3}",
                address, portTK16L, portRemoteAdmin, stateFolder);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// The device modules of the stand-in kernel: those answered from the state folder, and
        /// those whose own controller-side implementation runs here.
        /// </summary>
        public static void AddModules(TK16LService tk16l, State state)
        {
            tk16l.AddModule(new KernelAccountModule(state));
            tk16l.AddModule(new EnergyModule(state));
            tk16l.AddModule(new PLCModule(state));
            tk16l.AddModule(new TMDAModule(state));
            tk16l.AddModule(new PIKA16Module(state));
            tk16l.AddModule(new UKModule(state));
            tk16l.AddModule(new DiscoveryModule(state));
            foreach (HostedModule module in new[]
            {
                new HostedModule(state, new Quarerio.DM.RadioPort.ModuleTK16L(), Quarerio.DM.RadioPort.Common.SettingsFileName),
                new HostedModule(state, new Quarerio.DM.ModbusUniversal.ModuleTK16L(), Quarerio.DM.ModbusUniversal.Common.SettingsFileName)
            })
            {
                module.Start();
                tk16l.AddModule(module);
            }
        }
    }
}
