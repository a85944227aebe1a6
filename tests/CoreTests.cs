using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Quarerio.Common.Shared;
using Quarerio.Common.Zlib;
using Quarerio.TK16L.Common;
using Quarerio.TK16L.Kernel;
using Quarerio.TK_16L.Kernel;
using Xunit;

namespace ClientTK16L.Tests
{
    public class ZlibTests
    {
        private static readonly byte[] Text = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat(
            "TK-16L zlib: the quick brown fox jumps over the lazy dog 0123456789 ", 3)));

        // python3: zlib.compress(Text, 6)
        private static readonly byte[] StandardZlib =
        {
            0x78, 0x9C, 0x0B, 0xF1, 0xD6, 0x35, 0x34, 0xF3, 0x51, 0xA8, 0xCA, 0xC9, 0x4C, 0xB2, 0x52, 0x28,
            0xC9, 0x48, 0x55, 0x28, 0x2C, 0xCD, 0x4C, 0xCE, 0x56, 0x48, 0x2A, 0xCA, 0x2F, 0xCF, 0x53, 0x48,
            0xCB, 0xAF, 0x50, 0xC8, 0x2A, 0xCD, 0x2D, 0x28, 0x56, 0xC8, 0x2F, 0x4B, 0x2D, 0x02, 0x4B, 0xE7,
            0x24, 0x56, 0x55, 0x2A, 0xA4, 0xE4, 0xA7, 0x2B, 0x18, 0x18, 0x1A, 0x19, 0x9B, 0x98, 0x9A, 0x99,
            0x5B, 0x58, 0x2A, 0x84, 0x0C, 0x12, 0x33, 0x00, 0xB3, 0x6B, 0x41, 0xD1
        };

        [Fact]
        public void InflatesStreamMadeByStandardZlib()
        {
            byte[] data;
            Assert.True(Compress.DecompressData(StandardZlib, 0, StandardZlib.Length, false, out data));
            Assert.Equal(Text, data);
        }

        [Fact]
        public void DeflatesToZlibStreamWithHeaderAndAdler32()
        {
            byte[] packed = Compress.CompressData(Text, 0, Text.Length, false);

            Assert.Equal(new byte[] { 0x78, 0xDA }, packed.Take(2).ToArray());
            // Adler-32 of the text, high byte first, as zlib.adler32 gives it.
            Assert.Equal(new byte[] { 0xB3, 0x6B, 0x41, 0xD1 }, packed.Skip(packed.Length - 4).ToArray());
            byte[] data;
            Assert.True(Compress.DecompressData(packed, 0, packed.Length, false, out data));
            Assert.Equal(Text, data);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(40)]
        [InlineData(75)]
        public void DamagedStreamIsRejected(int index)
        {
            byte[] damaged = (byte[])StandardZlib.Clone();
            damaged[index] ^= 0x10;
            byte[] data;
            Assert.False(Compress.DecompressData(damaged, 0, damaged.Length, false, out data));
            Assert.Null(data);
        }

        [Fact]
        public void ChecksummedPortionRoundTripsAndDamageIsDetected()
        {
            byte[] packed = Compress.CompressData(Text, 0, Text.Length, true);
            byte[] data;
            Assert.True(Compress.DecompressData(packed, 0, packed.Length, true, out data));
            Assert.Equal(Text, data);

            packed[3] ^= 0x01;
            Assert.False(Compress.DecompressData(packed, 0, packed.Length, true, out data));
        }

        [Fact]
        public void InflateThrowsZStreamExceptionOnBadHeader()
        {
            var os = new ZOutputStream(new MemoryStream());
            os.Write(new byte[] { 0x78, 0x9D, 0x03, 0x00, 0x00, 0x00, 0x00, 0x01 }, 0, 8);
            Assert.Throws<ZStreamException>(() => os.Complete());
        }
    }

    public class KernelSettingsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "CoreTests_" + Guid.NewGuid().ToString("N"));
        private string FileName { get { return Path.Combine(_dir, "settings.xml"); } }

        public void Dispose()
        {
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        [Fact]
        public void SettingsAreSavedToFileAndRemoveRestoresDefaults()
        {
            var written = new TimeSincParams(new XPathXml(FileName));
            written.SyncType = TimeSyncType.GPS;
            written.LineNumber = 3;

            var read = new TimeSincParams(new XPathXml(FileName));
            Assert.Equal(TimeSyncType.GPS, read.SyncType);
            Assert.Equal(3, read.LineNumber);
            Assert.Equal(SerialLineType.RS232, read.LineType);

            read.RemoveSettings();
            var cleared = new TimeSincParams(new XPathXml(FileName));
            Assert.Equal(TimeSyncType.None, cleared.SyncType);
            Assert.Equal(1, cleared.LineNumber);
        }

        [Fact]
        public void SessionCorrectionTimeSurvivesReloadAndCanBeCleared()
        {
            DateTime time = new DateTime(2024, 3, 31, 1, 2, 3, 456, DateTimeKind.Utc);
            var session = new Settings2.SessionParams(new XPathXml(FileName));
            session.TimeAfterCorrect = time;
            session.SessionID = "abc-1";

            var reread = new Settings2.SessionParams(new XPathXml(FileName));
            Assert.Equal(time, reread.TimeAfterCorrect);
            Assert.Equal("abc-1", reread.SessionID);
            Assert.Null(reread.TimeBeforeCorrect);

            reread.TimeAfterCorrect = null;
            Assert.Null(new Settings2.SessionParams(new XPathXml(FileName)).TimeAfterCorrect);
        }

        public class Sample
        {
            public string Name;
            public int Value;
        }

        [Fact]
        public void SerializatorWritesAndReadsObject()
        {
            Directory.CreateDirectory(_dir);
            new Quarerio.Common.Shared.XMLSerializator(FileName, new Sample { Name = "Точка 1", Value = 42 }).Serialize();

            var read = (Sample)new Quarerio.Common.Shared.XMLSerializator(FileName, typeof(Sample)).Deserialize();
            Assert.Equal("Точка 1", read.Name);
            Assert.Equal(42, read.Value);
            Assert.Null(new Quarerio.Common.Shared.XMLSerializator(Path.Combine(_dir, "missing.xml"), typeof(Sample)).Deserialize());
        }
    }

    public class TimeZoneTests
    {
        [Fact]
        public void ParsesZoneWithoutDaylightSaving()
        {
            API.TIME_ZONE_INFORMATION tzi;
            Assert.True(TimeOperations.StrToTimeZoneInfo("Standard Time-3:30:0", out tzi));
            Assert.Equal(-210, tzi.Bias);
            Assert.Equal("Standard Time", tzi.StandardName);
            Assert.Equal(0, tzi.DaylightBias);
            Assert.Equal(0, tzi.StandardDate.Month);
        }

        [Fact]
        public void DaylightRulesParseAndWriteBackTheSameString()
        {
            const string zone = "EET-2:0:0EEST-3:0:0,M3.5.0/3:0:0,M10.5.0/4:0:0";
            API.TIME_ZONE_INFORMATION tzi;
            Assert.True(TimeOperations.StrToTimeZoneInfo(zone, out tzi));
            Assert.Equal(-120, tzi.Bias);
            Assert.Equal(-60, tzi.DaylightBias);
            Assert.Equal("EEST", tzi.DaylightName);
            Assert.Equal(3, tzi.DaylightDate.Month);
            Assert.Equal(5, tzi.DaylightDate.Day);
            Assert.Equal(10, tzi.StandardDate.Month);
            Assert.Equal(4, tzi.StandardDate.Hour);
            Assert.Equal(zone, TimeOperations.TimeZoneInfoToStr(tzi));
        }

        [Fact]
        public void MalformedZoneIsRejected()
        {
            API.TIME_ZONE_INFORMATION tzi;
            Assert.False(TimeOperations.StrToTimeZoneInfo("+3", out tzi));
        }

        [Theory]
        [InlineData(5, 31)] // last Sunday of March 2024
        [InlineData(1, 3)]  // first Sunday
        public void TransitionRuleGivesDateInYear(int week, int day)
        {
            var rule = new API.SYSTEMTIME { Year = 2024, Month = 3, Day = (ushort)week, DayOfWeek = 0, Hour = 3 };
            DateTime date;
            Assert.True(TimeOperations.SystemTimeToDateTime(rule, out date));
            Assert.Equal(new DateTime(2024, 3, day, 3, 0, 0), date);

            rule.Month = 0;
            Assert.False(TimeOperations.SystemTimeToDateTime(rule, out date));
        }
    }

    public class BaseSocketTests
    {
        /// <summary>Packets with a one-byte length prefix, as the TK16L and RemoteAdmin sockets frame theirs.</summary>
        private class PrefixSocket : BaseSocket
        {
            public PrefixSocket(Socket socket) : base(socket) { }

            protected override bool ComleteReceive(out int dataSize)
            {
                dataSize = _receivedData[0] + 1;
                return _receivedCount >= dataSize;
            }
        }

        [Fact]
        public void ReadSplitsPacketsKeepsTheRestAndTimesOut()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var client = new TcpClient();
                client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                using (var server = new PrefixSocket(listener.AcceptSocket()))
                {
                    client.GetStream().Write(new byte[] { 2, 0xA1, 0xA2, 1, 0xB1 }, 0, 5);

                    Assert.Equal(new byte[] { 2, 0xA1, 0xA2 }, server.Read(2000, false));
                    Assert.Equal(new byte[] { 1, 0xB1 }, server.Read(2000, false));
                    Assert.Null(server.Read(50, false));
                    Assert.Throws<BelrilixSocketException>(() => server.Read(50, true));
                    Assert.True(server.CheckSocket(TypeCheckSocket.Connected, false));

                    client.Close();
                    System.Threading.Thread.Sleep(100);
                    Assert.False(server.CheckSocket(TypeCheckSocket.Connected, false));
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }

    public class TraceTests
    {
        [Fact]
        public void TraceLinesGoToTheFileListener()
        {
            string fileName = Path.Combine(Path.GetTempPath(), "CoreTests_trace_" + Guid.NewGuid().ToString("N") + ".txt");
            BelrilixTrace.AddFileListener(fileName);
            try
            {
                BelrilixDiagnose.WriteWarning("Проверка трассировки {0}", 42);
                BelrilixTrace.Flush();
            }
            finally
            {
                BelrilixTrace.RemoveFileListener();
            }

            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                Assert.Contains("Проверка трассировки 42", reader.ReadToEnd());
        }

        [Fact]
        public void TcpTraceIsServedOnTheLoopbackOnly()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            IPAddress[] external = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a)).ToArray();
            using (var listener = new BelrilixTcpTraceListener(port))
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    System.Threading.Thread.Sleep(200);
                    listener.WriteLine("трасса");
                    client.ReceiveTimeout = 2000;
                    byte[] buffer = new byte[100];
                    int count = client.GetStream().Read(buffer, 0, buffer.Length);
                    Assert.Equal("трасса\r\n", Encoding.UTF8.GetString(buffer, 0, count));
                }
                foreach (IPAddress address in external)
                    using (var client = new TcpClient())
                        Assert.ThrowsAny<SocketException>(() => client.Connect(address, port));
            }
        }
    }
}
