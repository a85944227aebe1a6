using System;
using Quarerio.Public;

namespace ClientTK16L
{
    /// <summary>
    /// Текст ошибок, возвращаемых контроллером, для показа пользователю
    /// </summary>
    public static class ErrorMessage
    {
        /// <summary>
        /// Текст ошибки обработки команды
        /// </summary>
        public static string GetErrorMessage(ErrorCode errorCode)
        {
            // Every listed code returns at once. A code without a case, including one added to
            // ErrorCode later, falls through to the numbered text below.
            switch (errorCode)
            {
                case ErrorCode.OK: return "Ошибок нет";
                case ErrorCode.InnerError: return "Внутренняя ошибка контроллера";
                case ErrorCode.PasswordFail: return "Неверный пароль";
                case ErrorCode.MaxDelayChannelFail: return "Превышена максимальная задержка канала связи";
                case ErrorCode.ProtocolError: return "Ошибка протокола";
                case ErrorCode.MaxDeltaFail: return "Превышено максимальное расхождение времени";
                case ErrorCode.SetDateTimeError: return "Ошибка установки даты и времени";
                case ErrorCode.SetTimeZoneError: return "Ошибка установки часового пояса";
                case ErrorCode.SaveDatabaseError: return "Ошибка сохранения базы данных";
                case ErrorCode.MinDeltaFail: return "Расхождение времени меньше минимального, коррекция не требуется";
                case ErrorCode.SetRTCDateTimeError: return "Ошибка установки часов реального времени";
                case ErrorCode.WriteSessionError: return "Ошибка записи идентификатора сессии";
                case ErrorCode.WriteParamsError: return "Ошибка записи параметров";
                case ErrorCode.WriteConnectParamsError: return "Ошибка записи параметров подключения";
                case ErrorCode.ModuleNotExist: return "Модуль не установлен на контроллере";
                case ErrorCode.ModuleCommandDecodeError: return "Модуль: ошибка разбора команды";
                case ErrorCode.ModuleUnknownCommand: return "Модуль: неизвестная команда";
                case ErrorCode.ModuleDescriptionFileNotExist: return "Модуль: отсутствует файл описания";
                case ErrorCode.ModuleChannelInitNotExist: return "Модуль: канал не инициализирован";
                case ErrorCode.ModuleChannelRouteDecodeError: return "Модуль: ошибка разбора маршрута канала";
                case ErrorCode.ModuleChannelRouteUnknown: return "Модуль: неизвестный маршрут канала";
                case ErrorCode.ModuleChannelAnswerTimeout: return "Модуль: таймаут ответа по каналу";
                case ErrorCode.ModuleChannelRouteUnavailable: return "Модуль: маршрут канала недоступен";
                case ErrorCode.ModuleChannelLinkError: return "Модуль: ошибка связи по каналу";
                // This text differs from the "Программная ошибка" that both ResultCode tables give
                // for their own Fail.
                case ErrorCode.Fail: return "Ошибка выполнения команды";
            }
            // The cast shows the raw value, so an unnamed code 99 gives "Неизвестная ошибка (99)".
            return string.Format("Неизвестная ошибка ({0})", (int)errorCode);
        }

        /// <summary>
        /// Текст ошибки команды модуля энергетики: результат, код команды и ошибка обработки
        /// </summary>
        public static string GetErrorMessage(Quarerio.Protocols.TK16LEnergy.ResultCode resCode,
            Quarerio.Protocols.TK16LEnergy.ResultCode cmdCode, ErrorCode processErr)
        {
            // A processing error hides both codes, and a non-OK result hides the command code.
            // When all three are OK, the text comes from cmdCode and reads "Ошибок нет".
            if (processErr != ErrorCode.OK) return GetErrorMessage(processErr);
            if (resCode != Quarerio.Protocols.TK16LEnergy.ResultCode.OK) return GetErrorMessage(resCode);
            // cmdCode has the same ResultCode type as resCode and goes through the same table.
            return GetErrorMessage(cmdCode);
        }

        /// <summary>
        /// Текст ошибки команды нулевого модуля (время, журнал УСПД)
        /// </summary>
        public static string GetErrorMessage(Quarerio.TK16L.ProtocolModule.ResultCode resultCode, ErrorCode processErr)
        {
            // A processing error hides resultCode.
            if (processErr != ErrorCode.OK) return GetErrorMessage(processErr);
            switch (resultCode)
            {
                // This ResultCode is the ProtocolModule type, which is distinct from the
                // TK16LEnergy type used by the other overloads. The two share several member
                // names.
                case Quarerio.TK16L.ProtocolModule.ResultCode.OK: return "Ошибок нет";
                case Quarerio.TK16L.ProtocolModule.ResultCode.EncorrectFormatCommand: return "Некорректный формат команды";
                case Quarerio.TK16L.ProtocolModule.ResultCode.UnknownNumberCommand: return "Неизвестная команда";
                case Quarerio.TK16L.ProtocolModule.ResultCode.DataBaseError: return "Ошибка базы данных";
                case Quarerio.TK16L.ProtocolModule.ResultCode.Fail: return "Программная ошибка";
            }
            return string.Format("Неизвестная ошибка ({0})", (int)resultCode);
        }

        /// <summary>
        /// This overload is private and is reached through the three-argument overload. A single
        /// TK16LEnergy.ResultCode argument can only resolve to this method.
        /// </summary>
        private static string GetErrorMessage(Quarerio.Protocols.TK16LEnergy.ResultCode resultCode)
        {
            switch (resultCode)
            {
                case Quarerio.Protocols.TK16LEnergy.ResultCode.OK: return "Ошибок нет";
                case Quarerio.Protocols.TK16LEnergy.ResultCode.NotExistActiveMeter: return "Нет активного счетчика";
                case Quarerio.Protocols.TK16LEnergy.ResultCode.EncorrectFormatCommand: return "Некорректный формат команды";
                case Quarerio.Protocols.TK16LEnergy.ResultCode.UnknownNumberCommand: return "Неизвестная команда";
                case Quarerio.Protocols.TK16LEnergy.ResultCode.DataBaseError: return "Ошибка базы данных";
                case Quarerio.Protocols.TK16LEnergy.ResultCode.DataReadError: return "Ошибка чтения данных";
                case Quarerio.Protocols.TK16LEnergy.ResultCode.PortThreadWaitTimeOut: return "Таймаут ожидания порта";
                case Quarerio.Protocols.TK16LEnergy.ResultCode.MeterBusyByAnotherServer: return "Счетчик занят другим сервером";
                case Quarerio.Protocols.TK16LEnergy.ResultCode.MeterAlreadyInWork: return "Счетчик уже опрашивается";
                case Quarerio.Protocols.TK16LEnergy.ResultCode.MeterInSilentTime: return "Счетчик в периоде молчания";
                case Quarerio.Protocols.TK16LEnergy.ResultCode.QualityNotSupportenForThisMeter: return "Параметры качества не поддерживаются счетчиком";
                case Quarerio.Protocols.TK16LEnergy.ResultCode.FailOpenComPort: return "Ошибка открытия COM-порта";
                case Quarerio.Protocols.TK16LEnergy.ResultCode.Fail: return "Программная ошибка";
            }
            // Uses the same numbered fallback as the other tables.
            return string.Format("Неизвестная ошибка ({0})", (int)resultCode);
        }
    }
}
