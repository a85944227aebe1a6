using System;
using System.IO.Ports;
using Quarerio.Common.Shared;
using Quarerio.DM.Energy;

namespace Quarerio.Energy.Common {

    [ExcludeObfuscation]
    public class Protocol_Settings {
        public Channel_Type type;
        public String loc_port_name;
        public Int32 loc_port_speed;
        public Remote_set remote_settings;
        public Advanced_Settings port_advanced_set;

        public Protocol_Settings(Boolean qwe) {
            type = Channel_Type.Remote;
            loc_port_name = "COM4";
            loc_port_speed = 9600;
            remote_settings.line = 0;
            remote_settings.port = 1001;
            remote_settings.strIP = "192.168.0.75";
            port_advanced_set.port_dataBits = 8;
            port_advanced_set.port_parity = System.IO.Ports.Parity.None;
            port_advanced_set.port_stopBits = StopBits.One;
            port_advanced_set.RTS_enable = true;
            port_advanced_set.DTR_enable = true;
        }
    }
}
