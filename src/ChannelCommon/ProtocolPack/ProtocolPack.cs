using System;
using Quarerio.Common.Shared;

namespace ChannelCommon.ProtocolPack
{
    /// <summary>
    /// Поля пакета с переданной командой
    /// </summary>
    public struct CommandPackParams
    {
        /// <summary>
        /// Порт должен быть в переделах 1..SocketSwitch.MaxLineNumbers
        /// </summary>
        public ushort         TcpPort;

        /// <summary>
        /// Параметры команды
        /// </summary>
        public CommandParam   CommandParam;

        /// <summary>
        /// Номер текущего пакета
        /// </summary>
        public byte           NumberPacket;

        /// <summary>
        /// Число пакетов, задействованных при передаче в связи с буферизацией данных
        /// </summary>
        public byte           CountBufferPackets;
    }

    /// <summary>
    /// Параметры команды
    /// </summary>
    [Flags]
    public enum CommandParam
    {
        /// <summary>
        /// Нет параметров
        /// </summary>
        [Quarerio.Common.Shared.Settings("None")]
        None        = 0,  

        /// <summary>
        /// Инициализация
        /// </summary>
        [Quarerio.Common.Shared.Settings("Init")]
        Init        = 1,  

        /// <summary>
        /// Начало передачи протокольного пакета
        /// </summary>
        [Quarerio.Common.Shared.Settings("BeginFrame")]
        BeginFrame  = 2,

        /// <summary>
        /// Конец передачи протокольного пакета
        /// </summary>
        [Quarerio.Common.Shared.Settings("EndFrame")] 
        EndFrame    = 4,

        /// <summary>
        /// Квитанция
        /// </summary>
        [Quarerio.Common.Shared.Settings("Quittance")]
        Quittance   = 8,    

        /// <summary>
        /// Ошибка связи
        /// </summary>
        [Quarerio.Common.Shared.Settings("SocketError")]
        SocketError = 16,   
        
        /// <summary>
        /// Упакованнные данные
        /// </summary>
        [Quarerio.Common.Shared.Settings("PackedData")]
        PackedData  = 32,   

        /// <summary>
        /// Передача серийного номера прибора
        /// </summary>
        [Quarerio.Common.Shared.Settings("SerialNumber")]
        SerialNumber = 64   
    }
}
