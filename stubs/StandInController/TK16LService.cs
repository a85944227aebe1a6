// Part of the stand-in for a TK-16L controller (see Program.cs): the kernel side of the TK16L
// protocol. It listens on a loopback address, reads each client's frames with the project's own
// Quarerio.Protocols.TK16L.ServerSocket and decodes and answers them with its own ServerCommand.
// The kernel keeps its state in the state folder:
//   registry/HKEY_LOCAL_MACHINE/Comm/Security/UserAccounts/<admin|support|tk>/Passwd
//                        the passwords (Quarerio.TK16L.Common.Password); absent = the defaults
//   kernel/session-id    the session id (RequestSessionID / UpdateSessionID)
//   kernel/clock-offset  seconds the controller clock runs ahead of this machine (SetDateTime)
//   kernel/time-zone     the time zone set with the time, e.g. +05-00
//   kernel/info          the info string of the registration answer
//   kernel/protocol-version  the protocol version announced, high.low byte, e.g. 1.4 (absent =
//                        ProtocolVersion)
//   modules/<moduleType>.xml  a module's description, read by ModuleRequestDescription
// Description sync and device transactions go to the module named in the frame (IStandInModule,
// added with AddModule); an unknown module gets the kernel's ModuleNotExist answer code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Quarerio.Common.Shared;
using Quarerio.Protocols.TK16L;
using Quarerio.Public;
using Quarerio.TK16L.Common;

namespace StandInController
{
    /// <summary>
    /// A device module of the stand-in kernel: gets the description sync and the device
    /// transactions addressed to its module type.
    /// </summary>
    public interface IStandInModule
    {
        ushort ModuleType { get; }

        /// <summary>
        /// Synchronizes the module's devices with the given blocks and returns one result per
        /// device; errorCode is the kernel's code for the whole request.
        /// </summary>
        SynchronizeDescriptionBlockResult2[] SynchronizeDescription(SynchronizeDescriptionBlock2[] blocks, out ErrorCode errorCode);

        /// <summary>
        /// Runs one device command and returns the module's answer; errorCode is the kernel's code.
        /// </summary>
        byte[] DeviceTransaction(byte[] deviceID, byte[] command, out ErrorCode errorCode);
    }

    /// <summary>
    /// The TK16L kernel of the stand-in controller.
    /// </summary>
    public class TK16LService
    {
        /// <summary>
        /// Protocol version announced at registration: at least 303 and at least "1.36" read as
        /// high.low byte, which every version check of the client passes.
        /// </summary>
        public const ushort ProtocolVersion = 0x0200;

        private const int ReadTimeout = 1000;

        private readonly IPAddress _address;
        private readonly int _port;
        private readonly State _state;
        private readonly Dictionary<ushort, IStandInModule> _modules = new Dictionary<ushort, IStandInModule>();
        private readonly List<Socket> _clients = new List<Socket>();
        private readonly object _stateLock = new object();
        private TcpListener _listener;
        private volatile bool _stopped;

        public TK16LService(IPAddress address, int port, State state)
        {
            _address = address;
            _port = port;
            _state = state;
        }

        /// <summary>
        /// The port listened on (the one chosen by the system when 0 was given).
        /// </summary>
        public int Port
        {
            get { return _listener != null ? ((IPEndPoint)_listener.LocalEndpoint).Port : _port; }
        }

        public void AddModule(IStandInModule module)
        {
            lock (_modules)
            {
                _modules[module.ModuleType] = module;
            }
        }

        public void Start()
        {
            _listener = new TcpListener(_address, _port);
            _listener.Start();
            Thread thread = new Thread(Accept);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            _stopped = true;
            if (_listener != null)
                _listener.Stop();
            lock (_clients)
            {
                foreach (Socket client in _clients)
                    client.Close();
                _clients.Clear();
            }
        }

        /// <summary>
        /// Closes every client connection, as a controller does when its link drops.
        /// </summary>
        public void DropClients()
        {
            lock (_clients)
            {
                foreach (Socket client in _clients)
                    client.Close();
                _clients.Clear();
            }
        }

        private void Accept()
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
                    if (_stopped)
                        return;
                    continue;
                }
                lock (_clients)
                {
                    _clients.Add(socket);
                }
                Thread thread = new Thread(() => Serve(socket));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        #region Session

