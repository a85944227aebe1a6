/*
 * Defines three integer-coded enums for the energy meter code: kinds of meter parameter, the kind
 * of value a profile channel stores, and the events recorded while working with a meter in a
 * session. Every member has an explicit value, and each enum numbers its members from 1 upward
 * without gaps, so the default value 0 matches no member.
 */
using Quarerio.Common.Shared;

namespace Quarerio.Energy.Common {
    [ExcludeObfuscation]
    public enum enum_Energy_Meter_Parameter_Type {
        /// <summary>
        /// Values 1 to 7 are consecutive.
        /// </summary>
        ParameterUserIdentifier = 1,
        ParameterPlaceIdentifier = 2,
        CoefficientTransformation = 3,
        SeasonTimeSwitch = 4,
        MeterDateTimeNow = 5,
        MeterSoftwareVersion = 6,
        MeterSerialNumber = 7
    }

    [ExcludeObfuscation]
    public enum enum_Energy_Meter_Profile_Channel_Stored_Value_Type {
        /// <summary>
        /// Values run 1 to 3; the comma after the last member is legal C#.
        /// </summary>
        value_Type_Float = 1,
        value_Type_Double = 2,
        value_Type_INT64 = 3,
    }


    /// <summary>
    /// The enum and each of its members carry a Settings attribute holding a Russian caption.
    /// </summary>
    [Settings("Тип события работы со счетчиков")]
    [ExcludeObfuscation]
    public enum enum_MeterSessionEventCodes {
        [Settings("Открытие порта")]
        OpenPort = 1,
        [Settings("Подключение к счетчику")]
        ConnectToMeter = 2,
        [Settings("Чтение параметров конфигурации")]
        GetParametersConfiguration = 3,
        [Settings("Ошибка конфигурации счетчика")]
        ErrorConfig = 4,
        [Settings("Чтение отклонения времени")]
        GetClockDisplacement = 5,
        [Settings("Слишком большой разбег времени")]
        ExceedMaxDisplacement = 6,
        [Settings("Коррекция времени")]
        ClockSet = 7,
        [Settings("Успешная коррекция времени")]
        ClockSetSuccess = 8,
        [Settings("Ошибка коррекции времени")]
        ClockSetFail = 9,
        [Settings("Чтение профилей")]
        GetProfilesLoad = 10,
        [Settings("Чтение текущих барабанов")]
        GetCurrentDrums = 11,
        [Settings("Чтение суточных барабанов")]
        GetDayDrums = 12,
        [Settings("Чтение месячных барабанов")]
        GetMonthDrums = 13,
        [Settings("Чтение журнала")]
        GetLogBook = 14,
        [Settings("Отмена действия")]
        CancelOperation = 15,
        [Settings("Закрытие сессии")]
        CloseMeterSession = 16,
        [Settings("Закрытие порта")]
        ClosePort = 17,
        /// <summary>
        /// The last code, so valid session event codes are exactly 1 through 18.
        /// </summary>
        [Settings("Цикл опроса завершен")]
        SessionEndWithoutAnyErrors = 18
    }

}
