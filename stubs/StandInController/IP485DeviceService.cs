// Stand-in for an IP485 transparent port of a controller line (or an IP485 converter) with
// Modbus-RTU devices on its RS-485 line: a TMDA and a PIKA16 module. The port speaks the messages
// of the project's Quarerio.Common.SerialPort_IP485.Remote_IP485_Port (type, u16 length, body;
// type 1 sets the line, type 0 carries the line's bytes). Each device answers the Modbus-RTU
// requests the program's ConfigTMDA and ConfigPIKA16 send - function 17 (report server id),
// 3 (read holding registers), 6 and 16 (write registers) - from its own register state, which is
// kept in a file of the state folder (ip485/<address>.regs, 65536 big-endian registers), and
// only when the line is set to the device's own baud rate and parity; other requests get the
// Modbus exception "illegal function" or "illegal data address".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Quarerio.Common.Shared;
using Quarerio.Common.SerialPort_IP485;

namespace StandInController
{
    /// <summary>
    /// A Modbus-RTU device on the line.
    /// </summary>
    public class ModbusDevice
    {
        private readonly byte _address;
        private readonly byte[] _serverId;
        private readonly string _file;
        private readonly ushort[] _registers = new ushort[0x10000];

        /// <param name="address">Modbus address</param>
        /// <param name="serverId">answer to function 17</param>
        /// <param name="baudRate">the device's line speed</param>
        /// <param name="parity">the device's parity (nParity)</param>
        /// <param name="stateFolder">folder of the register files</param>
        /// <param name="initial">registers of a new device: address, value, address, value ...</param>
        public ModbusDevice(byte address, byte[] serverId, int baudRate, nParity parity, string stateFolder, params ushort[] initial)
        {
            _address = address;
            _serverId = serverId;
            BaudRate = baudRate;
            Parity = parity;
            Directory.CreateDirectory(Path.Combine(stateFolder, "ip485"));
            _file = Path.Combine(Path.Combine(stateFolder, "ip485"), address + ".regs");
            if (File.Exists(_file))
            {
                byte[] data = File.ReadAllBytes(_file);
                for (int i = 0; i + 1 < data.Length && i / 2 < _registers.Length; i += 2)
                    _registers[i / 2] = (ushort)((data[i] << 8) | data[i + 1]);
            }
            else
            {
                for (int i = 0; i + 1 < initial.Length; i += 2)
                    _registers[initial[i]] = initial[i + 1];
                Save();
            }
        }

        /// <summary>
        /// The TMDA module at the program's default address 48, 9600 baud, even parity: times
        /// 0x100-0x10F, gains 0x110-0x113, calibration 0x114-0x11B, poll periods 0x11C, base
        /// address with speed/parity 0x130, pauses 0x131, power check 0x132.
        /// </summary>
        public static ModbusDevice TMDA(string stateFolder)
        {
            List<ushort> initial = new List<ushort>();
            for (ushort i = 0; i < 16; i++)
                initial.AddRange(new ushort[] { (ushort)(0x100 + i), 0x0A32 });
            for (ushort i = 0; i < 8; i++)
                initial.AddRange(new ushort[] { (ushort)(0x114 + i), 1000 });
            initial.AddRange(new ushort[] { 0x11C, 0x0A0A, 0x130, 0x30C3, 0x131, 0x2828 });
            return new ModbusDevice(48, new byte[] { (byte)'T', (byte)'M', (byte)'D', (byte)'A' }, 9600, nParity.even, stateFolder, initial.ToArray());
        }

        /// <summary>
        /// The PIKA16 module at the program's default address 0x20, 9600 baud, even parity: base
        /// address 0x00, speed/parity 0x01, pauses 0x02-0x03, calibration 0x08-0x17.
        /// </summary>
        public static ModbusDevice PIKA16(string stateFolder)
        {
            List<ushort> initial = new List<ushort> { 0x00, 0x20, 0x01, 0x43, 0x02, 40, 0x03, 40 };
            for (ushort i = 0; i < 16; i++)
                initial.AddRange(new ushort[] { (ushort)(0x08 + i), 1000 });
            return new ModbusDevice(0x20, new byte[] { (byte)'P', (byte)'I', (byte)'K', (byte)'A', (byte)'1', (byte)'6' }, 9600, nParity.even, stateFolder, initial.ToArray());
        }

        public byte Address
        {
            get { return _address; }
        }

        public int BaudRate { get; private set; }

        public nParity Parity { get; private set; }