        /// <summary>
        /// One client connection.
        /// </summary>
        private class Session
        {
            public ServerSocket Socket;
            public ServerCommand Command = new ServerCommand();
            public bool Registered;
            public string ClientName = string.Empty;
            public DateTime? TimeStart;
            public uint MaxSecDelta;
            public uint MinMSecDelta;
            public ushort MaxDelayChannel;
            public ushort PushPacket;
        }

        private void Serve(Socket socket)
        {
            Session session = new Session();
            session.Socket = new ServerSocket(socket);
            try
            {
                while (!_stopped && socket.Connected)
                {
                    CommandTransmit command;
                    byte[] frame = session.Socket.Read(ReadTimeout, out command);
                    if (frame == null)
                        continue;
                    byte[] answer = Answer(session, command, frame);
                    foreach (byte[] part in SplitAnswers(answer))
                        session.Socket.Write(part);
                }
            }
            catch (Exception)
            {
                // the client has gone
            }
            finally
            {
                lock (_clients)
                {
                    _clients.Remove(socket);
                }
                socket.Close();
            }
        }

        /// <summary>
        /// Answers to an asynchronous device command go as two frames: the quittance, then the
        /// module's data.
        /// </summary>
        private static IEnumerable<byte[]> SplitAnswers(byte[] answer)
        {
            if (answer == null)
                yield break;
            int offset = 0;
            while (offset + 4 <= answer.Length)
            {
                int length = 4 + ((answer[offset + 2] << 8) | answer[offset + 3]);
                byte[] part = new byte[length];
                Buffer.BlockCopy(answer, offset, part, 0, length);
                offset += length;
                yield return part;
            }
        }

