using System;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using Quarerio.Public.TK_16L;

namespace Quarerio.DM.UK.TkClientModule
{
    /// <summary>
    /// Интерфейс реализуемый классом-источником данных 
    /// </summary>
    public interface IUKReceive
    {
        void OnConnected(TMy_Exception except, ushort protocolVersion, String info);

        void OnDisconnected(TMy_Exception except);


        /// <summary>
        /// dateTime is nullable, so check HasValue; the stateUK arrays may be null in a default
        /// value.
        /// </summary>
        void OnPollStateUK(TMy_Exception exc, ErrorCode errorCode, DateTime? dateTime, StateUK stateUK);

        /// <summary>
        /// Чтение конфигурации УК
        /// </summary>
        /// <param name="deviceParams">Объект синхронизации конфигурации</param>
        void OnReadConfigUK(TMy_Exception exc, ErrorCode errorCode, DeviceParams deviceParams);

        /// <summary>
        /// Запись конфигурации УК
        /// </summary>
        /// <param name="resultCode">Результат операции конфигурирования</param>
        void OnWriteConfigUK(TMy_Exception exc, ErrorCode errorCode, InitResultCode resultCode);

        void OnUpdateSessionIDUK(TMy_Exception exc, ErrorCode errorCode);

        /// <summary>
        /// Resource counts are bytes, so each of countTS, countTIT and countTU is 0..255.
        /// </summary>
        void OnPollResourceTKUK(TMy_Exception exc, ErrorCode errorCode, byte version, byte modification, byte countTS,
                                byte countTIT, byte countTU);

        /// <summary>
        /// На выходе массив объектов ответов о записи TU. Для каждого ТУ есть результат операции
        /// </summary>
        void OnSetTuMask(TMy_Exception exc, ErrorCode errorCode, DateTime? utcDt, CompleteCodeControlTU completeCodeTU);

        /// <summary>
        /// Same shape as OnSetTuMask, but it reports an ESetTitValueErrorCode instead of a TU
        /// completion code.
        /// </summary>
        void OnSetTitValueMask(TMy_Exception exc, ErrorCode errorCode, DateTime? utcDt, ESetTitValueErrorCode setTitErrorCode);

        void OnSetTime(TMy_Exception exc, ErrorCode errorCode, long timeDelay, ushort channelDelay);

        /// <summary>
        /// На выходе массив объектов ответов об управлении ТУ. Для каждого управления ТУ есть результат выполнения
        /// </summary>
        void OnControlTU(TMy_Exception exc, ErrorCode errorCode, DateTime? utcDt, CompleteCodeControlTU completeCodeTU);

        /// <summary>
        /// cpuId goes with readCpuIdErrorCode, and OK is the only success value of that code.
        /// </summary>
        void OnReadCpuId(TMy_Exception exc, ErrorCode errorCode, EReadCpuIdErrorCode readCpuIdErrorCode, string cpuId);
    }
}