        /// <summary>
        /// Answer to one request frame addressed to this device (CRC already checked)
        /// </summary>
        public byte[] Answer(byte[] request)
        {
            lock (_registers)
            {
                byte function = request[1];
                List<byte> answer = new List<byte> { _address, function };
                if (function == 17 && request.Length == 4)
                {
                    answer.Add((byte)_serverId.Length);
                    answer.AddRange(_serverId);
                }
                else if (function == 3 && request.Length == 8)
                {
                    int start = (request[2] << 8) | request[3];
                    int count = (request[4] << 8) | request[5];
                    if (count < 1 || count > 125 || start + count > _registers.Length)
                        return Exception(function, 2);
                    answer.Add((byte)(count * 2));
                    for (int i = 0; i < count; i++)
                    {
                        answer.Add((byte)(_registers[start + i] >> 8));
                        answer.Add((byte)_registers[start + i]);
                    }
                }
                else if (function == 6 && request.Length == 8)
                {
                    int register = (request[2] << 8) | request[3];
                    _registers[register] = (ushort)((request[4] << 8) | request[5]);
                    Save();
                    for (int i = 2; i < 6; i++)
                        answer.Add(request[i]);
                }
                else if (function == 16 && request.Length >= 9)
                {
                    int start = (request[2] << 8) | request[3];
                    int count = (request[4] << 8) | request[5];
                    if (count < 1 || request[6] != count * 2 || request.Length != 9 + count * 2 || start + count > _registers.Length)
                        return Exception(function, 2);
                    for (int i = 0; i < count; i++)
                        _registers[start + i] = (ushort)((request[7 + i * 2] << 8) | request[8 + i * 2]);
                    Save();
                    for (int i = 2; i < 6; i++)
                        answer.Add(request[i]);
                }
                else
                {
                    return Exception(function, 1);
                }
                return WithCrc(answer);
            }
        }

        private byte[] Exception(byte function, byte code)
        {
            return WithCrc(new List<byte> { _address, (byte)(function | 0x80), code });
        }

        private void Save()
        {
            byte[] data = new byte[_registers.Length * 2];
            for (int i = 0; i < _registers.Length; i++)
            {
                data[i * 2] = (byte)(_registers[i] >> 8);
                data[i * 2 + 1] = (byte)_registers[i];
            }
            File.WriteAllBytes(_file, data);
        }

        /// <summary>
        /// Modbus CRC, low byte first
        /// </summary>
        public static byte[] WithCrc(List<byte> frame)
        {
            byte[] data = frame.ToArray();
            ushort crc = DataUtils.CRC16(data, 0, data.Length);
            frame.Add((byte)crc);
            frame.Add((byte)(crc >> 8));
            return frame.ToArray();
        }
    }

    /// <summary>
    /// The IP485 port with its RS-485 line.
    /// </summary>
    public class IP485DeviceService
    {
        private readonly IPAddress _address;
        private readonly int _port;
        private readonly List<ModbusDevice> _devices = new List<ModbusDevice>();
        private TcpListener _listener;
        private volatile bool _stopped;

        public IP485DeviceService(IPAddress address, int port, params ModbusDevice[] devices)
        {
            _address = address;
            _port = port;
            _devices.AddRange(devices);
        }

        public void Start()
        {
            _listener = new TcpListener(_address, _port);
            _listener.Start();
            Thread thread = new Thread(AcceptProcess);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            _stopped = true;
            _listener.Stop();
        }

        private void AcceptProcess()
        {
            while (!_stopped)
            {
                Socket socket;
                try
                {
                    socket = _listener.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                Thread thread = new Thread(() => Serve(socket));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// One client of the port: its messages, the line's settings and the requests on it
        /// </summary>
        private void Serve(Socket socket)
        {
            int baudRate = 0;
            nParity parity = nParity.none;
            try
            {
                while (!_stopped)
                {
                    byte[] header = ReadExactly(socket, 3);
                    if (header == null)
                        break;
                    byte[] body = ReadExactly(socket, (header[1] << 8) | header[2]);
                    if (body == null)
                        break;
                    if (header[0] == Remote_IP485_Port.MessagePortSettings && body.Length >= 8)
                    {
                        baudRate = (body[1] << 24) | (body[2] << 16) | (body[3] << 8) | body[4];
                        parity = (nParity)body[7];
                        continue;
                    }
                    if (header[0] != Remote_IP485_Port.MessageData || body.Length < 4)
                        continue;
                    // a frame with a wrong CRC or for another device gets no answer
                    ushort crc = DataUtils.CRC16(body, 0, body.Length - 2);
                    if (body[body.Length - 2] != (byte)crc || body[body.Length - 1] != (byte)(crc >> 8))
                        continue;
                    ModbusDevice device = _devices.Find(d => d.Address == body[0]);
                    if (device == null || device.BaudRate != baudRate || device.Parity != parity)
                        continue;
                    byte[] answer = device.Answer(body);
                    byte[] message = new byte[3 + answer.Length];
                    message[0] = Remote_IP485_Port.MessageData;
                    message[1] = (byte)(answer.Length >> 8);
                    message[2] = (byte)answer.Length;
                    Buffer.BlockCopy(answer, 0, message, 3, answer.Length);
                    socket.Send(message);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                socket.Close();
            }
        }

        private static byte[] ReadExactly(Socket socket, int count)
        {
            byte[] data = new byte[count];
            int read = 0;
            while (read < count)
            {
                int received = socket.Receive(data, read, count - read, SocketFlags.None);
                if (received == 0)
                    return null;
                read += received;
            }
            return data;
        }
    }
}