        private byte[] Answer(Session session, CommandTransmit command, byte[] frame)
        {
            ServerCommand sc = session.Command;
            if (!session.Registered && command != CommandTransmit.ServerRegister2 && command != CommandTransmit.KeepAlive
                && command != CommandTransmit.ProtocolVersion)
                return KernelError(command, ErrorCode.ProtocolError);

            switch (command)
            {
                case CommandTransmit.ServerRegister2:
                    return Register(session, frame);
                case CommandTransmit.ProtocolVersion:
                    if (!sc.DecodeProtocolVersion(frame))
                        return KernelError(command, ErrorCode.ProtocolError);
                    return sc.CommandProtocolVersion(AnnouncedVersion());
                case CommandTransmit.KeepAlive:
                    if (!sc.DecodeKeepAlive(frame))
                        return KernelError(command, ErrorCode.ProtocolError);
                    return sc.CommandKeepAlive();
                case CommandTransmit.RequestSessionID:
                    if (!sc.DecodeSessionID(frame))
                        return KernelError(command, ErrorCode.ProtocolError);
                    return sc.CommandRequestSessionID(ReadState("kernel/session-id", string.Empty));
                case CommandTransmit.UpdateSessionID:
                    {
                        string sessionID;
                        if (!sc.DecodeUpdateSessionID(frame, out sessionID))
                            return KernelError(command, ErrorCode.ProtocolError);
                        if (sessionID.Length == 0)
                            return sc.CommandUpdateSessionID(ErrorCode.WriteSessionError);
                        WriteState("kernel/session-id", sessionID);
                        return sc.CommandUpdateSessionID(ErrorCode.OK);
                    }
                case CommandTransmit.SetDateTimeStart2:
                    return SetDateTimeStart(session, frame);
                case CommandTransmit.SetDateTimeValue2:
                    return SetDateTimeValue(session, frame);
                case CommandTransmit.RequestTimeZoneInfo2:
                    {
                        if (!sc.DecodeRequestTimeZoneInfoResult2(frame))
                            return KernelError(command, ErrorCode.ProtocolError);
                        DateTime now = ControllerNow();
                        return sc.CommandRequestTimeZoneInfo2(now, ReadState("kernel/time-zone", LocalTimeZone()), session.ClientName,
                            ReadDateState("kernel/time-old"), ReadDateState("kernel/time-new"));
                    }
                case CommandTransmit.ModuleRequestDescription:
                    return ModuleDescription(sc, frame);
                case CommandTransmit.ModuleSynchronizeDescription2:
                    {
                        ushort packetNumber;
                        ushort moduleType;
                        SynchronizeDescriptionBlock2[] blocks;
                        if (!sc.DecodeModuleSynchronizeDescription2(frame, out packetNumber, out moduleType, out blocks))
                            return KernelError(command, ErrorCode.ProtocolError);
                        IStandInModule module = FindModule(moduleType);
                        SynchronizeDescriptionBlockResult2[] results = null;
                        ErrorCode errorCode = ErrorCode.ModuleNotExist;
                        if (module != null)
                            results = module.SynchronizeDescription(blocks, out errorCode);
                        return sc.CommandModuleSynchronizeDescription2(packetNumber, errorCode, ref results);
                    }
                case CommandTransmit.ModuleDeviceTransaction2:
                    {
                        ushort packetNumber;
                        ushort moduleType;
                        byte[] deviceID;
                        byte[] request;
                        if (!sc.DecodeModuleDeviceTransaction2(frame, out packetNumber, out moduleType, out deviceID, out request))
                            return KernelError(command, ErrorCode.ProtocolError);
                        IStandInModule module = FindModule(moduleType);
                        ErrorCode errorCode = ErrorCode.ModuleNotExist;
                        byte[] answer = null;
                        if (module != null)
                            answer = module.DeviceTransaction(deviceID, request, out errorCode);
                        return sc.CommandModuleDeviceTransaction2(packetNumber, moduleType, errorCode, deviceID, answer);
                    }
                case CommandTransmit.ModuleDeviceCommand2:
                    {
                        ushort packetNumber;
                        ushort moduleType;
                        byte[] deviceID;
                        byte[] request;
                        if (!sc.DecodeModuleDeviceCommandQwitance2(frame, out packetNumber, out moduleType, out deviceID, out request))
                            return KernelError(command, ErrorCode.ProtocolError);
                        IStandInModule module = FindModule(moduleType);
                        if (module == null)
                            return sc.CommandModuleDeviceCommand2(packetNumber, ErrorCode.ModuleNotExist);
                        ErrorCode errorCode;
                        byte[] answer = module.DeviceTransaction(deviceID, request, out errorCode);
                        byte[] quittance = sc.CommandModuleDeviceCommand2(packetNumber, errorCode);
                        if (errorCode != ErrorCode.OK)
                            return quittance;
                        ModuleOperationBlock2[] data = { new ModuleOperationBlock2 { ModuleType = moduleType, DeviceID = deviceID, Command = answer } };
                        byte[] push = sc.CommandModuleDeviceCommandQwitance2(++session.PushPacket, data);
                        byte[] both = new byte[quittance.Length + push.Length];
                        Buffer.BlockCopy(quittance, 0, both, 0, quittance.Length);
                        Buffer.BlockCopy(push, 0, both, quittance.Length, push.Length);
                        return both;
                    }
                case CommandTransmit.ModuleDeviceCommandQwitance2:
                    // the client's quittance of pushed data needs no answer
                    return null;
                case CommandTransmit.ModuleStartDataTransfer2:
                    {
                        ushort moduleType;
                        byte settings;
                        if (!sc.DecodeModuleStartDataTransfer2(frame, out moduleType, out settings))
                            return KernelError(command, ErrorCode.ProtocolError);
                        return sc.CommandModuleStartDataTransfer2(FindModule(moduleType) != null ? ErrorCode.OK : ErrorCode.ModuleNotExist);
                    }
                case CommandTransmit.ModuleStopDataTransfer2:
                    if (!sc.DecodeModuleStopDataTransfer2(frame))
                        return KernelError(command, ErrorCode.ProtocolError);
                    return sc.CommandModuleStopDataTransfer2(ErrorCode.OK);
                default:
                    return KernelError(command, ErrorCode.ProtocolError);
            }
        }

        /// <summary>
        /// The kernel's refusal of a request it cannot take: the answer code (request + 0x100)
        /// with the error code as its only byte.
        /// </summary>
        private static byte[] KernelError(CommandTransmit command, ErrorCode errorCode)
        {
            ushort answer = (ushort)((ushort)command + 0x100);
            return new byte[] { (byte)(answer >> 8), (byte)answer, 0, 1, (byte)errorCode };
        }

