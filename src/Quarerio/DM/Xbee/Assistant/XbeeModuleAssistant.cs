namespace Quarerio.DM.Xbee.Assistant
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using Quarerio.Common.Shared;
    using Quarerio.Protocols.TK16L;
    using Quarerio.Public;
    using Quarerio.Public.TK_16L;
    using SynchronizeDescription = Quarerio.Public.SynchronizeDescription;

    /// <summary>
    /// Forwards sync, command and transaction requests for devices whose ASCII id starts with
    /// XbeeModuleTiPrefix through a pair of shared-memory channels. Each message is prefixed with a
    /// one-byte kind tag.
    /// </summary>
    public class XbeeModuleAssistant
    {
        private const string XbeeModuleName = "Quarerio.DM.Xbee.dll";

        /// <summary>
        /// Prefix for internal xBee TI minimal resource.
        /// </summary>
        public const string XbeeModuleTiPrefix = "__xbee";

        /// <summary>
        /// Each wait loop runs up to this value plus 500 ms, i.e. 20500 ms, polling every 100 ms.
        /// </summary>
        public const int WaitAnswerCommandWithWaitTimeOutMs = 20000;
        private const string ModuleReqSrc = "ReqSrc";
        private const string ModuleRespSrc = "RespSrc";

        private readonly ushort _srcModuleType;

        private readonly SharedWdtResourceSender _reqSrc;
        private readonly SharedWdtResourceReceiver _respSrc;
        private readonly ClientCommand _clientProtocolTk16L;
        private byte[] _buffer = new byte[512];

        public XbeeModuleAssistant(ushort srcModuleType)
        {
            _srcModuleType = srcModuleType;
            // Channel names are suffixed with the module type, e.g. 37 gives "ReqSrc37" and
            // "RespSrc37".
            _reqSrc = new SharedWdtResourceSender(ModuleReqSrc + srcModuleType);
            _respSrc = new SharedWdtResourceReceiver(ModuleRespSrc + srcModuleType);
            _clientProtocolTk16L = new ClientCommand();
        }

        /// <summary>
        /// Looks for the module DLL next to the executing assembly; any I/O or path error counts as
        /// absent.
        /// </summary>
        public static bool CheckXbeeModule()
        {
            try
            {
                string path = GetCurrentPath();
                string[] files = Directory.GetFiles(path, XbeeModuleName);
                return files.Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string GetCurrentPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        }

        public void SyncronizeDescription(string serverName,
                                          ref SynchronizeDescription[] moduleDescItems)
        {
            if (moduleDescItems == null)
            {
                return;
            }

            var block = new System.Collections.Generic.List<SynchronizeDescriptionBlock2>();
            System.Collections.Generic.List<SynchronizeDescription> descList = null;
            foreach (var des in moduleDescItems)
            {
                // Only entries whose ASCII id begins with the prefix are moved to the block. The
                // copy of the input is made on the first match, so the caller's array is replaced
                // only when something was removed.
                if (des.DeviceID != null)
                {
                    string deviceId = Encoding.ASCII.GetString(des.DeviceID, 0, des.DeviceID.Length);
                    if (deviceId.IndexOf(XbeeModuleTiPrefix, StringComparison.Ordinal) == 0)
                    {
                        if (descList == null)
                        {
                            descList = new System.Collections.Generic.List<SynchronizeDescription>();
                            descList.AddRange(moduleDescItems);
                        }
                        descList.Remove(des);
                        block.Add(new SynchronizeDescriptionBlock2
                                      {
                                          DeviceID = des.DeviceID,
                                          InitializeData = des.InitializeData,
                                          ModuleType = _srcModuleType
                                      });
                    }
                }
            }
            if (descList != null)
            {
                moduleDescItems = descList.ToArray();
            }
            {
                // The request is sent even when nothing matched, with an empty block.
                byte[] buff = _clientProtocolTk16L.CommandModuleSynchronizeDescription2Xbee(serverName, 1,
                    _srcModuleType, block.ToArray());
                // The buffer grows to fit payload plus tag byte, e.g. a 600-byte payload needs 601
                // bytes; CheckBufferSize later shrinks it back.
                if (_buffer.Length < buff.Length + 1)
                {
                    _buffer = new byte[buff.Length + 1];
                }
                _buffer[0] = 1;
                Buffer.BlockCopy(buff, 0, _buffer, 1, buff.Length);
                _reqSrc.SendBuffer(_buffer, 0, buff.Length + 1);
                CheckBufferSize();
            }
        }

        /// <summary>
        /// Returns false only when the device is not handled here (null id or no prefix). Once the
        /// request is sent it returns true, and errorCode carries the outcome.
        /// </summary>
        public bool OnDeviceTranzaction(string serverName,
                                        byte[] deviceId, byte[] command,
                                        ITK16_L_WatchDog watchDog,
                                        out ErrorCode errorCode, out byte[] answer)
        {
            errorCode = ErrorCode.OK;
            answer = null;
            if (deviceId == null)
            {
                return false;
            }
            string id = Encoding.ASCII.GetString(deviceId, 0, deviceId.Length);
            if (id.IndexOf(XbeeModuleTiPrefix, StringComparison.Ordinal) != 0)
            {
                return false;
            }
            byte[] buff = _clientProtocolTk16L.CommandModuleDeviceTransaction2Xbee(serverName, 1, _srcModuleType,
                deviceId, command);
            if (_buffer.Length < buff.Length + 1)
            {
                _buffer = new byte[buff.Length + 1];
            }
            _buffer[0] = 3;
            Buffer.BlockCopy(buff, 0, _buffer, 1, buff.Length);
            _reqSrc.SendBuffer(_buffer, 0, buff.Length + 1);
            var sw = Stopwatch.StartNew();
            // The watchdog is toggled on every empty poll so that the 20.5 s wait does not trip
            // it.
            while (sw.ElapsedMilliseconds < WaitAnswerCommandWithWaitTimeOutMs + 500)
            {
                int bytesCount = _respSrc.GetBufferSize();
                if (bytesCount <= 0)
                {
                    watchDog.ToggleWatchDog();
                    Thread.Sleep(100);
                    continue;
                }
                // The buffer grows to the pending size before ReceiveBuffer so the whole message
                // fits.
                if (bytesCount > _buffer.Length)
                {
                    _buffer = new byte[bytesCount];
                }
                bytesCount = _respSrc.ReceiveBuffer(_buffer, 0);
                // Tag 4 marks the answer to a tag-3 transaction. Any other non-empty message ends
                // the wait and is reported as Fail.
                if ((bytesCount > 0) && (_buffer[0] == 4))
                {
                    byte[] buff1 = new byte[bytesCount - 1];
                    Buffer.BlockCopy(_buffer, 1, buff1, 0, bytesCount - 1);
                    CheckBufferSize();

                    ushort reqId;
                    ushort moduleType;
                    byte[] recvDeviceId;
                    // An answer for another module type or device id is treated as a failure, with
                    // a null answer.
                    if (!_clientProtocolTk16L.DecodeModuleDeviceTransaction2(buff1,
                                                                             out reqId, out moduleType,
                                                                             out errorCode,
                                                                             out recvDeviceId,
                                                                             out answer)
                        || (moduleType != _srcModuleType)
                        || !DataUtils.IsEqual(deviceId, recvDeviceId))
                    {
                        errorCode = ErrorCode.Fail;
                        answer = null;
                    }
                    return true;
                }
                break;
            }
            CheckBufferSize();
            errorCode = ErrorCode.Fail;
            return true;
        }

        /// <summary>
        /// Same contract as OnDeviceTranzaction: false means not handled, and true means errorCode
        /// holds the result.
        /// </summary>
        public bool OnDeviceCommand(string serverName,
                                    byte[] deviceId, byte[] command, out ErrorCode errorCode, ITK16_L_WatchDog watchDog)
        {
            errorCode = ErrorCode.OK;
            if (deviceId == null)
            {
                return false;
            }
            string id = Encoding.ASCII.GetString(deviceId, 0, deviceId.Length);
            if (id.IndexOf(XbeeModuleTiPrefix, StringComparison.Ordinal) != 0)
            {
                return false;
            }
            byte[] buff = _clientProtocolTk16L.CommandModuleDeviceCommand2Xbee(serverName, 1, _srcModuleType,
                deviceId, command);
            if (_buffer.Length < buff.Length + 1)
            {
                _buffer = new byte[buff.Length + 1];
            }
            _buffer[0] = 2;
            Buffer.BlockCopy(buff, 0, _buffer, 1, buff.Length);
            _reqSrc.SendBuffer(_buffer, 0, buff.Length + 1);
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < WaitAnswerCommandWithWaitTimeOutMs + 500)
            {
                int bytesCount = _respSrc.GetBufferSize();
                if (bytesCount <= 0)
                {
                    watchDog.ToggleWatchDog();
                    Thread.Sleep(100);
                    continue;
                }
                if (bytesCount > _buffer.Length)
                {
                    _buffer = new byte[bytesCount];
                }
                bytesCount = _respSrc.ReceiveBuffer(_buffer, 0);
                // Tag 5 marks the acknowledgement of a tag-2 command.
                if ((bytesCount > 0) && (_buffer[0] == 5))
                {
                    byte[] buff1 = new byte[bytesCount - 1];
                    Buffer.BlockCopy(_buffer, 1, buff1, 0, bytesCount - 1);
                    CheckBufferSize();
                    ushort reqId;
                    if (!_clientProtocolTk16L.DecodeModuleDeviceCommandQwitance2(buff1, out reqId, out errorCode))
                    {
                        errorCode = ErrorCode.Fail;
                    }
                    return true;
                }
                break;
            }
            CheckBufferSize();
            errorCode = ErrorCode.Fail;
            return true;
        }

        /// <summary>
        /// Buffers that grew past 2048 bytes are dropped back to 2048 so one large message does not
        /// keep a large array alive.
        /// </summary>
        private void CheckBufferSize()
        {
            if (_buffer.Length > 2048)
            {
                _buffer = new byte[2048];
                GC.Collect();
            }
        }
    }
}
