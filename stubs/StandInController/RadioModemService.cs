// Stand-in for a radio modem reachable by TCP together with the radio network behind it: one
// TK-16L controller (this stand-in controller) with its Radiokanal server. The modem carries the
// radio frames of the project's own Quarerio.TK_16L.RK.RK_Frame_Terminal (FCA.cs, RK_CRC16); the
// controller side unpacks the Radiokanal packets in them with the project's own
// Radiokanal.Protocol.ServerCommand, sends each tunnelled command to the stand-in controller's
// TK16L or RemoteAdmin port over 127.0.0.1, and answers every marker of the terminal with one
// message of the quittances and the controller's answers packed the same way, and its own marker.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Quarerio.Public.Routines;
using Quarerio.TK_16L.RK;
using Radiokanal.Protocol;
using ProtocolType = Radiokanal.Protocol.ProtocolType;

namespace StandInController
{
    /// <summary>
    /// Radio modem on TCP with the stand-in controller behind it.
    /// </summary>
    public class RadioModemService
    {
        private const int MaxCommandSize = 200;
        /// <summary>
        /// The terminal takes radio messages of up to 255 bytes (FCA.cs GetMessageFromTK)
        /// </summary>
        private const int MaxMessageSize = 255;
        private const int AnswerWait = 50;

        private readonly IPAddress _address;
        private readonly int _port;
        private readonly byte _netNumber;
        private readonly byte _numberTK;
        private readonly Dictionary<ProtocolType, IPEndPoint> _targets = new Dictionary<ProtocolType, IPEndPoint>();
        private TcpListener _listener;
        private volatile bool _stopped;

