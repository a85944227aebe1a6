using System.Collections.Generic;
using Quarerio.Public;
using Quarerio.Protocols.TK16LEnergy;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.TkClient
{
    /// <summary>
    /// Энергетическая задача на синхронизацию схемы подстанции
    /// Тестируемая функция
    /// </summary>
    public class TkEnergySyncDescTask : TkClientTask
    {
        /// <summary>
        /// Контент файла схемы подстанции
        /// </summary>
        public byte[] SyncDescData;
        /// <summary>
        /// Hash контента файла схемы подстанции
        /// </summary>
        public string SyncDescHash = string.Empty;

        public TkEnergySyncDescTask()
        {
        }
    }

    /// <summary>
    /// Scheme sync result for one TI: kernel and module error codes are kept separately, with one
    /// entry per meter.
    /// </summary>
    public class TI_SyncResult
    {
        public class Meter_SyncResult
        {
            public string MeterSerial;
            public MeterActiveStatus MeterActive;
        }

        public string TI_ID;
        public ErrorCode KernelErrCode;
        public ErrorCode ModuleErrCode;
        public SychronizeDescriptionOperation2 SyncOperation;
        /// <summary>
        /// Starts as an empty list, so meters can be added without a null check.
        /// </summary>
        public List<Meter_SyncResult> METERS_INITS = new List<Meter_SyncResult>();

    }
}
