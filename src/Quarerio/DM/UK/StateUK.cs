using Quarerio.Common.Shared;

namespace Quarerio.DM.UK
{
    /// <summary>
    /// Состояние ТК – Статус боков УК
    /// </summary>
    public struct StateUK
    {
        /// <summary>
        /// Статус работы контроллера 00H - отсутствие связи 01H- есть связь
        /// 02H - некорректный ответ со стороны УК 03H- устройство было перезагружено FFH- неопределенное
        /// </summary>
        public StateDeviceUK StateDeviceUK;

        /// <summary>
        /// ТС
        /// </summary>
        public ValueTS[] ValuesTS;

        /// <summary>
        /// ТИТ
        /// </summary>
        public ValueTIT[] ValuesTIT;

        /// <summary>
        /// ТУ
        /// </summary>
        public ValueTU[] ValuesTU;

        /// <summary>
        /// ТИР
        /// </summary>
        public ValueTIR[] ValuesTIR;

        /// <summary>
        /// As in StateRP, the four value arrays are null in a default instance; ContactorInfo is
        /// carried alongside them.
        /// </summary>
        public ContactorInfo ContactorInfo;
    }
}