        /// <param name="address">loopback address the modem listens on</param>
        /// <param name="port">TCP port of the modem (0 - chosen by the system)</param>
        /// <param name="netNumber">radio network number</param>
        /// <param name="numberTK">radio number of the controller</param>
        /// <param name="portTK16L">the stand-in controller's TK16L port</param>
        /// <param name="portRemoteAdmin">the stand-in controller's RemoteAdmin port</param>
        public RadioModemService(IPAddress address, int port, byte netNumber, byte numberTK, int portTK16L, int portRemoteAdmin)
        {
            _address = address;
            _port = port;
            _netNumber = netNumber;
            _numberTK = numberTK;
            _targets[ProtocolType.TK16L] = new IPEndPoint(address, portTK16L);
            _targets[ProtocolType.RemoteAdmin] = new IPEndPoint(address, portRemoteAdmin);
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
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
        /// One terminal on the modem
        /// </summary>
        private void Serve(Socket socket)
        {
            RadioLink link = new RadioLink(this);
            RK_Frame_Terminal frames = new RK_Frame_Terminal(_netNumber);
            ByteString received = new ByteString();
            byte[] block = new byte[4096];
            try
            {
                while (!_stopped)
                {
                    int count = socket.Receive(block);
                    if (count == 0)
                        break;
                    received.Add(block, 0, count);
                    ByteString path;
                    bool toTerminal;
                    ByteString frame;
                    ByteString marker;
                    DateTime? markerTime;
                    bool hear = false;
                    while (frames.GetMessageFrom_Efir(ref received, out path, out toTerminal, out frame, out marker, out markerTime, ref hear))
                    {
                        // the path ends with the controller's number and 0
                        if (path.Length < 2 || path[(int)path.Length - 2] != _numberTK)
                            continue;
                        if (frame != null)
                        {
                            link.Receive(frame.ToArray());
                        }
                        else
                        {
                            ByteString answerPath = new ByteString(path);
                            frames.Rotate_Path(ref answerPath);
                            ByteString answer = new ByteString();
                            // the terminal awaits the quittances of its frame in one message:
                            // all the answer packets go in one
                            ByteString message = new ByteString();
                            foreach (byte[] packet in link.Answer())
                            {
                                message.Add(packet);
                            }
                            if (message.Length > 0)
                                answer.Add(frames.GetMessageFor(false, answerPath, message));
                            answer.Add(frames.GetMarkerFor(false, answerPath, null));
                            byte[] data = answer.ToArray();
                            socket.Send(data, 0, data.Length, SocketFlags.None);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                socket.Close();
                link.Close();
            }
        }

        /// <summary>
        /// The controller's Radiokanal server on one terminal: a TCP connection to the controller
        /// per tunnelled protocol.
        /// </summary>
        private class RadioLink
        {
            private readonly RadioModemService _owner;
            private readonly ServerCommand _command = new ServerCommand();
            private readonly Dictionary<ProtocolType, Line> _lines = new Dictionary<ProtocolType, Line>();
            private readonly List<byte[]> _answers = new List<byte[]>();
            private byte _numberPacket;
            /// <summary>
            /// The line of the terminal's last packets: the terminal takes only its answers
            /// </summary>
            private Line _current;

            public RadioLink(RadioModemService owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Packets of one radio frame from the terminal
            /// </summary>
            public void Receive(byte[] data)
            {
                while (data != null && data.Length > 0)
                {
                    ProtocolType protocolType;
                    byte version;
                    CommandParam commandParam;
                    byte numberPacket;
                    byte countCommands;
                    bool complete;
                    int length;
                    byte[] unused = null;
                    if (!_command.DecodeSendData(data, true, out protocolType, out version, out commandParam, out numberPacket, out countCommands, ref unused, out complete, out length))
                        return;
                    Line line = GetLine(protocolType, version);
                    _current = line;
                    if ((commandParam & CommandParam.ClearBuffers) == CommandParam.ClearBuffers)
                    {
                        line.Data = null;
                        line.Packets.Clear();
                    }
                    if ((commandParam & CommandParam.CloseSocket) == CommandParam.CloseSocket)
                        line.Close();
                    if ((commandParam & CommandParam.Quittance) != CommandParam.Quittance)
                        _answers.AddRange(_command.CommandSendData(protocolType, version, CommandParam.Quittance, numberPacket, 0, null, MaxCommandSize));
                    if (!_command.DecodeSendData(data, false, out protocolType, out version, out commandParam, out numberPacket, out countCommands, ref line.Data, out complete, out length))
                        return;
                    if (complete && line.Data != null && line.Data.Length > 0)
                    {
                        line.Send(line.Data);
                        line.Data = null;
                    }
                    byte[] rest = new byte[data.Length - length];
                    Buffer.BlockCopy(data, length, rest, 0, rest.Length);
                    data = rest;
                }
            }

            /// <summary>
            /// Packets answering the terminal's marker: quittances and what the controller sent,
            /// as much as fits one radio message (the rest waits for the next marker)
            /// </summary>
            public List<byte[]> Answer()
            {
                Thread.Sleep(AnswerWait);
                List<byte[]> answers = new List<byte[]>(_answers);
                _answers.Clear();
                byte[] data = _current == null ? null : _current.Take();
                if (data != null)
                {
                    List<byte[]> packets = _command.CommandSendData(_current.ProtocolType, _current.Version, CommandParam.None, _numberPacket, 0, data, MaxCommandSize);
                    _numberPacket += (byte)packets.Count;
                    _current.Packets.AddRange(packets);
                }
                int size = 0;
                foreach (byte[] answer in answers)
                {
                    size += answer.Length;
                }
                while (_current != null && _current.Packets.Count > 0 && size + _current.Packets[0].Length <= MaxMessageSize)
                {
                    size += _current.Packets[0].Length;
                    answers.Add(_current.Packets[0]);
                    _current.Packets.RemoveAt(0);
                }
                return answers;
            }

            public void Close()
            {
                foreach (Line line in _lines.Values)
                {
                    line.Close();
                }
            }

            private Line GetLine(ProtocolType protocolType, byte version)
            {
                Line line;
                if (!_lines.TryGetValue(protocolType, out line))
                {
                    IPEndPoint target;
                    _owner._targets.TryGetValue(protocolType, out target);
                    line = new Line(protocolType, target);
                    _lines[protocolType] = line;
                }
                line.Version = version;
                return line;
            }
        }

        /// <summary>
        /// One tunnelled protocol: the connection to the controller's port
        /// </summary>
        private class Line
        {
            public readonly ProtocolType ProtocolType;
            public byte Version;
            public byte[] Data;
            /// <summary>
            /// The controller's packets not yet sent to the terminal
            /// </summary>
            public readonly List<byte[]> Packets = new List<byte[]>();
            private readonly IPEndPoint _target;
            private Socket _socket;

            public Line(ProtocolType protocolType, IPEndPoint target)
            {
                ProtocolType = protocolType;
                _target = target;
            }

            public void Send(byte[] data)
            {
                if (_target == null)
                    return;
                if (_socket == null)
                {
                    _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                    _socket.NoDelay = true;
                    _socket.Connect(_target);
                }
                _socket.Send(data);
            }

            /// <summary>
            /// What the controller has sent so far, or null
            /// </summary>
            public byte[] Take()
            {
                if (_socket == null || _socket.Available == 0)
                {
                    if (_socket != null && _socket.Poll(0, SelectMode.SelectRead) && _socket.Available == 0)
                        Close();
                    return null;
                }
                byte[] data = new byte[_socket.Available];
                int count = _socket.Receive(data);
                if (count < data.Length)
                    Array.Resize(ref data, count);
                return data;
            }

            public void Close()
            {
                if (_socket != null)
                {
                    _socket.Close();
                    _socket = null;
                }
            }
        }
    }
}
