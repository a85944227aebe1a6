// Part of the stand-in for a TK-16L controller (see Program.cs): its RemoteAdmin service (port 3100).
// Requests are read with the tree's RemoteAdmin.Protocol.ServerSocket and answered in the frame of
// src/RemoteAdmin/Client/ClientCommand.cs from the state folder: the registry (registry/, one file
// per value, see RegistryStore), the controller's file system (fs/, where "\NANDFlash\x" is
// fs/NANDFlash/x, names matched without regard to case), the controller clock (kernel/clock-offset,
// shared with the stand-in kernel) and the named events. Running a file or tests answers from that
// state: nothing is executed. A shutdown applies the init-registry file, as a restart would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using RemoteAdmin.Protocol;

namespace StandInController
{
    public class RemoteAdminService
    {
        private const string SignalLevelEvent = "RasCheckSignalLevelEvent";
        private const string TsetupKey = @"SOFTWARE\NPF QUARERIO\TSETUP";

        private readonly IPAddress _address;
        private readonly int _port;
        private readonly State _state;
        private readonly RegistryStore _registry;
        private readonly Dictionary<string, EventState> _events = new Dictionary<string, EventState>(StringComparer.OrdinalIgnoreCase);
        private TcpListener _listener;

        private class EventState
        {
            public bool Signaled;
            public bool AutoReset;
            public DateTime Created;
            public int HoldTime;
        }

        public RemoteAdminService(IPAddress address, int port, State state)
        {
            _address = address;
            _port = port;
            _state = state;
            Directory.CreateDirectory(FileSystemRoot);
            _registry = new RegistryStore(_state.PathOf("registry"));
            Seed();
        }

        private string FileSystemRoot
        {
            get { return _state.PathOf("fs"); }
        }

        public void Start()
        {
            _listener = new TcpListener(_address, _port);
            _listener.Start();
            Thread thread = new Thread(AcceptLoop);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Stops listening; connections already open end with their clients.
        /// </summary>
        public void Stop()
        {
            if (_listener != null)
                _listener.Stop();
        }

        #region Connections

        private void AcceptLoop()
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = _listener.AcceptSocket();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                Thread thread = new Thread(Serve);
                thread.IsBackground = true;
                thread.Start(socket);
            }
        }

        private void Serve(object parameter)
        {
            Socket socket = (Socket)parameter;
            ServerSocket serverSocket = new ServerSocket(socket);
            try
            {
                // ServerSocket.Read throws when the client has closed the connection.
                while (true)
                {
                    Command command;
                    byte[] data = serverSocket.Read(100, out command);
                    if (data == null || data.Length == 0)
                        continue;
                    foreach (byte[] answer in Process(data, socket))
                        serverSocket.Write(answer);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    serverSocket.Disconnect();
                }
                catch (Exception)
                {
                }
                socket.Close();
            }
        }

        #endregion

        /// <summary>
        /// Answers one request frame; RunFile and RunTests answer more than once.
        /// </summary>
        public IEnumerable<byte[]> Process(byte[] frame, Socket socket)
        {
            RemoteAdminRequest request = new RemoteAdminRequest(frame);
            List<byte[]> answers = new List<byte[]>();
            Command command = request.Command;
            try
            {
                switch (command)
                {
                    case Command.BrowseFiles:
                    case Command.BrowseCompressFiles:
                        answers.Add(Browse(request));
                        break;
                    case Command.FileInfo:
                        answers.Add(FileInfo(request));
                        break;
                    case Command.UploadFile:
                    case Command.UploadCompressFile:
                        answers.Add(Upload(request));
                        break;
                    case Command.DownloadFile:
                    case Command.DownloadCompressFile:
                        answers.Add(Download(request));
                        break;
                    case Command.DeleteFile:
                        answers.Add(Delete(request));
                        break;
                    case Command.RunFile:
                        answers.AddRange(Run(request));
                        break;
                    case Command.RunTests:
                        answers.AddRange(RunTests(request));
                        break;
                    case Command.Shutdown:
                        answers.Add(Shutdown(request, socket));
                        break;
                    case Command.GetDateTime:
                        answers.Add(new RemoteAdminAnswer(command, ResultCommand.OK).DateTime(ControllerTime).ToArray());
                        break;
                    case Command.SetDateTime:
                        answers.Add(SetDateTime(request));
                        break;
                    case Command.ReadRegistryKey:
                        answers.Add(ReadRegistryKey(request));
                        break;
                    case Command.ReadRegistryKeys:
                        answers.Add(ReadRegistryKeys(request));
                        break;
                    case Command.WriteRegistryKey:
                        answers.Add(WriteRegistryKey(request));
                        break;
                    case Command.CreateEvent:
                        answers.Add(CreateEvent(request));
                        break;
                    case Command.ReadXmlValue:
                        answers.Add(ReadXmlValue(request));
                        break;
                    case Command.WriteXmlValue:
                        answers.Add(WriteXmlValue(request));
                        break;
                    default:
                        answers.Add(new RemoteAdminAnswer(command, ResultCommand.UnknownCommand).ToArray());
                        break;
                }
            }
            catch (EndOfStreamException)
            {
                answers.Add(Fail(command, ResultCommand.IncorrectArgument, "Некорректные аргументы"));
            }
            catch (IOException ex)
            {
                answers.Add(Fail(command, ResultCommand.Fail, ex.Message));
            }
            catch (UnauthorizedAccessException ex)
            {
                answers.Add(Fail(command, ResultCommand.Fail, ex.Message));
            }
            return answers;
        }

