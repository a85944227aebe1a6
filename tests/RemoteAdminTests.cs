using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Quarerio.Common.Server;
using Quarerio.Common.Shared;
using RemoteAdmin.Client;
using RemoteAdmin.Protocol;
using StandInController;
using Xunit;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// The RemoteAdmin codec: what the client encodes the controller side reads, and back.
    /// </summary>
    public class RemoteAdminCodecTests
    {
        private readonly ClientCommand _client = new ClientCommand();

        [Fact]
        public void FileCommandsRoundTrip()
        {
            var browse = new RemoteAdminRequest(_client.CommandBrowseCompress(@"\NANDFlash", true, true, 7, 100));
            Assert.Equal(Command.BrowseCompressFiles, browse.Command);
            Assert.Equal(@"\NANDFlash", browse.ReadString());
            Assert.True(browse.ReadBool());
            Assert.True(browse.ReadBool());
            Assert.Equal(7u, browse.ReadUInt32());
            Assert.Equal(100u, browse.ReadUInt32());

            // The answer is built by the controller-side writer, with its fields in the order the
            // client decodes them.
            byte[] answer = new RemoteAdminAnswer(Command.BrowseCompressFiles, ResultCommand.OK).String("").Bool(true).Bool(false)
                .UInt32(30).UInt32(9).Packed(Encoding.UTF8.GetBytes("<browse/>"), true).ToArray();
            ResultCommand result; string error, xml; bool isLast, isEmpty; uint total, size;
            Assert.True(_client.DecodeBrowseCompress(answer, out result, out error, out isLast, out isEmpty, out total, out size, out xml));
            // The arrays compare element by element as boxed values, so 30u and 9u must be uint.
            Assert.Equal(new object[] { ResultCommand.OK, true, false, 30u, 9u, "<browse/>" }, new object[] { result, isLast, isEmpty, total, size, xml });

            byte[] data = { 1, 2, 3, 4, 5 };
            var upload = new RemoteAdminRequest(_client.CommandUploadCompress(@"\a\b.bin", true, true, 10, data, 1, 3));
            Assert.Equal(@"\a\b.bin", upload.ReadString());
            Assert.True(upload.ReadBool());
            // The compress flag read from the request decides how the bytes that follow are read.
            bool compress = upload.ReadBool();
            Assert.Equal(10u, upload.ReadUInt32());
            // Offset 1 and count 3 of { 1, 2, 3, 4, 5 } give { 2, 3, 4 }.
            Assert.Equal(new byte[] { 2, 3, 4 }, upload.ReadBytes(compress));
            uint position;
            Assert.True(_client.DecodeUploadCompress(new RemoteAdminAnswer(Command.UploadCompressFile, ResultCommand.OK).String("").Bool(false).UInt32(13).ToArray(),
                out result, out error, out isEmpty, out position));
            Assert.Equal(13u, position);

            var download = new RemoteAdminRequest(_client.CommandDownload(@"\a\b.bin", 4, 8));
            Assert.Equal(Command.DownloadFile, download.Command);
            Assert.Equal(@"\a\b.bin", download.ReadString());
            Assert.Equal(4u, download.ReadUInt32());
            Assert.Equal(8u, download.ReadUInt32());
            byte[] read;
            Assert.True(_client.DecodeDownload(new RemoteAdminAnswer(Command.DownloadFile, ResultCommand.OK).String("").UInt32(2).Bytes(new byte[] { 9, 8 }).ToArray(),
                out result, out error, out size, out read));
            Assert.Equal(new byte[] { 9, 8 }, read);

            var info = new RemoteAdminRequest(_client.CommandFileInfo(@"\a\b.bin", 5));
            Assert.Equal(@"\a\b.bin", info.ReadString());
            Assert.Equal(5u, info.ReadUInt32());
            uint crc;
            // A FileNotExist answer still decodes as true, and it carries the error text.
            Assert.True(_client.DecodeFileInfo(new RemoteAdminAnswer(Command.FileInfo, ResultCommand.FileNotExist).String("нет файла").ToArray(),
                out result, out error, out size, out crc));
            Assert.Equal(ResultCommand.FileNotExist, result);
            Assert.Equal("нет файла", error);

            var delete = new RemoteAdminRequest(_client.CommandDeleteFile(@"\a\b.bin"));
            Assert.Equal(Command.DeleteFile, delete.Command);
            Assert.Equal(@"\a\b.bin", delete.ReadString());
            Assert.True(_client.DecodeDeleteFile(new RemoteAdminAnswer(Command.DeleteFile, ResultCommand.OK).String("").ToArray(), out result, out error));
            Assert.Equal(ResultCommand.OK, result);
        }

        [Fact]
        public void RunAndShutdownCommandsRoundTrip()
        {
            var run = new RemoteAdminRequest(_client.CommandRun("getrtc.exe", "-s", true, false));
            Assert.Equal(Command.RunFile, run.Command);
            // The fields come out in argument order: file, arguments, then the two flags.
            Assert.Equal(new object[] { "getrtc.exe", "-s", true, false }, new object[] { run.ReadString(), run.ReadString(), run.ReadBool(), run.ReadBool() });
            ResultCommand result; string output, errors, splash, error; bool hasExited; int exitCode;
            Assert.True(_client.DecodeRun(new RemoteAdminAnswer(Command.RunFile, ResultCommand.OK).String("").String("out").String("err").Bool(true).Int32(3).String("done").ToArray(),
                out result, out output, out errors, out hasExited, out exitCode, out splash, out error));
            Assert.Equal(new object[] { "out", "err", true, 3, "done" }, new object[] { output, errors, hasExited, exitCode, splash });

            var tests = new RemoteAdminRequest(_client.CommandRunTests(@"\Tests", true));
            Assert.Equal(@"\Tests", tests.ReadString());
            Assert.True(tests.ReadBool());
            string testResult, completed; int errorCount;
            Assert.True(_client.DecodeRunTests(new RemoteAdminAnswer(Command.RunTests, ResultCommand.OK).String("OK").Bool(true).Int32(1).String("всего 2").String("").ToArray(),
                out result, out testResult, out hasExited, out errorCount, out completed, out splash));
            Assert.Equal(new object[] { "OK", true, 1, "всего 2" }, new object[] { testResult, hasExited, errorCount, completed });

            var shutdown = new RemoteAdminRequest(_client.CommandShutdown(15));
            Assert.Equal(15, shutdown.ReadInt32());
            Assert.True(_client.DecodeShutdown(new RemoteAdminAnswer(Command.Shutdown, ResultCommand.OK).ToArray(), out result));
            // An answer to another command is not this command's answer.
            Assert.False(_client.DecodeShutdown(new RemoteAdminAnswer(Command.RunFile, ResultCommand.OK).ToArray(), out result));
        }

        [Fact]
        public void RegistryEventXmlAndTimeCommandsRoundTrip()
        {
            var names = new[] { new RegistryParamName { Root = RegistryRoot.HKEY_LOCAL_MACHINE, SubKey = @"Comm\X", ParamName = "DNS" } };
            var read = new RemoteAdminRequest(_client.CommandReadRegistryKeys(names));
            // The name count comes first, as a UInt16.
            Assert.Equal(1, read.ReadUInt16());
            RegistryRoot root; string subKey, name;
            read.ReadName(out root, out subKey, out name);
            Assert.Equal(new object[] { RegistryRoot.HKEY_LOCAL_MACHINE, @"Comm\X", "DNS" }, new object[] { root, subKey, name });
            ResultCommand result; RegistryParamValue[] values;
            // Three values of different types, the last one None with a null value, all in one
            // answer.
            Assert.True(_client.DecodeReadRegistryKeys(new RemoteAdminAnswer(Command.ReadRegistryKeys, ResultCommand.OK).UInt16(3)
                .Value(RegistryValueType.MultiString, new[] { "a", "b" }).Value(RegistryValueType.UInt64, 5ul).Value(RegistryValueType.None, null).ToArray(),
                out result, out values));
            Assert.Equal(new[] { "a", "b" }, (string[])values[0].ParamValue);
            Assert.Equal(5ul, values[1].ParamValue);
            Assert.Equal(RegistryValueType.None, values[2].ParamType);

            var write = new RemoteAdminRequest(_client.CommandWriteRegistryKey(RegistryRoot.HKEY_CURRENT_USER, "K", "V", RegistryValueType.Binary, new byte[] { 7 }));
            write.ReadName(out root, out subKey, out name);
            RegistryValueType type; object value;
            write.ReadValue(out type, out value);
            Assert.Equal(new byte[] { 7 }, value);
            Assert.True(_client.DecodeReadRegistryKey(new RemoteAdminAnswer(Command.ReadRegistryKey, ResultCommand.OK).Value(RegistryValueType.UInt32, 42u).ToArray(),
                out result, out type, out value));
            Assert.Equal(42u, value);

            var createEvent = new RemoteAdminRequest(_client.CommandCreateEvent("E", EventMode.Open | EventMode.SetOn, 500));
            // EventMode.Open | SetOn travels as one byte, 6 here.
            Assert.Equal(new object[] { "E", (byte)6, 500 }, new object[] { createEvent.ReadString(), createEvent.ReadByte(), createEvent.ReadInt32() });
            bool created, signaled;
            Assert.True(_client.DecodeCreateEvent(new RemoteAdminAnswer(Command.CreateEvent, ResultCommand.OK).Bool(false).Bool(true).ToArray(), out result, out created, out signaled));
            Assert.True(signaled);

            var xmlWrite = new RemoteAdminRequest(_client.CommandWriteXmlValue("f.xml", new[] { new XPathValue { XPath = "a/b", Value = null } }, true));
            // A null value comes back as null, not as an empty string; the XPath count is a
            // UInt16.
            Assert.Equal(new object[] { "f.xml", 1, "a/b", null, true },
                new object[] { xmlWrite.ReadString(), (int)xmlWrite.ReadUInt16(), xmlWrite.ReadString(), xmlWrite.ReadString(), xmlWrite.ReadBool() });
            string[] strings;
            Assert.True(_client.DecodeReadXmlValue(new RemoteAdminAnswer(Command.ReadXmlValue, ResultCommand.OK).Strings(new[] { "1", null }).ToArray(), out result, out strings));
            Assert.Equal(new[] { "1", null }, strings);

            // The time has 123 ms, so a round trip that drops milliseconds fails.
            var time = new DateTime(2026, 12, 13, 10, 0, 0, 123);
            Assert.Equal(time, new RemoteAdminRequest(_client.CommandSetDateTime(time)).ReadDateTime());
            DateTime? controllerTime;
            Assert.True(_client.DecodeGetDateTime(new RemoteAdminAnswer(Command.GetDateTime, ResultCommand.OK).DateTime(time).ToArray(), out result, out controllerTime));
            Assert.Equal(time, controllerTime);
        }

        [Fact]
        public void FrameIsCompleteOnlyWhenItsLengthHasArrived()
        {
            byte[] frame = _client.CommandDeleteFile(@"\x.txt");
            // One byte short of the frame must read as incomplete.
            int count = frame.Length - 1;
            int size;
            Assert.False(RemoteAdmin.Common.ComleteReceive(ref frame, ref count, out size));
            count = frame.Length;
            Assert.True(RemoteAdmin.Common.ComleteReceive(ref frame, ref count, out size));
            Assert.Equal(frame.Length, size);
        }
    }

    /// <summary>
    /// ProcessProtocol against the stand-in controller's RemoteAdmin service on 127.0.0.1.
    /// </summary>
    public class RemoteAdminProcessProtocolTests : IDisposable
    {
        private readonly string _stateFolder;
        private readonly string _localFolder;
        private readonly ProcessProtocol _protocol;

        public RemoteAdminProcessProtocolTests()
        {
            _stateFolder = Path.Combine(Path.GetTempPath(), "ra-state-" + Guid.NewGuid().ToString("N"));
            _localFolder = Path.Combine(Path.GetTempPath(), "ra-local-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_stateFolder);
            Directory.CreateDirectory(_localFolder);
            // A port is taken from the OS and released for the service to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            new RemoteAdminService(IPAddress.Loopback, port, new State(_stateFolder)).Start();
            _protocol = new ProcessProtocol(new SocketTransfer("127.0.0.1", port));
        }

        public void Dispose()
        {
            _protocol.Dispose();
            Directory.Delete(_stateFolder, true);
            Directory.Delete(_localFolder, true);
        }

        [Fact]
        public void BrowseCollectsEveryPage()
        {
            // The request names \NANDFlash\TK16L, while the files lie in fs/NANDFLASH/TK16L under
            // the state folder. WriteAllText needs this folder to exist already.
            string folder = Path.Combine(_stateFolder, "fs", "NANDFLASH", "TK16L");
            for (int i = 0; i < 5; i++)
                File.WriteAllText(Path.Combine(folder, string.Format("module{0}.dll", i)), "x");

            // The same listing has to come back both plain and compressed.
            foreach (bool compress in new[] { false, true })
            {
                string xml;
                Assert.True(_protocol.Browse(@"\NANDFlash\TK16L", false, 16, compress, true, out xml));
                var document = new XmlDocument();
                document.LoadXml(xml);
                Assert.Equal(Enumerable.Range(0, 5).Select(i => string.Format("module{0}.dll", i)),
                    document.SelectNodes("browse/file/@name").Cast<XmlNode>().Select(n => n.Value));
            }
        }

        [Fact]
        public void UploadedFileDownloadsWithTheSameBytes()
        {
            // 100000 bytes in blocks of 32768 are three full blocks and one of 1696. Seed 1 makes
            // the data the same on every run.
            var bytes = new byte[100000];
            new Random(1).NextBytes(bytes);
            string source = Path.Combine(_localFolder, "data.bin");
            File.WriteAllBytes(source, bytes);

            foreach (bool compress in new[] { false, true })
            {
                // Separate remote folders, so the compressed run does not find the plain run's
                // file.
                string remote = compress ? @"\NANDFlash\zip" : @"\NANDFlash\plain";
                Assert.True(_protocol.UploadFile(source, remote, 32768, true, 1, compress, true));
                string target = Path.Combine(_localFolder, compress ? "zip" : "plain");
                Directory.CreateDirectory(target);
                Assert.True(_protocol.DownloadFile(remote + @"\data.bin", target, 30000, 1, compress, true));

                Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(target, "data.bin")));
            }
        }

        [Fact]
        public void RegistryValuesReadAndSignalLevelChangesAfterTheEvent()
        {
            RegistryValueType type;
            object value;
            Assert.True(_protocol.ReadRegistryKey("Чтение", RegistryRoot.HKEY_LOCAL_MACHINE, @"Software\NPF QUARERIO\TK16L", "StartUpFolder", true, out type, out value));
            Assert.Equal(RegistryValueType.String, type);
            Assert.Equal(@"\NANDFLASH\TK16L", value);

            var names = new[] { "ModemModemSignalLevel", "ModemModemSignalLevelUpdateDt" }
                .Select(n => new RegistryParamName { Root = RegistryRoot.HKEY_LOCAL_MACHINE, SubKey = @"SOFTWARE\NPF QUARERIO\TSETUP", ParamName = n }).ToArray();
            RegistryParamValue[] values;
            Assert.True(_protocol.ReadEventRegistryKeys("Уровень сигнала", "RasCheckSignalLevelEvent", names, 10000, true, out values));
            // A nonzero level shows the value was read after the event fired.
            Assert.NotEqual(0u, Convert.ToUInt32(values[0].ParamValue));
        }

        [Fact]
        public void XmlValueWrittenIsReadBack()
        {
            var values = new[] { new XPathValue { XPath = "DeviceInfoParams/DeviceName", Value = "Подстанция 5" } };
            Assert.True(_protocol.WriteXmlValue("/NANDFlash/device.xml", values, false));

            string[] read;
            Assert.True(_protocol.ReadXmlValue("Чтение", "/NANDFlash/device.xml", new[] { "DeviceInfoParams/DeviceName", "DeviceInfoParams/SerialNumber" }, true, out read));
            Assert.Equal("Подстанция 5", read[0]);
            Assert.Equal("00000001", read[1]);
        }
    }
}