        private byte[] Register(Session session, byte[] frame)
        {
            ServerCommand sc = session.Command;
            string serverName;
            string password;
            ushort keepAliveSec;
            ushort keepAliveMaximumTimeOut;
            SendDataMode sendDataMode;
            ushort maximumPacketSize;
            byte maximumPacketsCountWithOutQwitance;
            bool powerCrc;
            if (!sc.DecodeServerRegister2(frame, out serverName, out password, out keepAliveSec, out keepAliveMaximumTimeOut,
                out sendDataMode, out maximumPacketSize, out maximumPacketsCountWithOutQwitance, out powerCrc))
                return sc.CommandServerRegister2(ErrorCode.ProtocolError, ProtocolVersion, null);
            if (!CheckPassword(password))
            {
                session.Registered = false;
                return sc.CommandServerRegister2(ErrorCode.PasswordFail, AnnouncedVersion(), null);
            }
            session.Registered = true;
            session.ClientName = serverName;
            byte[] answer = sc.CommandServerRegister2(ErrorCode.OK, AnnouncedVersion(), ReadState("kernel/info", "BSP(APP_StandIn)"));
            sc.PowerCrc = powerCrc;
            return answer;
        }

        /// <summary>
        /// The protocol version of the state (kernel/protocol-version, "high.low"), else ProtocolVersion.
        /// </summary>
        private ushort AnnouncedVersion()
        {
            string[] parts = ReadState("kernel/protocol-version", string.Empty).Split('.');
            byte high, low;
            if (parts.Length == 2 && byte.TryParse(parts[0], out high) && byte.TryParse(parts[1], out low))
                return (ushort)((high << 8) | low);
            return ProtocolVersion;
        }

        /// <summary>
        /// A password is right when it is the one of any user: the file in the state folder, or the
        /// default when there is none.
        /// </summary>
        private bool CheckPassword(string password)
        {
            foreach (UserType userType in new[] { UserType.Admin, UserType.Support, UserType.User })
            {
                string subKey;
                string paramName;
                Password.GetPasswordLocation(userType, out subKey, out paramName);
                string name = Path.Combine("registry", "HKEY_LOCAL_MACHINE", subKey.Replace('\\', Path.DirectorySeparatorChar), paramName);
                if (ReadState(name, Password.GetPasswordDefault(userType)) == password)
                    return true;
            }
            return false;
        }

        private byte[] SetDateTimeStart(Session session, byte[] frame)
        {
            ServerCommand sc = session.Command;
            uint maxSecDelta;
            uint minMSecDelta;
            ushort delayChannel;
            string password;
            if (!sc.DecodeSetDateTimeStart2(frame, out maxSecDelta, out minMSecDelta, out delayChannel, out password))
                return KernelError(CommandTransmit.SetDateTimeStart2, ErrorCode.ProtocolError);
            if (!CheckPassword(password))
            {
                session.TimeStart = null;
                return sc.CommandSetDateTimeStart2(ErrorCode.PasswordFail);
            }
            session.TimeStart = DateTime.UtcNow;
            session.MaxSecDelta = maxSecDelta;
            session.MinMSecDelta = minMSecDelta;
            session.MaxDelayChannel = delayChannel;
            return sc.CommandSetDateTimeStart2(ErrorCode.OK);
        }