        /// <summary>
        /// A failed answer: the answers that carry an error message get it.
        /// </summary>
        private static byte[] Fail(Command command, ResultCommand result, string message)
        {
            RemoteAdminAnswer answer = new RemoteAdminAnswer(command, result);
            switch (command)
            {
                case Command.BrowseFiles:
                case Command.BrowseCompressFiles:
                case Command.FileInfo:
                case Command.UploadFile:
                case Command.UploadCompressFile:
                case Command.DownloadFile:
                case Command.DownloadCompressFile:
                case Command.DeleteFile:
                case Command.RunFile:
                    answer.String(message);
                    break;
            }
            return answer.ToArray();
        }

        #region Files

        private byte[] Browse(RemoteAdminRequest request)
        {
            Command command = request.Command;
            string directory = request.ReadString();
            bool browseChild = request.ReadBool();
            bool compress = command == Command.BrowseCompressFiles && request.ReadBool();
            uint position = request.ReadUInt32();
            uint portion = request.ReadUInt32();

            string path = MapPath(directory);
            if (!Directory.Exists(path))
                return Fail(command, ResultCommand.DirectoryNotExist, "Каталога не существует");

            StringBuilder xml = new StringBuilder("<browse>");
            AppendDirectory(xml, path, browseChild);
            xml.Append("</browse>");
            uint total = (uint)xml.Length;
            uint start = Math.Min(position, total);
            uint size = total - start;
            if (portion > 0 && size > portion)
                size = portion;
            string part = xml.ToString((int)start, (int)size);
            bool isLast = start + size >= total;

            RemoteAdminAnswer answer = new RemoteAdminAnswer(command, ResultCommand.OK).String(string.Empty).Bool(isLast);
            if (command == Command.BrowseCompressFiles)
                answer.Bool(size == 0).UInt32(total).UInt32(size).Packed(Encoding.UTF8.GetBytes(part), compress);
            else
                answer.UInt32(total).UInt32(size).String(part);
            return answer.ToArray();
        }

        private static void AppendDirectory(StringBuilder xml, string path, bool browseChild)
        {
            string[] directories = Directory.GetDirectories(path);
            Array.Sort(directories, StringComparer.OrdinalIgnoreCase);
            foreach (string directory in directories)
            {
                xml.AppendFormat("<dir name=\"{0}\"", Escape(Path.GetFileName(directory)));
                if (browseChild)
                {
                    xml.Append(">");
                    AppendDirectory(xml, directory, true);
                    xml.Append("</dir>");
                }
                else
                    xml.Append("/>");
            }
            string[] files = Directory.GetFiles(path);
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            foreach (string file in files)
                xml.AppendFormat("<file name=\"{0}\"/>", Escape(Path.GetFileName(file)));
        }

        private static string Escape(string text)
        {
            return text.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        private byte[] FileInfo(RemoteAdminRequest request)
        {
            string fileName = request.ReadString();
            uint crcSize = request.ReadUInt32();
            string path = MapPath(fileName);
            if (!File.Exists(path))
                return Fail(request.Command, ResultCommand.FileNotExist, "Файл не существует");
            byte[] data = File.ReadAllBytes(path);
            // CRC первых crcSize байт (0 - всего файла), чтобы клиент мог продолжить прерванную передачу.
            int count = crcSize == 0 || crcSize > data.Length ? data.Length : (int)crcSize;
            byte[] part = new byte[count];
            Array.Copy(data, part, count);
            return new RemoteAdminAnswer(request.Command, ResultCommand.OK).String(string.Empty)
                .UInt32((uint)data.Length).UInt32(RemoteAdmin.Public.CRC.GenerateChecksum(part)).ToArray();
        }

        private byte[] Upload(RemoteAdminRequest request)
        {
            Command command = request.Command;
            string fileName = request.ReadString();
            bool forceCreateDirectory = request.ReadBool();
            bool compress = command == Command.UploadCompressFile && request.ReadBool();
            uint position = request.ReadUInt32();
            byte[] data = request.ReadBytes(compress);

            string path = MapPath(fileName);
            string directory = Path.GetDirectoryName(path);
            if (!Directory.Exists(directory))
            {
                if (!forceCreateDirectory)
                    return Fail(command, ResultCommand.DirectoryNotExist, "Каталога не существует");
                Directory.CreateDirectory(directory);
            }
            using (FileStream stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write))
            {
                if (position > stream.Length)
                    return Fail(command, ResultCommand.IncorrectArgument, "Позиция за концом файла");
                stream.SetLength(position);
                stream.Seek(position, SeekOrigin.Begin);
                stream.Write(data, 0, data.Length);
            }
            RemoteAdminAnswer answer = new RemoteAdminAnswer(command, ResultCommand.OK).String(string.Empty);
            if (command == Command.UploadCompressFile)
                answer.Bool(data.Length == 0);
            return answer.UInt32(position + (uint)data.Length).ToArray();
        }

