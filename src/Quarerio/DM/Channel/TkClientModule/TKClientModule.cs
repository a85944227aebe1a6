/*
 * Adapts one module type to a shared TK16 client manager. Each request method wraps the call in a
 * TkClientTask tagged with a TaskType and hands it to the manager along with the module type. When
 * the manager reports the task finished through OnModuleTaskComplete, the tag selects a completion
 * handler. That handler turns the task's results into a callback on the IModuleReceive given at
 * construction, and unsolicited module data is forwarded to the same receiver. The module attaches
 * itself to the manager in the constructor and detaches in Dispose.
 */
using Quarerio.Common.Shared;
using Quarerio.Energy.TkClient;
using Quarerio.Public;
using System;
namespace Quarerio.DM.Channel.TkClientModule
{
    public class TKClientModule : I_TK16ClientModule, IDisposable
    {
        private readonly TK16ClientModuleManager _manager;
        private readonly ushort _moduleType;
        private readonly IModuleReceive _receive;
        /// <summary>
        /// Stored in TkClientTask.ClientTag on every request so the completion can be routed back
        /// to the matching handler; None has no handler and is rejected.
        /// </summary>
        public enum TaskType
        {
            None,
            Connect,
            Disconnect,
            ReadConfig,
            WriteConfig,
            Command,
            SetTime
        }

        public TKClientModule(TK16ClientModuleManager manager, ushort moduleType, IModuleReceive receive)
        {
            _manager = manager;
            _moduleType = moduleType;
            _receive = receive;
            _manager.ATTACH_MODULE(this);
        }

        public void Dispose()
        {
            _manager.DEATTACH_MODULE(this);
        }

        public TK16ClientModuleManager Manager { get { return _manager; } }

        #region IModuleClient Members

        public bool Connect(string serverName, string password)
        {
            TkClientTask task = new TkClientTask() { ClientTag = TaskType.Connect };
            // Connection details come back later, when the tagged task completes, through
            // ConnectComplete.
            return _manager.Connect(task, password, serverName, _moduleType);
        }

        public bool Disconnect()
        {
            TkClientTask task = new TkClientTask() { ClientTag = TaskType.Disconnect };
            return _manager.Disconnect(task, _moduleType);
        }

        public bool Connected { get { return _manager.Connected; } }

        public bool ReadConfig(ushort maxPorsionSize)
        {
            TkClientTask task = new TkClientTask() { ClientTag = TaskType.ReadConfig };
            return _manager.GetModuleDescription(task, maxPorsionSize, _moduleType);
        }

        public bool WriteConfig(SynchronizeDescription[] config)
        {
            // Each config entry becomes a block stamped with this module's type. The array is
            // sized by DataUtils.Length(config), and that length bounds the loop.
            Protocols.TK16L.SynchronizeDescriptionBlock2[] moduleConfig = new Protocols.TK16L.SynchronizeDescriptionBlock2[DataUtils.Length(config)];
            for(int i = 0; i < moduleConfig.Length; i++)
            {
                moduleConfig[i].ModuleType = _moduleType;
                moduleConfig[i].DeviceID = config[i].DeviceID;
                moduleConfig[i].InitializeData = config[i].InitializeData;
            }
            TkClientTask task = new TkClientTask() { ClientTag = TaskType.WriteConfig };
            return _manager.SyncDescription(task, moduleConfig, _moduleType);
        }

        public bool SendCommand(byte[] deviceID, byte[] command)
        {
            // Unlike the other requests, this task also carries the target device and the command
            // bytes.
            TkClientTask task = new TkClientTask() { ClientTag = TaskType.Command, DeviceID = deviceID, OutData = command };
            return _manager.SendCommand(task, _moduleType);
        }

        public bool StartDataTransfer()
        {
            // No task is created here, so nothing is routed through OnModuleTaskComplete for this
            // call.
            return _manager.StartDataTransfer(_moduleType);
        }

        public bool SetTime(uint maxDeviation, uint minDeviation, ushort maxDelay, string password)
        {
            TkClientTask task = new TkClientTask() { ClientTag = TaskType.SetTime };
            return _manager.SetTime(task, maxDeviation, minDeviation, maxDelay, password, _moduleType);
        }

