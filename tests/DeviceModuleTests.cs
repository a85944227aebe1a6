using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Quarerio.Energy.TkClient;
using Quarerio.Protocols.TK16L;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using Xunit;
using RP = Quarerio.DM.RadioPort;
using UK = Quarerio.DM.UK;
using TMDA = Quarerio.DM.TMDA;
using PIKA16 = Quarerio.DM.PIKA16;
using Modbus = Quarerio.DM.ModbusUniversal;
using Discovery = Quarerio.DM.Discovery;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// Device modules: each init block the program writes is read back by the module's codec,
    /// each poll-state answer the module writes is read back by the program, and each module's
    /// settings file reads back as written.
    /// </summary>
    public class DeviceModuleTests
    {
        private static readonly DateTime Time = new DateTime(2024, 5, 17, 10, 20, 30);

        /// <summary>Writes settings as a module saves them (XMLSerializator) and reads them as a client's ReadConfig does.</summary>
        private static T XmlRoundTrip<T>(T appParams) where T : class, new()
        {
            MemoryStream stream = new MemoryStream();
            new Quarerio.Common.Shared.XMLSerializator(stream, appParams).Serialize();
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(XmlReader.Create(new MemoryStream(stream.ToArray())));
        }

        #region UK

        [Fact]
        public void UK_InitBlock_IsReadByModule()
        {
            byte[] init = new UK.ClientCommand().CommandInit(
                new[] { new UK.ParamsTS { Number = 1 }, new UK.ParamsTS { Number = 5 } },
                new[] { new UK.ParamsTIR { Number = 2, MeasureTime = 15, UseAbsoluteTime = true, ShiftTime = 300 } },
                new[] { new UK.ParamsTU { Number = 3 } },
                new[] { new UK.ParamsTIT { Number = 1, PollPeriod = 10, MinADC = 100, MaxADC = 4000, ShiftTime = 7 } });

            UK.ParamsTS[] ts; UK.ParamsTIR[] tir; UK.ParamsTU[] tu; UK.ParamsTIT[] tit;
            Assert.True(new UK.ServerCommand().DecodeInit(init, out ts, out tir, out tu, out tit));
            Assert.Equal(new byte[] { 1, 5 }, Array.ConvertAll(ts, p => p.Number));
            Assert.Equal(2, tir[0].Number);
            Assert.Equal(15, tir[0].MeasureTime);
            Assert.True(tir[0].UseAbsoluteTime);
            Assert.Equal(300, tir[0].ShiftTime);
            Assert.Equal(3, tu[0].Number);
            Assert.Equal(4000, tit[0].MaxADC);
            Assert.Equal(100, tit[0].MinADC);
        }

        [Fact]
        public void UK_PollStateAnswer_IsReadByClient()
        {
            UK.StateUK state = new UK.StateUK
            {
                StateDeviceUK = UK.StateDeviceUK.OK,
                ValuesTS = new[] { new UK.ValueTS { Number = 1, Value = false }, new UK.ValueTS { Number = 2, Value = true } },
                ValuesTIT = new[] { new UK.ValueTIT { Number = 4, Value = 1234 } },
                ValuesTU = new[] { new UK.ValueTU { Number = 1, Value = true } },
                ValuesTIR = new[] { new UK.ValueTIR { Number = 6, Value = 70000 } }
            };
            byte[] answer = new UK.ServerCommand().CommandPollStateUK(Time, state);
            Assert.True(new UK.ClientCommand().DecodePollStateUK(answer, out DateTime? dateTime, out UK.StateUK read));
            Assert.Equal(Time, dateTime);
            Assert.Equal(UK.StateDeviceUK.OK, read.StateDeviceUK);
            Assert.True(read.ValuesTS[1].Value);
            Assert.False(read.ValuesTS[0].Value);
            Assert.Equal(1234, read.ValuesTIT[0].Value);
            Assert.True(read.ValuesTU[0].Value);
            Assert.Equal(70000u, read.ValuesTIR[0].Value);
            // A poll answer is not taken for another answer.
            Assert.False(new UK.ClientCommand().DecodePollStateUK(new UK.ServerCommand().CommandInit(UK.InitResultCode.OK), out dateTime, out read));
        }

        [Fact]
        public void UK_Settings_ReadBack()
        {
            UK.XmlAppParams appParams = new UK.XmlAppParams();
            appParams.DeviceParams.DeviceID = "UK-1";
            appParams.DeviceParams.ParamsTS = new[] { new UK.ParamsTS { Number = 7 } };
            UK.XmlAppParams read = XmlRoundTrip(appParams);
            Assert.Equal("UK-1", read.DeviceParams.DeviceID);
            Assert.Equal(7, read.DeviceParams.ParamsTS[0].Number);
        }

        #endregion

        #region TMDA

        [Fact]
        public void TMDA_InitBlock_IsReadByModule()
        {
            TMDA.Protocol.LineAddress line = new TMDA.Protocol.LineAddress
            {
                LineType = TMDA.Protocol.LineType.IP485, IPAddress = "127.0.0.1", TcpPort = 2000, IP485LineNumber = 2,
                Baud = 19200, DataBits = 8, Parity = System.IO.Ports.Parity.Even, StopBits = System.IO.Ports.StopBits.One
            };
            byte[] init = new TMDA.Protocol.ClientCommand().CommandInit(line, 17, 8, 1,
                new[] { new TMDA.Protocol.ParamsTS { Number = 3, MinDelayImpulse = 5 } },
                new[] { new TMDA.Protocol.ParamsTIR { Number = 1, MeasureTime = 30, ShiftTime = 2, MinDelayImpulse = 50 } },
                new[] { new TMDA.Protocol.ParamsTIT { Number = 2, PollPeriod = 5, KoeffGain = 1, KoeffCalibr = 34133, MaxADC = 900 } });

            TMDA.Protocol.LineAddress readLine; byte baseAddress, periodTS, periodTIR;
            TMDA.Protocol.ParamsTS[] ts; TMDA.Protocol.ParamsTIR[] tir; TMDA.Protocol.ParamsTIT[] tit;
            Assert.True(new TMDA.Protocol.ServerCommand().DecodeInit(init, out readLine, out baseAddress, out periodTS, out periodTIR, out ts, out tir, out tit));
            Assert.Equal(TMDA.Protocol.LineType.IP485, readLine.LineType);
            Assert.Equal("127.0.0.1", readLine.IPAddress);
            Assert.Equal(2000, readLine.TcpPort);
            Assert.Equal(17, baseAddress);
            Assert.Equal(8, periodTS);
            Assert.Equal(5, ts[0].MinDelayImpulse);
            Assert.Equal(30, tir[0].MeasureTime);
            Assert.Equal(34133, tit[0].KoeffCalibr);
            Assert.Equal(900, tit[0].MaxADC);
        }

        [Fact]
        public void TMDA_PollStateAnswer_IsReadByClient()
        {
            TMDA.Protocol.StateTMDA state = new TMDA.Protocol.StateTMDA
            {
                StateLink = TMDA.Protocol.StateLink.ErrorLink,
                ValuesTS = new[] { new TMDA.Protocol.ValueTS { Number = 1, Value = true } },
                ValuesTIT = new[] { new TMDA.Protocol.ValueTIT { Number = 2, Value = 513 } },
                ValuesTIR = new[] { new TMDA.Protocol.ValueTIR { Number = 3, Value = 123456 } }
            };
            byte[] answer = new TMDA.Protocol.ServerCommand().CommandPollStateTMDA(Time, state);
            Assert.True(new TMDA.Protocol.ClientCommand().DecodePollStateTMDA(answer, out DateTime? dateTime, out TMDA.Protocol.StateTMDA read));
            Assert.Equal(Time, dateTime);
            Assert.Equal(TMDA.Protocol.StateLink.ErrorLink, read.StateLink);
            Assert.True(read.ValuesTS[0].Value);
            Assert.Equal(513, read.ValuesTIT[0].Value);
            Assert.Equal(123456u, read.ValuesTIR[0].Value);
        }

        [Fact]
        public void TMDA_Settings_ReadBack()
        {
            TMDA.XmlAppParams appParams = new TMDA.XmlAppParams();
            appParams.DevicesParams.Add(new TMDA.DeviceParams { DeviceID = "TMDA-1", BaseAddress = 9 });
            TMDA.XmlAppParams read = XmlRoundTrip(appParams);
            Assert.Equal("TMDA-1", read.DevicesParams[0].DeviceID);
            Assert.Equal(9, read.DevicesParams[0].BaseAddress);
        }

        #endregion

        #region PIKA16

        [Fact]
        public void PIKA16_InitBlock_IsReadByModule()
        {
            PIKA16.Protocol.LineAddress line = new PIKA16.Protocol.LineAddress
            {
                LineType = PIKA16.Protocol.LineType.RS485, RS485Number = 3,
                Baud = 9600, DataBits = 8, Parity = System.IO.Ports.Parity.None, StopBits = System.IO.Ports.StopBits.Two
            };
            byte[] init = new PIKA16.Protocol.ClientCommand().CommandInit(line, 33, 10, 1,
                new[] { new PIKA16.Protocol.ParamsTS { Number = 16, MinDelayImpulse = 50 } },
                new[] { new PIKA16.Protocol.ParamsTIR { Number = 4, MeasureTime = 60, UseAbsoluteTime = true, MinDelayImpulse = 20 } },
                new[] { new PIKA16.Protocol.ParamsTIT { Number = 1, PollPeriod = 3, MinMinADC = 10, MaxMaxADC = 4090 } });

            PIKA16.Protocol.LineAddress readLine; byte baseAddress, periodTS, periodTIR;
            PIKA16.Protocol.ParamsTS[] ts; PIKA16.Protocol.ParamsTIR[] tir; PIKA16.Protocol.ParamsTIT[] tit;
            Assert.True(new PIKA16.Protocol.ServerCommand().DecodeInit(init, out readLine, out baseAddress, out periodTS, out periodTIR, out ts, out tir, out tit));
            Assert.Equal(3, readLine.RS485Number);
            Assert.Equal(33, baseAddress);
            Assert.Equal(16, ts[0].Number);
            Assert.True(tir[0].UseAbsoluteTime);
            Assert.Equal(60, tir[0].MeasureTime);
            Assert.Equal(4090, tit[0].MaxMaxADC);
        }

        [Fact]
        public void PIKA16_PollStateAnswer_IsReadByClient()
        {
            PIKA16.Protocol.StatePIKA16 state = new PIKA16.Protocol.StatePIKA16
            {
                StateLink = PIKA16.Protocol.StateLink.Connected,
                ValuesTS = new[] { new PIKA16.Protocol.ValueTS { Number = 1, Value = false }, new PIKA16.Protocol.ValueTS { Number = 2, Value = true } },
                ValuesTIT = new[] { new PIKA16.Protocol.ValueTIT { Number = 1, Value = 2047 } },
                ValuesTIR = new PIKA16.Protocol.ValueTIR[0]
            };
            byte[] answer = new PIKA16.Protocol.ServerCommand().CommandPollStatePIKA16(Time, state);
            Assert.True(new PIKA16.Protocol.ClientCommand().DecodePollStatePIKA16(answer, out DateTime? dateTime, out PIKA16.Protocol.StatePIKA16 read));
            Assert.Equal(Time, dateTime);
            Assert.Equal(PIKA16.Protocol.StateLink.Connected, read.StateLink);
            Assert.True(read.ValuesTS[1].Value);
            Assert.Equal(2047, read.ValuesTIT[0].Value);
        }

        [Fact]
        public void PIKA16_Settings_ReadBack()
        {
            PIKA16.XmlAppParams appParams = new PIKA16.XmlAppParams();
            appParams.DevicesParams.Add(new PIKA16.DeviceParams { DeviceID = "PIKA-1", BaseAddress = 4 });
            PIKA16.XmlAppParams read = XmlRoundTrip(appParams);
            Assert.Equal("PIKA-1", read.DevicesParams[0].DeviceID);
            Assert.Equal(4, read.DevicesParams[0].BaseAddress);
        }

        #endregion

        #region ModbusUniversal

        [Fact]
        public void Modbus_InitBlock_IsReadByModule()
        {
            Modbus.LineAddress line = new Modbus.LineAddress { LineType = Modbus.LineType.TCPIP, IPAddress = "127.0.0.1", TcpPort = 502 };
            Modbus.RemoteAddress remote = new Modbus.RemoteAddress { UseRemoteAddress = true, IpAddress = "127.0.0.1", TcpPort = 4660 };
            byte[] init = new Modbus.ClientCommand().CommandInit(line, remote);

            Modbus.LineAddress readLine; Modbus.RemoteAddress readRemote;
            Assert.True(new Modbus.ServerCommand().DecodeInit(init, out readLine, out readRemote));
            Assert.Equal(Modbus.LineType.TCPIP, readLine.LineType);
            Assert.Equal(502, readLine.TcpPort);
            Assert.True(readRemote.UseRemoteAddress);
            Assert.Equal(4660, readRemote.TcpPort);

            // Without a remote address the module sees a local device.
            init = new Modbus.ClientCommand().CommandInit(line, new Modbus.RemoteAddress());
            Assert.True(new Modbus.ServerCommand().DecodeInit(init, out readLine, out readRemote));
            Assert.False(readRemote.UseRemoteAddress);
        }

        [Theory]
        [InlineData(3000, 3000)]
        [InlineData(4000, 5000)]
        [InlineData(5000, 5000)]
        public void Modbus_CommandTimeout_IsReadByModule(int timeout, int expected)
        {
            byte[] cmnd = new Modbus.ClientCommand().CommandModbus(new Modbus.CmndParams { CmndID = 5, CmndModbus = new byte[] { 1, 3, 0, 0, 0, 2 }, AnswerTimeout = (ushort)timeout, Baudrate = 9600, DataBits = 8 });
            Assert.True(new Modbus.ServerCommand().DecodeCommandModbus(cmnd, out Modbus.CmndParams read));
            Assert.Equal(expected, read.AnswerTimeout);
        }

        [Fact]
        public void Modbus_PollStateAnswer_IsReadByClient()
        {
            Modbus.StateModbus[] state =
            {
                new Modbus.StateModbus
                {
                    CmndParams = new Modbus.CmndParams { CmndID = 77, CmndModbus = new byte[] { 1, 3, 0, 0, 0, 2 }, Baudrate = 9600, DataBits = 8 },
                    DateTime = Time,
                    ResultCode = Modbus.AnswerResultCode.OK,
                    СmndModbus = new byte[] { 1, 3, 4, 0, 1, 0, 2 }
                }
            };
            byte[] answer = new Modbus.ServerCommand().CommandPollState(Time, state);
            Assert.True(new Modbus.ClientCommand().DecodePollState(answer, out DateTime? dateTime, out Modbus.StateModbus[] read));
            Assert.Equal(Time, dateTime);
            Assert.Single(read);
            Assert.Equal(77, read[0].CmndParams.CmndID);
            Assert.Equal(Modbus.AnswerResultCode.OK, read[0].ResultCode);
            Assert.Equal(state[0].СmndModbus, read[0].СmndModbus);
        }

        [Fact]
        public void Modbus_Settings_ReadBack()
        {
            Modbus.XmlAppParams appParams = new Modbus.XmlAppParams();
            Modbus.DeviceParams device = new Modbus.DeviceParams { DeviceID = "MB-1" };
            device.Commands.Add(new Modbus.CommandParams { CmndID = 5, CmndModbus = new byte[] { 1, 3, 0, 16, 0, 1 } });
            appParams.DevicesParams.Add(device);
            Modbus.XmlAppParams read = XmlRoundTrip(appParams);
            Assert.Equal("MB-1", read.DevicesParams[0].DeviceID);
            Assert.Equal(new byte[] { 1, 3, 0, 16, 0, 1 }, read.DevicesParams[0].Commands[0].CmndModbus);
        }

        /// <summary>Writes a command through the old XML settings (Old.XmlCommandParams) and reads it back.</summary>
        private static Modbus.CommandParams OldXmlRoundTrip(Modbus.CommandParams command)
        {
            XPathXml xml = new XPathXml(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml"));
            System.Reflection.PropertyInfo property = typeof(Modbus.Old.XmlCommandParams).GetProperty("CommandParams", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            property.SetValue(new Modbus.Old.XmlCommandParams(xml, "MB-1", 5), command);
            return (Modbus.CommandParams)property.GetValue(new Modbus.Old.XmlCommandParams(xml, "MB-1", 5));
        }

        [Fact]
        public void Modbus_OldXmlCommand_KeepsCommandBytesAbove7F()
        {
            // An RTU read with its CRC (C5 CD).
            Modbus.CommandParams read = OldXmlRoundTrip(new Modbus.CommandParams { CmndID = 5, CmndModbus = new byte[] { 1, 3, 0, 0, 0, 10, 0xC5, 0xCD } });
            Assert.Equal(new byte[] { 1, 3, 0, 0, 0, 10, 0xC5, 0xCD }, read.CmndModbus);
        }

        [Fact]
        public void Modbus_OldXmlCommand_KeepsMaskBytesAbove7F()
        {
            Modbus.CommandParams read = OldXmlRoundTrip(new Modbus.CommandParams { CmndID = 5, CmndModbus = new byte[] { 1, 3, 0, 0, 0, 1 }, Mask = new byte[] { 0xF0, 0x0F } });
            Assert.Equal(new byte[] { 0xF0, 0x0F }, read.Mask);
        }

        #endregion

        #region RadioPort

        private static RP.DeviceParams RPDevice()
        {
            return new RP.DeviceParams
            {
                DeviceID = "RP-1", IpAddress = "127.0.0.1", TcpPort = 4001, PeriodPollTS = 100, PeriodPollTIR = 1000,
                ParamsTS = new[] { new RP.ParamsTS { Number = 1, MinDelayImpulse = 20 }, new RP.ParamsTS { Number = 4, MinDelayImpulse = 30 } },
                ParamsTIR = new[] { new RP.ParamsTIR { Number = 2, MeasureTime = 15, UseAbsoluteTime = true, ShiftTime = 5, MinDelayImpulse = 40 } },
                ParamsTU = new[] { new RP.ParamsTU { Number = 1 } },
                ParamsTIT = new[] { new RP.ParamsTIT { Number = 1, PollPeriod = 2, ShiftTime = 1, MinADC = 10, MaxADC = 1000, MinValue = -50.5, MaxValue = 150.25 } }
            };
        }

        [Fact]
        public void RP_WriteConfig_SendsInitBlockTheModuleReads()
        {
            FakeManager manager = new FakeManager();
            RadioPortReceiver receiver = new RadioPortReceiver();
            RP.Protocol.TKClientRP client = new RP.Protocol.TKClientRP(manager, receiver);
            Assert.True(client.WriteConfig(new[] { RPDevice() }));

            SynchronizeDescriptionBlock2 block = manager.Blocks[0];
            Assert.Equal(RP.Common.ModuleType, block.ModuleType);
            Assert.Equal("RP-1", Encoding.UTF8.GetString(block.DeviceID));

            string ip; ushort port, periodTS, periodTIR;
            RP.ParamsTS[] ts; RP.ParamsTIR[] tir; RP.ParamsTU[] tu; RP.ParamsTIT[] tit;
            Assert.True(new RP.ServerCommand().DecodeInit(block.InitializeData, out ip, out port, out periodTS, out periodTIR, out ts, out tir, out tu, out tit));
            Assert.Equal("127.0.0.1", ip);
            Assert.Equal(4001, port);
            Assert.Equal(1000, periodTIR);
            Assert.Equal(new byte[] { 1, 4 }, Array.ConvertAll(ts, p => p.Number));
            Assert.Equal(30, ts[1].MinDelayImpulse);
            Assert.True(tir[0].UseAbsoluteTime);
            Assert.Equal(5, tir[0].ShiftTime);
            Assert.Equal(1, tu[0].Number);
            Assert.Equal(-50.5, tit[0].MinValue);
            Assert.Equal(150.25, tit[0].MaxValue);

            // The module's answer per device comes back as InitResult.
            manager.Task.DescSyncResult = new[]
            {
                new SynchronizeDescriptionBlockResult2
                {
                    ModuleType = RP.Common.ModuleType, DeviceID = block.DeviceID,
                    Operation = SychronizeDescriptionOperation2.Initialization,
                    AdditionalData = new RP.ServerCommand().CommandInit(RP.InitResult.Fail)
                }
            };
            Assert.True(client.OnModuleTaskComplete(manager.Task));
            Assert.Equal(ErrorCode.OK, receiver.ErrorCode);
            Assert.Equal(new[] { RP.InitResult.Fail }, receiver.InitResult);
        }

        [Fact]
        public void RP_WriteConfig_KernelRejection_IsReportedAsFail()
        {
            FakeManager manager = new FakeManager();
            RadioPortReceiver receiver = new RadioPortReceiver();
            RP.Protocol.TKClientRP client = new RP.Protocol.TKClientRP(manager, receiver);
            client.WriteConfig(new[] { RPDevice() });
            manager.Task.DescSyncResult = new[] { new SynchronizeDescriptionBlockResult2 { KernelResult = ErrorCode.ModuleNotExist } };
            client.OnModuleTaskComplete(manager.Task);
            Assert.Equal(ErrorCode.Fail, receiver.ErrorCode);
            Assert.Null(receiver.InitResult);
        }

        [Fact]
        public void RP_PollState_AnswerIsReadByClient()
        {
            FakeManager manager = new FakeManager();
            RadioPortReceiver receiver = new RadioPortReceiver();
            RP.Protocol.TKClientRP client = new RP.Protocol.TKClientRP(manager, receiver);
            Assert.True(client.PollStateRP("RP-1"));
            Assert.Equal(new byte[] { (byte)RP.CommandClient.PollStateRP }, manager.Task.OutData);
            Assert.Equal("RP-1", Encoding.UTF8.GetString(manager.Task.DeviceID));

            RP.StateRP state = new RP.StateRP
            {
                StateDeviceRP = RP.StateDeviceRP.PowerReset,
                ValuesTS = new[] { new RP.ValueTS { Number = 1, Value = true }, new RP.ValueTS { Number = 2, Value = false } },
                ValuesTIT = new[] { new RP.ValueTIT { Number = 3, Value = 2500 } },
                ValuesTU = new[] { new RP.ValueTU { Number = 1, Value = true } },
                ValuesTIR = new[] { new RP.ValueTIR { Number = 2, Value = 99999 } }
            };
            manager.Task.InData = new RP.ServerCommand().CommandPollStateRP(Time, state);
            Assert.Equal((byte)RP.CommandServer.PollStateRP, manager.Task.InData[0]);
            Assert.True(client.OnModuleTaskComplete(manager.Task));
            Assert.Equal(ErrorCode.OK, receiver.ErrorCode);
            Assert.Equal(Time, receiver.DateTime);
            Assert.Equal(RP.StateDeviceRP.PowerReset, receiver.StateRP.StateDeviceRP);
            Assert.True(receiver.StateRP.ValuesTS[0].Value);
            Assert.False(receiver.StateRP.ValuesTS[1].Value);
            Assert.Equal(2500, receiver.StateRP.ValuesTIT[0].Value);
            Assert.True(receiver.StateRP.ValuesTU[0].Value);
            Assert.Equal(99999u, receiver.StateRP.ValuesTIR[0].Value);

            // Any other answer is reported as an unknown command.
            manager.Task.InData = new RP.ServerCommand().CommandStateRP(Time, RP.StateDeviceRP.Connected);
            Assert.False(client.OnModuleTaskComplete(manager.Task));
            Assert.Equal(ErrorCode.ModuleUnknownCommand, receiver.ErrorCode);
        }

        [Fact]
        public void RP_Module_InitAndPollState_ThroughKernelCalls()
        {
            // The module keeps its settings file in InitDir.
            RP.Common.InitDir = Path.Combine(Path.GetTempPath(), "DeviceModuleTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(RP.Common.InitDir);
            // A port nobody listens on: the module's link to the RP-422 stays down.
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            ushort port = (ushort)((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            RP.ProcessProtocol module = new RP.ProcessProtocol { Debug = true };
            try
            {
                RP.DeviceParams device = RPDevice();
                device.TcpPort = port;
                byte[] deviceID = DataUtils.StringToData(device.DeviceID);
                RP.ClientCommand client = new RP.ClientCommand();
                module.OnInitializeDevice("test", deviceID, client.CommandInit(device.IpAddress, device.TcpPort, device.PeriodPollTS,
                    device.PeriodPollTIR, device.ParamsTS, device.ParamsTIR, device.ParamsTU, device.ParamsTIT),
                    out ErrorCode result, out byte[] initAnswer, null);
                Assert.Equal(ErrorCode.OK, result);
                Assert.True(client.DecodeInit(initAnswer, out RP.InitResult initResult));
                Assert.Equal(RP.InitResult.OK, initResult);

                // The poll is answered by the device's own thread.
                module.OnDeviceTransaction("test", deviceID, client.CommandPollStateRP(), out ErrorCode errorCode, out byte[] answer, null);
                Assert.Equal(ErrorCode.OK, errorCode);
                Assert.True(client.DecodePollStateRP(answer, out DateTime? dateTime, out RP.StateRP state));
                Assert.NotNull(dateTime);
                Assert.NotEqual(RP.StateDeviceRP.Connected, state.StateDeviceRP);
                Assert.Equal(2, state.ValuesTS.Length);
                Assert.Equal(new byte[] { 1 }, Array.ConvertAll(state.ValuesTIT, v => v.Number));
            }
            finally
            {
                module.Dispose();
                Directory.Delete(RP.Common.InitDir, true);
            }
        }

        [Fact]
        public void RP_ReadConfig_ParsesModuleSettingsFile()
        {
            RP.XmlAppParams appParams = new RP.XmlAppParams();
            appParams.DevicesParams.Add(RPDevice());
            appParams.DevicesParams[0].RestoreTU = new[] { new RP.CommandSwitchTU { Number = 1, FlagSwitchTU = RP.FlagSwitchTU.On, HoldTimeOn = 500 } };
            MemoryStream stream = new MemoryStream();
            new Quarerio.Common.Shared.XMLSerializator(stream, appParams).Serialize();

            FakeManager manager = new FakeManager();
            RadioPortReceiver receiver = new RadioPortReceiver();
            RP.Protocol.TKClientRP client = new RP.Protocol.TKClientRP(manager, receiver);
            Assert.True(client.ReadConfig(1000));
            manager.Task.InData = stream.ToArray();
            Assert.True(client.OnModuleTaskComplete(manager.Task));
            Assert.Equal(ErrorCode.OK, receiver.ErrorCode);
            Assert.Equal("RP-1", receiver.DevicesParams[0].DeviceID);
            Assert.Equal(4001, receiver.DevicesParams[0].TcpPort);
            Assert.Equal(150.25, receiver.DevicesParams[0].ParamsTIT[0].MaxValue);
            Assert.Equal(500, receiver.DevicesParams[0].RestoreTU[0].HoldTimeOn);

            // A file that is not the module's settings is reported as an unknown command.
            manager.Task.InData = Encoding.UTF8.GetBytes("<Other/>");
            Assert.False(client.OnModuleTaskComplete(manager.Task));
            Assert.Equal(ErrorCode.ModuleUnknownCommand, receiver.ErrorCode);
            Assert.Null(receiver.DevicesParams);
        }

        /// <summary>A RadioPort on one device whose link is the given stand-in RP-422.</summary>
        private static RP.RadioPort RPOnDevice(RP.DeviceParams device, RP.ProcessProtocol module, FakeRP422 rp422)
        {
            RP.RadioPort port = new RP.RadioPort(device, module, null);
            typeof(RP.RadioPort).GetField("_socket", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(port, new RP.ProtocolRP.ClientSocket(rp422));
            return port;
        }

        /// <summary>One pass of the device's poll thread (DebugProcess is compiled out of direct calls here).</summary>
        private static void RPProcess(RP.RadioPort port)
        {
            typeof(RP.RadioPort).GetMethod("DebugProcess").Invoke(port, null);
        }

        /// <summary>Runs a test on a RadioPort module whose settings file goes to a fresh InitDir, and disposes it.</summary>
        private static void WithRPModule(Action<RP.ProcessProtocol> test)
        {
            RP.Common.InitDir = Path.Combine(Path.GetTempPath(), "DeviceModuleTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(RP.Common.InitDir);
            RP.ProcessProtocol module = new RP.ProcessProtocol { Debug = true };
            try
            {
                test(module);
            }
            finally
            {
                module.Dispose();
                Directory.Delete(RP.Common.InitDir, true);
            }
        }

        [Fact]
        public void RP_PowerOff_ReplaysEachPermanentTUOnce()
        {
            WithRPModule(module =>
            {
                RP.DeviceParams device = RPDevice();
                device.ParamsTS = null; device.ParamsTIR = null; device.ParamsTIT = null;
                device.ParamsTU = new[] { new RP.ParamsTU { Number = 1 }, new RP.ParamsTU { Number = 2 }, new RP.ParamsTU { Number = 3 } };
                device.RestoreTU = new[]
                {
                    new RP.CommandSwitchTU { Number = 1, FlagSwitchTU = RP.FlagSwitchTU.On | RP.FlagSwitchTU.RestoreTU },
                    new RP.CommandSwitchTU { Number = 2, FlagSwitchTU = RP.FlagSwitchTU.On | RP.FlagSwitchTU.RestoreTU },
                    new RP.CommandSwitchTU { Number = 3, FlagSwitchTU = RP.FlagSwitchTU.On | RP.FlagSwitchTU.RestoreTU }
                };
                FakeRP422 rp422 = new FakeRP422 { State = RP.ProtocolRP.StateRP.PowerOff };
                RP.RadioPort port = RPOnDevice(device, module, rp422);

                // The device reports a power reset: it is configured again and each saved TU switch is replayed once.
                RPProcess(port);
                Assert.Equal(new byte[] { 1, 2, 3 }, rp422.SwitchedTU.ConvertAll(s => s.Key).ToArray());
                Assert.Equal(3, device.RestoreTU.Length);
            });
        }

        [Theory]
        [InlineData(RP.FlagSwitchTU.On | RP.FlagSwitchTU.RestoreTU, RP.ProtocolRP.FlagControlTU.On)]
        [InlineData(RP.FlagSwitchTU.On | RP.FlagSwitchTU.UseHoldTime, RP.ProtocolRP.FlagControlTU.On | RP.ProtocolRP.FlagControlTU.UseHoldTime)]
        public void RP_SwitchTU_SendsEachFlagToTheDevice(RP.FlagSwitchTU flags, RP.ProtocolRP.FlagControlTU sent)
        {
            WithRPModule(module =>
            {
                RP.DeviceParams device = RPDevice();
                device.ParamsTS = null; device.ParamsTIR = null; device.ParamsTIT = null;
                FakeRP422 rp422 = new FakeRP422();
                RP.RadioPort port = RPOnDevice(device, module, rp422);

                port.AddCommand(new RP.CommandSwitchTU { Number = 1, FlagSwitchTU = flags, HoldTimeOn = 500 }, null);
                RPProcess(port);
                KeyValuePair<byte, RP.ProtocolRP.FlagControlTU> switched = Assert.Single(rp422.SwitchedTU);
                Assert.Equal(1, switched.Key);
                Assert.Equal(sent, switched.Value);
            });
        }

        #endregion

        #region Discovery

        [Fact]
        public void Discovery_InitBlock_Layout()
        {
            byte[] init = new Discovery.Protocol.ClientCommand().CommandInit(Discovery.Protocol.DiscoveryType.DiscoveryClient,
                new Discovery.Protocol.ServerParams { TcpPort = 0x1234, SendState = true },
                new Discovery.Protocol.ClientParams { IpAddress = "127.0.0.1", TcpPort = 0x01F6, SendState = false },
                new[] { new Discovery.Protocol.TKStaticParams { IpAddress = "127.0.0.1", TcpPort = 4660 } });

            // Read back field by field as the controller module does (low byte first).
            int offset = 0;
            Assert.True(init.DataToByte(ref offset, out byte command));
            Assert.Equal((byte)Discovery.Protocol.CommandClient.Init, command);
            Assert.True(init.DataToByte(ref offset, out byte type));
            Assert.Equal((byte)Discovery.Protocol.DiscoveryType.DiscoveryClient, type);
            Assert.True(init.DataToUInt16(ref offset, false, out ushort serverPort));
            Assert.Equal(0x1234, serverPort);
            Assert.True(init.DataToBool(ref offset, out bool serverSendState));
            Assert.True(serverSendState);
            Assert.True(init.DataToString2(ref offset, out string clientIp));
            Assert.Equal("127.0.0.1", clientIp);
            Assert.True(init.DataToUInt16(ref offset, false, out ushort clientPort));
            Assert.Equal(0x01F6, clientPort);
            Assert.True(init.DataToBool(ref offset, out bool clientSendState));
            Assert.False(clientSendState);
            Assert.True(init.DataToUInt16(ref offset, false, out ushort count));
            Assert.Equal(1, count);
            Assert.True(init.DataToIpAddress(ref offset, out string tkIp));
            Assert.Equal("127.0.0.1", tkIp);
            Assert.True(init.DataToUInt16(ref offset, false, out ushort tkPort));
            Assert.Equal(4660, tkPort);
            Assert.Equal(init.Length, offset);
        }

        [Fact]
        public void Discovery_Settings_ReadBack()
        {
            Discovery.XmlAppParams appParams = new Discovery.XmlAppParams();
            appParams.DeviceParams.DeviceID = "DSC-1";
            appParams.DeviceParams.TKStaticList = new[] { new Discovery.Protocol.TKStaticParams { IpAddress = "127.0.0.1", TcpPort = 4660 } };
            Discovery.XmlAppParams read = XmlRoundTrip(appParams);
            Assert.Equal("DSC-1", read.DeviceParams.DeviceID);
            Assert.Equal(4660, read.DeviceParams.TKStaticList[0].TcpPort);
        }

        #endregion

        #region Test doubles

        /// <summary>Keeps the last task and description blocks a module client hands to the manager.</summary>
        private class FakeManager : I_TK16Manager
        {
            public TkClientTask Task;
            public SynchronizeDescriptionBlock2[] Blocks;

            public bool ATTACH_MODULE(I_TK16ClientModule module) { return true; }
            public bool DEATTACH_MODULE(I_TK16ClientModule module) { return true; }
            public bool Connect(TkClientTask task, string password, string clientName, ushort moduleType) { Task = task; return true; }
            public bool SetTime(TkClientTask task, uint maxDeviation, uint minDeviation, ushort maxDelay, string password, ushort moduleType) { Task = task; return true; }
            public bool GetSessionId(TkClientTask task, ushort moduleType) { Task = task; return true; }
            public bool SetSessionId(TkClientTask task, string newTransactionId, ushort moduleType) { Task = task; return true; }
            public bool SyncDescription(TkClientTask task, SynchronizeDescriptionBlock2[] blocks, ushort moduleType) { Task = task; Blocks = blocks; return true; }
            public bool GetModuleDescription(TkClientTask task, ushort maxPortionSize, ushort moduleType) { Task = task; return true; }
            public bool SendCommand(TkClientTask task, ushort moduleType) { Task = task; return true; }
            public bool SendCommandAsync(TkClientTask task, ushort moduleType) { Task = task; return true; }
            public bool StartDataTransfer(ushort moduleType) { return true; }
            public bool StopDataTransfer() { return true; }
            public bool GetUspdLogBook(TkClientTask task, DateTime startDt, DateTime endDt, ushort maxEvents, ushort moduleType) { Task = task; return true; }
            public bool GetTimeSourceState(TkClientTask task, ushort moduleType) { Task = task; return true; }
            public bool Disconnect(TkClientTask task, ushort moduleType) { Task = task; return true; }
            public bool Connected { get { return true; } }
            public bool WriteFile(TkClientTask task, string filepath, byte[] data, ushort maxPortionSize, ushort moduleType) { Task = task; return true; }
        }

        /// <summary>
        /// The RP-422 at the other end of a RadioPort's link: answers Init with OK, State with State
        /// (no TS, TIT or TIR), and each TU switch with OK, keeping its number and control flags.
        /// </summary>
        private class FakeRP422 : ITransfer
        {
            private readonly RP.ProtocolRP.ServerCommand _codec = new RP.ProtocolRP.ServerCommand();
            private byte[] _answer;
            public RP.ProtocolRP.StateRP State = RP.ProtocolRP.StateRP.None;
            public readonly List<KeyValuePair<byte, RP.ProtocolRP.FlagControlTU>> SwitchedTU = new List<KeyValuePair<byte, RP.ProtocolRP.FlagControlTU>>();

            public void Connect() { }
            public void Disconnect() { }
            public bool Connected { get { return true; } }

            public void Write(byte[] data, int offset, int length)
            {
                byte[] frame = new byte[length];
                Buffer.BlockCopy(data, offset, frame, 0, length);
                _answer = null;
                switch ((RP.ProtocolRP.CommandClient)frame[0])
                {
                    case RP.ProtocolRP.CommandClient.Init:
                        _answer = _codec.CommandInit(RP.ProtocolRP.InitResult.OK);
                        break;
                    case RP.ProtocolRP.CommandClient.State:
                        _answer = _codec.CommandState(State, new bool[0], new ushort[0], new uint[0]);
                        break;
                    case RP.ProtocolRP.CommandClient.SwitchTU:
                        byte number; RP.ProtocolRP.FlagControlTU flag; ushort holdOn, holdOff;
                        Assert.True(_codec.DecodeSwitchTU(frame, out number, out flag, out holdOn, out holdOff));
                        SwitchedTU.Add(new KeyValuePair<byte, RP.ProtocolRP.FlagControlTU>(number, flag));
                        _answer = _codec.CommandSwitchTU(RP.ProtocolRP.ControlTUResult.OK);
                        break;
                }
            }

            public byte[] Read(int timeout) { return _answer; }
            public void PurgeBuffer() { }
            public CompleteReceiveHandler OnCompleteReceive { get; set; }
            public DisconnectedHandler OnDisconnected { get; set; }
            public string LineInfo { get { return "RP-422"; } }
        }

        private class RadioPortReceiver : RP.TkClientModule.IRadioPortReceive
        {
            public ErrorCode ErrorCode;
            public DateTime? DateTime;
            public RP.StateRP StateRP;
            public RP.DeviceParams[] DevicesParams;
            public RP.InitResult[] InitResult;

            public void OnConnected(TMy_Exception except, ushort protocolVersion, string info) { }
            public void OnDisconnected(TMy_Exception except) { }
            public void OnPollStateRP(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, RP.StateRP stateRP) { ErrorCode = errorCode; DateTime = dateTime; StateRP = stateRP; }
            public void OnReadConfigRP(TMy_Exception exc, ErrorCode errorCode, RP.DeviceParams[] devicesParams) { ErrorCode = errorCode; DevicesParams = devicesParams; }
            public void OnWriteConfigRP(TMy_Exception exc, ErrorCode errorCode, RP.InitResult[] initResult) { ErrorCode = errorCode; InitResult = initResult; }
            public void OnUpdateSessionIDRP(TMy_Exception exc, ErrorCode errorCode) { ErrorCode = errorCode; }
        }

        #endregion
    }
}
