using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using Quarerio.Protocols;
using Quarerio.Protocols.TK16L;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Protocols.TK16LEnergy;
using Quarerio.TK16L.ProtocolModule;
using Quarerio.TK_16L.Kernel;

namespace Quarerio.Energy.TkClient
{
    /// <summary>
    /// Класс, задача, содержащая выполняемый запрос к ТК
    /// </summary>
    public class TkClientTask
    {
        /// <summary>
        /// Полученные результаты выполнения соединения с УСПД
        /// </summary>
        public class ConnectSuccessResult
        {
            /// <summary>
            /// Версия протокола
            /// </summary>
            public UInt16 protocolVersion;
            /// <summary>
            /// Информационная строка
            /// </summary>
            public string Info;
        }

        /// <summary>
        /// Полученные результаты выполнения установки даты/времени на УСПД
        /// </summary>
        public class SetDateTimeSuccessResult
        {
            /// <summary>
            /// Задержка расчетного времени при отправке/обработке команды установки времени в УСПД, сек
            /// </summary>
            public Int64 TimeDelay;
            /// <summary>
            /// Задержка обработки и передачи команды УСПД в Счетчик, мсек
            /// </summary>
            public UInt16 ChannelDelay;
        }

        /// <summary>
        /// Результат загрузки журнала событий УСПД
        /// </summary>
        public class UspdLogBookResult
        {
            /// <summary>
            /// Состояние результата выполения загрузки журнала событий УСПД
            /// </summary>
            public Quarerio.TK16L.ProtocolModule.ResultCode ResCode;
            /// <summary>
            /// Признак того, что вычитаны не все записи журнала УСПД
            /// </summary>
            public bool isNotFull;
            /// <summary>
            /// Прочитанный журнал событий УСПД
            /// </summary>
            public List<Quarerio.TK_16L.Kernel.EventJournal> Events;
        }

        /// <summary>
        /// Класс результата выполнения синхронизации источника дата/время
        /// </summary>
        public class TimeSourceState
        {
            /// <summary>
            /// Состояние результата выполения синхронизации ИДВ
            /// </summary>
            public Quarerio.TK16L.ProtocolModule.ResultCode ResCode;
            /// <summary>
            /// Тип источника ВД
            /// </summary>
            public TimeSyncType ClockSrcType;
            /// <summary>
            /// Расчетное,UTC дата/время установленное в УСПД последним
            /// </summary>
            public DateTime? LastSetDtUtc;
            /// <summary>
            /// Состояние контроллера
            /// </summary>
            public TimeSyncLinkState SrcLinkState;
            /// <summary>
            /// Смещение часов реального времени относительно последнего устанавливаемого значения
            /// </summary>
            public double LastClockOffset;
            /// <summary>
            /// Текущее значение дата/время в УСПД, UTC
            /// </summary>
            public DateTime? TkDataTimeUtc;
            /// <summary>
            /// Временная зона УСПД (пример, +05-00)
            /// </summary>
            public string TkTimeZone;
        }

        /// <summary>
        /// MAC адреса.
        /// </summary>
        public byte[] DeviceID;
        /// <summary>
        /// данные, которые отправлялись/должны быть отправлены в УСПД
        /// </summary>
        public Byte[] OutData;
        ///<summary>
        ///Код ошибки передачи
        ///</summary>
        public ErrorCode ErrCode;
        /// <summary>
        /// если операция была выполнена с ошибкой, приходит класс с информацией об ошибке.
        /// </summary>
        public TMy_Exception TaskExc;
        /// <summary>
        /// полученные данные
        /// </summary>
        public Byte[] InData;
        /// <summary>
        /// Результаты выполнения запроса установки даты/времени на УСПД.
        /// </summary>
        public SetDateTimeSuccessResult DtSetResult;
        /// <summary>
        /// Результаты выполнения команды соединения с УСПД
        /// </summary>
        public ConnectSuccessResult ConnetResult;
        /// <summary>
        /// Данные сессии пользователя
        /// </summary>
        public string SessionId;
        /// <summary>
        /// Результат выполнения синхронизации описания схемы до уровня ТУ
        /// </summary>
        public SynchronizeDescriptionBlockResult2[] DescSyncResult;
        /// <summary>
        /// Данные журнала УСПД
        /// </summary>
        public UspdLogBookResult UspdLog;
        /// <summary>
        /// Состояние источника дата/время
        /// </summary>
        public TimeSourceState TimeSrcState;
        /// <summary>
        /// буфер для записи файла в УСПД
        /// </summary>
        public byte[] WriteFileBuffer;
        /// <summary>
        /// смещение в WriteFileBuffer, которое нужно записать
        /// </summary>
        public int WriteFileBufferOffset;
        /// <summary>
        /// размер порции для записи в файл
        /// </summary>
        public UInt16 WriteFilePorsionSize;
        /// <summary>
        /// Callback для получения статуса сирхронизации описания схемы
        /// </summary>
        public GetModuleDescProgressDelegate getModuleDescProgressDlgt;
        /// <summary>
        ///Параметр для вызывающего
        /// </summary>
        public object ClientTag;
    }
}