        bool I_TK16ClientModule.OnModuleTaskComplete(TkClientTask task)
        {
            // Returns false for a null task or a tag that is not a TaskType, and also for None
            // after the chain below, which tells the caller the task was not handled.
            if(task == null || !(task.ClientTag is TaskType))
                return false;
            TaskType taskType = (TaskType)task.ClientTag;
            if(taskType == TaskType.Connect)
                return ConnectComplete(task);
            else if(taskType == TaskType.Disconnect)
                return DisconnectComplete(task);
            else if(taskType == TaskType.ReadConfig)
                return ReadConfigComplete(task.TaskExc, task.ErrCode, task.InData);
            else if(taskType == TaskType.WriteConfig)
                return WriteConfigComplete(task.TaskExc, task.ErrCode, task);
            else if(taskType == TaskType.Command)
                return CommandComplete(task.TaskExc, task.ErrCode, task.InData);
            else if(taskType == TaskType.SetTime)
                return SetTimeComplete(task.TaskExc, task.ErrCode, task);
            return false;
        }

        void I_TK16ClientModule.OnModuleDataReceived(ModuleData[] commands)
        {
            if(commands == null)
                return;
            for(int i = 0; i < commands.Length; i++)
            {
                // Each received item is passed to OnCommandAsync with this module as sender, in
                // array order.
                _receive.OnCommandAsync(this, commands[i].DeviceID, commands[i].Data);
            }
        }

        #endregion

        #region I_TK16ModuleClient Members

        ushort I_TK16ClientModule.ModuleType
        {
            get { return _moduleType; }
        }

        #endregion

        #region Private Methods

        private bool SetTimeComplete(Quarerio.Public.Exceptions.TMy_Exception except, ErrorCode errorCode, TkClientTask task)
        {
            // When the manager supplied no set-time result, both delays are reported as zero; the
            // exception and error code are forwarded either way.
            long timeDelay = (task.DtSetResult != null) ? task.DtSetResult.TimeDelay : 0;
            ushort channelDelay = (task.DtSetResult != null) ? task.DtSetResult.ChannelDelay : (ushort)0;
            _receive.OnSetTime(this, except, errorCode, timeDelay, channelDelay);
            return true;
        }
        private bool CommandComplete(Quarerio.Public.Exceptions.TMy_Exception except, ErrorCode errorCode, byte[] answer)
        {
            // Any error code other than OK, or any exception, drops the answer and passes null. On
            // success the exception argument is null.
            if(errorCode != ErrorCode.OK || except != null)
            {
                _receive.OnCommand(this, except, errorCode, null);
                return true;
            }
            _receive.OnCommand(this, null, errorCode, answer);
            return true;
        }

        private bool WriteConfigComplete(Quarerio.Public.Exceptions.TMy_Exception except, ErrorCode errorCode, TkClientTask task)
        {
            if(errorCode != ErrorCode.OK || except != null)
            {
                _receive.OnWriteConfig(this, except, errorCode, null);
                return true;
            }
            // Copies each per-device result, renaming ModuleResult to Result, so the receiver gets
            // one entry per item in DescSyncResult.
            SynchronizeDescriptionResult[] res = new SynchronizeDescriptionResult[DataUtils.Length(task.DescSyncResult)];
            for(int i = 0; i < res.Length; i++)
            {
                res[i].DeviceID = task.DescSyncResult[i].DeviceID;
                res[i].Operation = task.DescSyncResult[i].Operation;
                res[i].Result = task.DescSyncResult[i].ModuleResult;
                res[i].AdditionalData = task.DescSyncResult[i].AdditionalData;
            }
            _receive.OnWriteConfig(this, null, errorCode, res);
            return true;
        }

        private bool ReadConfigComplete(Quarerio.Public.Exceptions.TMy_Exception except, ErrorCode errorCode, byte[] answer)
        {
            // Same rule as CommandComplete: the answer bytes are passed only on OK with no
            // exception.
            if(errorCode != ErrorCode.OK || except != null)
            {
                _receive.OnReadConfig(this, except, errorCode, null);
                return true;
            }
            _receive.OnReadConfig(this, null, errorCode, answer);
            return true;
        }

        private bool DisconnectComplete(TkClientTask task)
        {
            // Disconnect has no result data, so only the task's exception is forwarded.
            _receive.OnDisconnected(this, task.TaskExc);
            return true;
        }

        private bool ConnectComplete(TkClientTask task)
        {
            TkClientTask.ConnectSuccessResult connetResult = task.ConnetResult;
            // Without a connect result the receiver gets protocol version 0 and null info,
            // together with whatever exception the task holds.
            if(connetResult == null)
                _receive.OnConnected(this, task.TaskExc, 0, null);
            else
                _receive.OnConnected(this, task.TaskExc, connetResult.protocolVersion, connetResult.Info);
            return true;
        }

        #endregion
    }
}