        /// <summary>
        /// Sets the controller clock to the client's time: the difference to the controller's
        /// clock must stay within the limits given by SetDateTimeStart2.
        /// </summary>
        private byte[] SetDateTimeValue(Session session, byte[] frame)
        {
            ServerCommand sc = session.Command;
            DateTime? dateTime;
            string timeZone;
            if (!sc.DecodeSetDateTimeValue2(frame, out dateTime, out timeZone) || !dateTime.HasValue)
                return KernelError(CommandTransmit.SetDateTimeValue2, ErrorCode.ProtocolError);
            if (session.TimeStart == null)
                return sc.CommandSetDateTimeValue2(0, 0, ErrorCode.ProtocolError);
            double delay = (DateTime.UtcNow - session.TimeStart.Value).TotalMilliseconds;
            session.TimeStart = null;
            ushort delayChannel = (ushort)Math.Min(ushort.MaxValue, delay);
            DateTime old = ControllerNow();
            TimeSpan delta = dateTime.Value - old;
            ErrorCode errorCode = ErrorCode.OK;
            if (delayChannel > session.MaxDelayChannel)
                errorCode = ErrorCode.MaxDelayChannelFail;
            else if (Math.Abs(delta.TotalSeconds) > session.MaxSecDelta)
                errorCode = ErrorCode.MaxDeltaFail;
            else if (Math.Abs(delta.TotalMilliseconds) < session.MinMSecDelta)
                errorCode = ErrorCode.MinDeltaFail;
            if (errorCode == ErrorCode.OK)
            {
                lock (_stateLock)
                {
                    double offset = (dateTime.Value - DateTime.Now).TotalSeconds;
                    WriteState("kernel/clock-offset", offset.ToString(CultureInfo.InvariantCulture));
                    WriteState("kernel/time-old", old.ToString("o", CultureInfo.InvariantCulture));
                    WriteState("kernel/time-new", dateTime.Value.ToString("o", CultureInfo.InvariantCulture));
                    if (timeZone.Length > 0)
                        WriteState("kernel/time-zone", timeZone);
                }
            }
            return sc.CommandSetDateTimeValue2((long)Math.Round(delta.TotalSeconds), delayChannel, errorCode);
        }

        /// <summary>
        /// The module's description file, from the requested position, at most the requested
        /// portion; ServerCommand compresses it.
        /// </summary>
        private byte[] ModuleDescription(ServerCommand sc, byte[] frame)
        {
            ushort packetNumber;
            ushort moduleType;
            uint beginPosition;
            ushort maxSizePortion;
            if (!sc.DecodeModuleRequestDescription(frame, out packetNumber, out moduleType, out beginPosition, out maxSizePortion))
                return KernelError(CommandTransmit.ModuleRequestDescription, ErrorCode.ProtocolError);
            string path = _state.PathOf(Path.Combine("modules", moduleType.ToString(CultureInfo.InvariantCulture) + ".xml"));
            if (!File.Exists(path))
            {
                ErrorCode errorCode = FindModule(moduleType) != null ? ErrorCode.ModuleDescriptionFileNotExist : ErrorCode.ModuleNotExist;
                return sc.CommandModuleRequestDescription(packetNumber, moduleType, errorCode, 0, 0, null);
            }
            byte[] description = File.ReadAllBytes(path);
            if (beginPosition > description.Length)
                return sc.CommandModuleRequestDescription(packetNumber, moduleType, ErrorCode.ProtocolError, 0, 0, null);
            if (maxSizePortion == 0 || maxSizePortion > 60000)
                maxSizePortion = 60000;
            int length = (int)Math.Min(maxSizePortion, description.Length - beginPosition);
            byte[] portion = new byte[length];
            Buffer.BlockCopy(description, (int)beginPosition, portion, 0, length);
            return sc.CommandModuleRequestDescription(packetNumber, moduleType, ErrorCode.OK, (uint)description.Length, beginPosition, portion);
        }

        #endregion

        #region State

        private IStandInModule FindModule(ushort moduleType)
        {
            lock (_modules)
            {
                IStandInModule module;
                return _modules.TryGetValue(moduleType, out module) ? module : null;
            }
        }

        private DateTime ControllerNow()
        {
            double offset;
            if (!double.TryParse(ReadState("kernel/clock-offset", "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out offset))
                offset = 0;
            return DateTime.Now.AddSeconds(offset);
        }

        private DateTime? ReadDateState(string name)
        {
            DateTime value;
            if (DateTime.TryParse(ReadState(name, string.Empty), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value))
                return value;
            return null;
        }

        private static string LocalTimeZone()
        {
            TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            return string.Format("{0}{1:00}-{2:00}", offset < TimeSpan.Zero ? "-" : "+", Math.Abs(offset.Hours), Math.Abs(offset.Minutes));
        }

        private string ReadState(string name, string defaultValue)
        {
            string path = _state.PathOf(name);
            lock (_stateLock)
            {
                return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8).Trim() : defaultValue;
            }
        }

        private void WriteState(string name, string value)
        {
            string path = _state.PathOf(name);
            lock (_stateLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, value, new UTF8Encoding(false));
            }
        }

        #endregion
    }
}