        private byte[] Download(RemoteAdminRequest request)
        {
            Command command = request.Command;
            string fileName = request.ReadString();
            bool compress = command == Command.DownloadCompressFile && request.ReadBool();
            uint position = request.ReadUInt32();
            uint size = request.ReadUInt32();

            string path = MapPath(fileName);
            if (!File.Exists(path))
                return Fail(command, ResultCommand.FileNotExist, "Файл не существует");
            byte[] data;
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                if (position > stream.Length)
                    return Fail(command, ResultCommand.IncorrectArgument, "Позиция за концом файла");
                data = new byte[Math.Min(size, stream.Length - position)];
                stream.Seek(position, SeekOrigin.Begin);
                int read = 0;
                while (read < data.Length)
                    read += stream.Read(data, read, data.Length - read);
            }
            RemoteAdminAnswer answer = new RemoteAdminAnswer(command, ResultCommand.OK).String(string.Empty);
            if (command == Command.DownloadCompressFile)
                answer.Bool(data.Length == 0).UInt32((uint)data.Length).Packed(data, compress);
            else
                answer.UInt32((uint)data.Length).Bytes(data);
            return answer.ToArray();
        }

        private byte[] Delete(RemoteAdminRequest request)
        {
            string path = MapPath(request.ReadString());
            if (!File.Exists(path))
                return Fail(request.Command, ResultCommand.FileNotExist, "Файл не существует");
            File.Delete(path);
            return new RemoteAdminAnswer(request.Command, ResultCommand.OK).String(string.Empty).ToArray();
        }

        private string MapPath(string controllerPath)
        {
            return Resolve(FileSystemRoot, controllerPath);
        }

        /// <summary>
        /// The path under root of a controller path: separators '\' and '/', each name matched to
        /// an existing one without regard to case; ".." stays under root.
        /// </summary>
        public static string Resolve(string root, string controllerPath)
        {
            string path = root;
            if (controllerPath == null)
                return path;
            foreach (string name in controllerPath.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (name == ".")
                    continue;
                if (name == "..")
                {
                    if (path.Length > root.Length)
                        path = Path.GetDirectoryName(path);
                    continue;
                }
                string next = Path.Combine(path, name);
                if (Directory.Exists(path) && !File.Exists(next) && !Directory.Exists(next))
                {
                    foreach (string entry in Directory.GetFileSystemEntries(path))
                    {
                        if (string.Equals(Path.GetFileName(entry), name, StringComparison.OrdinalIgnoreCase))
                        {
                            next = entry;
                            break;
                        }
                    }
                }
                path = next;
            }
            return path;
        }

        #endregion

        #region Run, tests, shutdown

        /// <summary>
        /// A file "runs" when it exists in the file system (a name without a folder is looked for in
        /// \Windows): the answers report its start and its exit with code 0.
        /// </summary>
        private IEnumerable<byte[]> Run(RemoteAdminRequest request)
        {
            string fileName = request.ReadString();
            string arguments = request.ReadString() ?? string.Empty;
            bool waitForExit = request.ReadBool();
            bool debugMode = request.ReadBool();

            string controllerPath = fileName != null && fileName.IndexOfAny(new char[] { '\\', '/' }) < 0 ? @"\Windows\" + fileName : fileName;
            if (!File.Exists(MapPath(controllerPath)))
                return new byte[][] { Fail(Command.RunFile, ResultCommand.FileNotExist, "Файл не существует") };

            string commandLine = string.Format("{0} {1}", controllerPath, arguments).Trim();
            List<byte[]> answers = new List<byte[]>();
            answers.Add(RunAnswer(string.Empty, false, 0, string.Format("Запуск {0}{1}", commandLine, debugMode ? " (отладка)" : string.Empty)));
            if (waitForExit)
                answers.Add(RunAnswer(commandLine, true, 0, "Выполнение завершено"));
            return answers;
        }

        private static byte[] RunAnswer(string output, bool hasExited, int exitCode, string splash)
        {
            return new RemoteAdminAnswer(Command.RunFile, ResultCommand.OK).String(string.Empty)
                .String(output).String(string.Empty).Bool(hasExited).Int32(exitCode).String(splash).ToArray();
        }

        /// <summary>
        /// The tests are the *.dll files of the folder; each is reported, then the total.
        /// </summary>
        private IEnumerable<byte[]> RunTests(RemoteAdminRequest request)
        {
            string directory = request.ReadString();
            request.ReadBool();
            string path = MapPath(directory);
            if (!Directory.Exists(path))
                return new byte[][] { new RemoteAdminAnswer(Command.RunTests, ResultCommand.DirectoryNotExist).ToArray() };

            List<byte[]> answers = new List<byte[]>();
            string[] tests = Directory.GetFiles(path, "*.dll");
            Array.Sort(tests, StringComparer.OrdinalIgnoreCase);
            foreach (string test in tests)
                answers.Add(TestsAnswer(string.Empty, false, 0, string.Empty, string.Format("Тест {0}", Path.GetFileName(test))));
            answers.Add(TestsAnswer("OK", true, 0, string.Format("Выполнено тестов: {0}, ошибок: 0", tests.Length), string.Empty));
            return answers;
        }

        private static byte[] TestsAnswer(string testResult, bool hasExited, int errorCount, string completed, string splash)
        {
            return new RemoteAdminAnswer(Command.RunTests, ResultCommand.OK)
                .String(testResult).Bool(hasExited).Int32(errorCount).String(completed).String(splash).ToArray();
        }

        /// <summary>
        /// The controller restarts after timeout seconds: the connection is closed and the
        /// init-registry file is applied to the registry, as at a controller's start.
        /// </summary>
        private byte[] Shutdown(RemoteAdminRequest request, Socket socket)
        {
            int timeout = request.ReadInt32();
            if (socket != null)
            {
                Timer timer = null;
                // A restarting controller drops every connection. Here only the requesting socket
                // is shut down, while other connections and the listener stay open.
                timer = new Timer(delegate
                {
                    try
                    {
                        socket.Shutdown(SocketShutdown.Both);
                    }
                    catch (Exception)
                    {
                    }
                    ApplyInitRegistry();
                    timer.Dispose();
                }, null, Math.Max(0, timeout) * 1000 + 200, Timeout.Infinite);
            }
            return new RemoteAdminAnswer(Command.Shutdown, ResultCommand.OK).ToArray();
        }

        /// <summary>
        /// The init-registry file (init\InitRegistry, the .xml of its list): registry/key[@name]
        /// elements, the name starting with the root, holding value[@name] elements. A value in
        /// quotes is a string, several quoted ones separated by commas a multi-string; one without
        /// quotes is hex digits for a dword value, else a string; an empty value removes the value.
        /// </summary>
        private void ApplyInitRegistry()
        {
            RegistryValueType type;
            object files;
            _registry.Get(RegistryRoot.HKEY_LOCAL_MACHINE, "init", "InitRegistry", out type, out files);
            string file = null;
            foreach (string item in Convert.ToString(files).Split(';'))
            {
                if (string.Equals(Path.GetExtension(item), ".xml", StringComparison.OrdinalIgnoreCase))
                    file = MapPath(item);
            }
            if (file == null || !File.Exists(file))
                return;
            XmlDocument document = new XmlDocument();
            document.Load(file);
            foreach (XmlElement key in document.SelectNodes("registry/key"))
            {
                string keyName = key.GetAttribute("name");
                int separator = keyName.IndexOf('\\');
                RegistryRoot root;
                if (separator < 0 || !Enum.TryParse(keyName.Substring(0, separator), out root))
                    continue;
                foreach (XmlElement value in key.SelectNodes("value"))
                {
                    string text = value.InnerText.Trim();
                    uint number;
                    if (text.Length == 0)
                        _registry.Set(root, keyName.Substring(separator + 1), value.GetAttribute("name"), RegistryValueType.None, null);
                    else if (text.StartsWith("\""))
                    {
                        string[] strings = text.Substring(1, text.Length - 2).Split(new string[] { "\",\"" }, StringSplitOptions.None);
                        _registry.Set(root, keyName.Substring(separator + 1), value.GetAttribute("name"),
                            strings.Length == 1 ? RegistryValueType.String : RegistryValueType.MultiString,
                            strings.Length == 1 ? (object)strings[0] : strings);
                    }
                    else if (IsDword(root, keyName.Substring(separator + 1), value.GetAttribute("name")) &&
                        uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number))
                        _registry.Set(root, keyName.Substring(separator + 1), value.GetAttribute("name"), RegistryValueType.UInt32, number);
                    else
                        _registry.Set(root, keyName.Substring(separator + 1), value.GetAttribute("name"), RegistryValueType.String, text);
                }
            }
        }

        private bool IsDword(RegistryRoot root, string subKey, string name)
        {
            RegistryValueType type;
            object value;
            _registry.Get(root, subKey, name, out type, out value);
            return type == RegistryValueType.UInt32;
        }

        #endregion

        #region Clock

        private DateTime ControllerTime
        {
            get { return DateTime.UtcNow + ClockOffset; }
        }

        /// <summary>
        /// Seconds the controller clock runs ahead of this computer's (kernel/clock-offset, shared
        /// with the stand-in kernel).
        /// </summary>
        private TimeSpan ClockOffset
        {
            get
            {
                string file = _state.PathOf(Path.Combine("kernel", "clock-offset"));
                double seconds;
                if (File.Exists(file) && double.TryParse(File.ReadAllText(file).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                    return TimeSpan.FromSeconds(seconds);
                return TimeSpan.Zero;
            }
            set
            {
                string file = _state.PathOf(Path.Combine("kernel", "clock-offset"));
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, value.TotalSeconds.ToString(CultureInfo.InvariantCulture));
            }
        }

        private byte[] SetDateTime(RemoteAdminRequest request)
        {
            DateTime dateTime = request.ReadDateTime();
            if (dateTime.Year < 2000)
                return new RemoteAdminAnswer(Command.SetDateTime, ResultCommand.ErrorSetDateTime).ToArray();
            // The controller clock here is only the offset kept in kernel/clock-offset, so this
            // computer's clock never changes. A controller sets its own clock instead.
            ClockOffset = dateTime - DateTime.UtcNow;
            return new RemoteAdminAnswer(Command.SetDateTime, ResultCommand.OK).DateTime(ControllerTime).ToArray();
        }

        #endregion

        #region Registry and events

        private byte[] ReadRegistryKey(RemoteAdminRequest request)
        {
            RegistryRoot root;
            string subKey, name;
            request.ReadName(out root, out subKey, out name);
            RegistryValueType type;
            object value;
            _registry.Get(root, subKey, name, out type, out value);
            // Значения нет - ответ OK с типом None, как в ReadRegistryKeys.
            return new RemoteAdminAnswer(Command.ReadRegistryKey, ResultCommand.OK).Value(type, value).ToArray();
        }

        private byte[] ReadRegistryKeys(RemoteAdminRequest request)
        {
            int count = request.ReadUInt16();
            RemoteAdminAnswer answer = new RemoteAdminAnswer(Command.ReadRegistryKeys, ResultCommand.OK).UInt16((ushort)count);
            for (int i = 0; i < count; i++)
            {
                RegistryRoot root;
                string subKey, name;
                request.ReadName(out root, out subKey, out name);
                RegistryValueType type;
                object value;
                _registry.Get(root, subKey, name, out type, out value);
                answer.Value(type, value);
            }
            return answer.ToArray();
        }

        private byte[] WriteRegistryKey(RemoteAdminRequest request)
        {
            RegistryRoot root;
            string subKey, name;
            request.ReadName(out root, out subKey, out name);
            RegistryValueType type;
            object value;
            request.ReadValue(out type, out value);
            if (root == RegistryRoot.None || string.IsNullOrEmpty(subKey) || name == null)
                return new RemoteAdminAnswer(Command.WriteRegistryKey, ResultCommand.IncorrectArgument).ToArray();
            _registry.Set(root, subKey, name, type, value);
            return new RemoteAdminAnswer(Command.WriteRegistryKey, ResultCommand.OK).ToArray();
        }

        /// <summary>
        /// Named events: Create makes one (held for holdTime ms when given), Open needs one,
        /// SetOn/SetOff set its state. The modem's RasCheckSignalLevelEvent, when set, makes the
        /// modem measure the signal level again.
        /// </summary>
        private byte[] CreateEvent(RemoteAdminRequest request)
        {
            string name = request.ReadString() ?? string.Empty;
            EventMode mode = (EventMode)request.ReadByte();
            int holdTime = request.ReadInt32();
            bool created = false;
            EventState state;
            lock (_events)
            {
                if (_events.TryGetValue(name, out state) && state.HoldTime > 0 && (DateTime.UtcNow - state.Created).TotalMilliseconds > state.HoldTime)
                {
                    _events.Remove(name);
                    state = null;
                }
                if (state == null)
                {
                    if ((mode & EventMode.Create) == 0)
                        return new RemoteAdminAnswer(Command.CreateEvent, ResultCommand.EventNotExist).ToArray();
                    state = new EventState();
                    state.Created = DateTime.UtcNow;
                    state.HoldTime = holdTime;
                    state.AutoReset = (mode & EventMode.AutoReset) != 0;
                    _events[name] = state;
                    created = true;
                }
                if ((mode & EventMode.SetOn) != 0)
                    state.Signaled = true;
                if ((mode & EventMode.SetOff) != 0)
                    state.Signaled = false;
            }
            bool signaled = state.Signaled;
            if (signaled && string.Equals(name, SignalLevelEvent, StringComparison.OrdinalIgnoreCase))
            {
                MeasureSignalLevel();
                lock (_events)
                    state.Signaled = false;
            }
            return new RemoteAdminAnswer(Command.CreateEvent, ResultCommand.OK).Bool(created).Bool(signaled).ToArray();
        }

        /// <summary>
        /// The modem's answer to a level check: a new level (0..31, taken from the clock) and the
        /// time of the check, in the TSETUP key.
        /// </summary>
        private void MeasureSignalLevel()
        {
            DateTime now = DateTime.UtcNow;
            RegistryValueType type;
            object value;
            _registry.Get(RegistryRoot.HKEY_LOCAL_MACHINE, TsetupKey, "ModemModemSignalLevel", out type, out value);
            uint previous = value == null ? 0 : Convert.ToUInt32(value);
            uint level = (uint)(10 + now.Second % 22);
            if (level == previous)
                level = level == 31 ? 10 : level + 1;
            _registry.Set(RegistryRoot.HKEY_LOCAL_MACHINE, TsetupKey, "ModemModemSignalLevel", RegistryValueType.UInt32, level);
            _registry.Set(RegistryRoot.HKEY_LOCAL_MACHINE, TsetupKey, "ModemModemSignalLevelUpdateDt", RegistryValueType.String,
                now.ToString("dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture));
        }

        #endregion

        #region XML files

        private byte[] ReadXmlValue(RemoteAdminRequest request)
        {
            string path = MapPath(request.ReadString());
            string[] xpaths = request.ReadStrings();
            if (!File.Exists(path))
                return new RemoteAdminAnswer(Command.ReadXmlValue, ResultCommand.FileNotExist).ToArray();
            XmlDocument document = new XmlDocument();
            document.Load(path);
            string[] values = new string[xpaths.Length];
            try
            {
                for (int i = 0; i < xpaths.Length; i++)
                {
                    XmlNode node = document.SelectSingleNode(xpaths[i] ?? string.Empty);
                    values[i] = node == null ? null : node.InnerText;
                }
            }
            catch (System.Xml.XPath.XPathException)
            {
                return new RemoteAdminAnswer(Command.ReadXmlValue, ResultCommand.IncorrectArgument).ToArray();
            }
            return new RemoteAdminAnswer(Command.ReadXmlValue, ResultCommand.OK).Strings(values).ToArray();
        }

        /// <summary>
        /// Sets each node's text; a missing node is made along its path (steps "name",
        /// "name[@attr=\"value\"]" and a last "@attr"). With removeEmpty an empty value removes the node.
        /// </summary>
        private byte[] WriteXmlValue(RemoteAdminRequest request)
        {
            string path = MapPath(request.ReadString());
            int count = request.ReadUInt16();
            string[] xpaths = new string[count];
            string[] values = new string[count];
            for (int i = 0; i < count; i++)
            {
                xpaths[i] = request.ReadString();
                values[i] = request.ReadString();
            }
            bool removeEmpty = request.ReadBool();

            XmlDocument document = new XmlDocument();
            if (File.Exists(path))
                document.Load(path);
            else
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            for (int i = 0; i < count; i++)
            {
                if (string.IsNullOrEmpty(xpaths[i]))
                    return new RemoteAdminAnswer(Command.WriteXmlValue, ResultCommand.IncorrectArgument).ToArray();
                XmlNode node = document.SelectSingleNode(xpaths[i]);
                if (removeEmpty && string.IsNullOrEmpty(values[i]))
                {
                    if (node is XmlAttribute)
                        ((XmlAttribute)node).OwnerElement.Attributes.Remove((XmlAttribute)node);
                    else if (node != null)
                        node.ParentNode.RemoveChild(node);
                    continue;
                }
                if (node == null)
                    node = MakeNode(document, xpaths[i]);
                if (node == null)
                    return new RemoteAdminAnswer(Command.WriteXmlValue, ResultCommand.IncorrectArgument).ToArray();
                if (node is XmlAttribute)
                    node.Value = values[i] ?? string.Empty;
                else
                    node.InnerText = values[i] ?? string.Empty;
            }
            document.Save(path);
            return new RemoteAdminAnswer(Command.WriteXmlValue, ResultCommand.OK).ToArray();
        }

        private static XmlNode MakeNode(XmlDocument document, string xpath)
        {
            XmlNode node = document;
            foreach (string step in SplitSteps(xpath))
            {
                XmlNode next = node.SelectSingleNode(step);
                if (next == null)
                {
                    if (step.StartsWith("@"))
                    {
                        XmlElement owner = node as XmlElement;
                        if (owner == null)
                            return null;
                        owner.SetAttribute(step.Substring(1), string.Empty);
                        next = owner.GetAttributeNode(step.Substring(1));
                    }
                    else
                    {
                        int bracket = step.IndexOf('[');
                        string name = bracket < 0 ? step : step.Substring(0, bracket);
                        if (node == document && document.DocumentElement != null)
                            return null;
                        XmlElement element = document.CreateElement(name);
                        if (bracket >= 0)
                        {
                            // name[@attr="value"] или name[@attr='value']
                            string predicate = step.Substring(bracket + 1).TrimEnd(']');
                            int equal = predicate.IndexOf('=');
                            if (!predicate.StartsWith("@") || equal < 0)
                                return null;
                            string value = predicate.Substring(equal + 1).Trim().Trim('"', '\'');
                            element.SetAttribute(predicate.Substring(1, equal - 1).Trim(), value);
                        }
                        node.AppendChild(element);
                        next = element;
                    }
                }
                node = next;
            }
            return node == document ? null : node;
        }

        private static List<string> SplitSteps(string xpath)
        {
            List<string> steps = new List<string>();
            StringBuilder step = new StringBuilder();
            int depth = 0;
            char quote = '\0';
            foreach (char c in xpath.TrimStart('/'))
            {
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '"' || c == '\'')
                    quote = c;
                else if (c == '[')
                    depth++;
                else if (c == ']')
                    depth--;
                else if (c == '/' && depth == 0)
                {
                    steps.Add(step.ToString());
                    step.Length = 0;
                    continue;
                }
                step.Append(c);
            }
            if (step.Length > 0)
                steps.Add(step.ToString());
            return steps;
        }

        #endregion

        #region First start

        /// <summary>
        /// A new state folder gets the values a controller ships with; existing values stay.
        /// </summary>
        private void Seed()
        {
            const string tk16l = @"Software\NPF QUARERIO\TK16L";
            SeedValue(tk16l, "StartUpFolder", RegistryValueType.String, @"\NANDFLASH\TK16L");
            SeedValue(tk16l, "InitFolder", RegistryValueType.String, @"\NANDFLASH\TK16L\init");
            SeedValue(tk16l, "Version", RegistryValueType.String, "2.0.0");
            SeedValue("init", "InitRegistry", RegistryValueType.String, @"\NANDFlash\initreg.xml");
            SeedValue(TsetupKey, "ModemConnectionType", RegistryValueType.UInt32, 1u);
            SeedValue(TsetupKey, "ModemConnectionStatus", RegistryValueType.UInt32, 0u);
            SeedValue(TsetupKey, "ModemConnectionIp", RegistryValueType.String, string.Empty);
            SeedValue(TsetupKey, "ModemConnectionGateway", RegistryValueType.String, string.Empty);
            SeedValue(TsetupKey, "ModemConnectionUpdateDt", RegistryValueType.String, string.Empty);
            SeedValue(TsetupKey, "VpnConnectionStatus", RegistryValueType.UInt32, 0u);
            SeedValue(TsetupKey, "VpnConnectionIp", RegistryValueType.String, string.Empty);
            SeedValue(TsetupKey, "VpnConnectionGateway", RegistryValueType.String, string.Empty);
            SeedValue(TsetupKey, "VpnConnectionUpdateDt", RegistryValueType.String, string.Empty);
            SeedValue(TsetupKey, "ModemModemSignalLevel", RegistryValueType.UInt32, 0u);
            SeedValue(TsetupKey, "ModemModemSignalLevelUpdateDt", RegistryValueType.String, string.Empty);
            SeedValue("Ident", "Name", RegistryValueType.String, "TK16L");
            SeedValue(@"Comm\ENET1", "DisplayName", RegistryValueType.String, "ENET1");
            SeedValue(@"Comm\ENET1\Parms\TcpIp", "EnableDHCP", RegistryValueType.UInt32, 0u);
            SeedValue(@"Comm\ENET1\Parms\TcpIp", "IpAddress", RegistryValueType.MultiString, new string[] { "127.0.0.1" });
            SeedValue(@"Comm\ENET1\Parms\TcpIp", "Subnetmask", RegistryValueType.MultiString, new string[] { "255.0.0.0" });
            SeedValue(@"Comm\ENET1\Parms\TcpIp", "DefaultGateway", RegistryValueType.MultiString, new string[] { string.Empty });
            SeedValue(@"Comm\ENET1\Parms\TcpIp", "DNS", RegistryValueType.MultiString, new string[0]);
            SeedValue(@"Comm\ENET1\Parms", "MAC1", RegistryValueType.UInt32, 0x0200u);
            SeedValue(@"Comm\ENET1\Parms", "MAC2", RegistryValueType.UInt32, 0x0000u);
            SeedValue(@"Comm\ENET1\Parms", "MAC3", RegistryValueType.UInt32, 0x0001u);

            lock (_events)
                _events[SignalLevelEvent] = new EventState { Created = DateTime.UtcNow, AutoReset = true };

            Directory.CreateDirectory(MapPath(@"\NANDFLASH\TK16L\init"));
            Directory.CreateDirectory(MapPath(@"\NANDFlash2\RemoteAdmin"));
            string getrtc = MapPath(@"\Windows\getrtc.exe");
            if (!File.Exists(getrtc))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(getrtc));
                File.WriteAllBytes(getrtc, new byte[0]);
            }
            string device = MapPath(@"\NANDFlash\device.xml");
            if (!File.Exists(device))
                File.WriteAllText(device, "<DeviceInfoParams><SerialNumber>00000001</SerialNumber><DeviceName>TK16L</DeviceName><DeviceDescription /></DeviceInfoParams>");
        }

        private void SeedValue(string subKey, string name, RegistryValueType type, object value)
        {
            RegistryValueType current;
            object currentValue;
            _registry.Get(RegistryRoot.HKEY_LOCAL_MACHINE, subKey, name, out current, out currentValue);
            if (current == RegistryValueType.None)
                _registry.Set(RegistryRoot.HKEY_LOCAL_MACHINE, subKey, name, type, value);
        }

        #endregion
    }

    /// <summary>
    /// The stand-in's registry, one file per value: registry/ROOT/key/.../name (the layout the
    /// stand-in kernel reads its passwords from). A string is the file's text; other types carry
    /// a .reg-style prefix: "dword:" + 8 hex digits, "qword:" + 16 hex digits, "hex:" + bytes
    /// separated by commas, "multi_sz:" + one string per line. Names are matched without regard
    /// to case.
    /// </summary>
    public class RegistryStore
    {
        private readonly string _folder;

        public RegistryStore(string folder)
        {
            _folder = folder;
        }

        public void Get(RegistryRoot root, string subKey, string name, out RegistryValueType type, out object value)
        {
            type = RegistryValueType.None;
            value = null;
            lock (this)
            {
                string path = PathOf(root, subKey, name);
                if (!File.Exists(path))
                    return;
                string text = File.ReadAllText(path, Encoding.UTF8);
                if (text.StartsWith("dword:"))
                {
                    type = RegistryValueType.UInt32;
                    value = uint.Parse(text.Substring(6).Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }
                else if (text.StartsWith("qword:"))
                {
                    type = RegistryValueType.UInt64;
                    value = ulong.Parse(text.Substring(6).Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }
                else if (text.StartsWith("hex:"))
                {
                    type = RegistryValueType.Binary;
                    string[] items = text.Substring(4).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    byte[] bytes = new byte[items.Length];
                    for (int i = 0; i < items.Length; i++)
                        bytes[i] = byte.Parse(items[i].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    value = bytes;
                }
                else if (text.StartsWith("multi_sz:"))
                {
                    type = RegistryValueType.MultiString;
                    string items = text.Substring(9);
                    value = items.Length == 0 ? new string[0] : items.Split('\n');
                }
                else
                {
                    type = RegistryValueType.String;
                    value = text.Trim();
                }
            }
        }

        public void Set(RegistryRoot root, string subKey, string name, RegistryValueType type, object value)
        {
            lock (this)
            {
                string path = PathOf(root, subKey, name);
                if (type == RegistryValueType.None)
                {
                    if (File.Exists(path))
                        File.Delete(path);
                    return;
                }
                string text;
                switch (type)
                {
                    case RegistryValueType.UInt32: text = "dword:" + Convert.ToUInt32(value).ToString("x8"); break;
                    case RegistryValueType.UInt64: text = "qword:" + Convert.ToUInt64(value).ToString("x16"); break;
                    case RegistryValueType.Binary: text = "hex:" + BitConverter.ToString((byte[])value ?? new byte[0]).Replace('-', ','); break;
                    case RegistryValueType.MultiString: text = "multi_sz:" + string.Join("\n", (string[])value ?? new string[0]); break;
                    default: text = Convert.ToString(value); break;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, text, new UTF8Encoding(false));
            }
        }

        private string PathOf(RegistryRoot root, string subKey, string name)
        {
            return RemoteAdminService.Resolve(_folder, string.Format(@"{0}\{1}\{2}", root, subKey, name));
        }
    }
}
