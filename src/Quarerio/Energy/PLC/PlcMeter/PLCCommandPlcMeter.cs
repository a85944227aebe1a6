/*
 * Code tables for meter requests: EM203ParameterType holds one-byte parameter codes, and
 * EPLCIIPhase and EPLCIITarif supply the phase and tariff arguments of IPlcMeter's parameter
 * overloads. EResultAddCommand names the possible outcomes of adding a command.
 */
using System.Runtime.Serialization.Formatters.Binary;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;
using Quarerio.Energy.PLC.M225;
using Quarerio.Energy.PLC.DM;
using Quarerio.Energy.PLC.IO; 
using Quarerio.Energy.PLC.PlcMeter;

namespace Quarerio.Energy.PLC.PlcMeter
{   
    /// <summary>
    /// It has no access modifier, so it is internal to its assembly; all 31 codes are distinct and
    /// below 0x100.
    /// </summary>
    enum EM203ParameterType
    {
        MeterDt = 0x21,
        
        SetMeterDt = 0x02,
        SetPowerLimit = 0x03,
        SetEnergyMonthLimit = 0x04,
        SetDstOnOff = 0x05,
        SetTariffsCount = 0x0A,
        SetLcdParams = 0x09,
        SetLcdTimeOut = 0x0D,
        SetTariffTable = 0x11, 
        SetHolyDaysList = 0x10, 
        SetAddLcdParams = 0x70,
        SetReleMode = 0x71,
        SetTariffsTableCompact = 0x78,
        ReadPowerLimit = 0x22,
        ReadEnergyMonthLimit = 0x23,
        ReadLastPowerOff = 0x2B,
        ReadLastPowerOn = 0x2C,
        ReadLastCoverOpen = 0x61,
        ReadLastCoverClose = 0x62,
        Frequency = 0x81,
        AllTariffsCurrent = 0x27,
        ReadDayTariffsValues = 0x84,
        ReadMonthTariffsValues = 0x32,
        CurrUIP = 0x63,
        ReadBufferOpenClose = 0x35,
        ReadBufferParametrization = 0x36,
        ReadHhProfileBuffer = 0x37,
        ReadHolyDaysList = 0x30,
        ReadTariffsLimitsRests = 0x6E,
        ReadReleMode = 0x6D,
        SetEnergyTariffsLimits = 0x72
    };

    /// <summary>
    /// Values are consecutive from 0 to 5, and 0 is the default.
    /// </summary>
    public enum EPLCIIPhase
    {
        NoPhase = 0x00, // нет фактора фаз
        A = 0x01, //фазa A 
        B = 0x02, // фаза B
        C = 0x03, // фаза C 
        Agg = 0x04, // суммарное П+6 значения суммарно по фазам , 
        All = 0x05 // суммарно по фазам и по тарифам
    };

    public enum EPLCIITarif
    {
        NoTariff = 0x00, // нет фактора тарифов
        T1 = 0x01,
        T2 = 0x02,
        T3 = 0x03,
        T4 = 0x04,
        All = 0x05 // суммарно по тарифам и по фазам
    };


    /// <summary>
    /// Members have no explicit values, so they are numbered 0 to 4 in order. Inserting a member in
    /// the middle renumbers every member after it, and the default value is OK.
    /// </summary>
    public enum EResultAddCommand
    {
        OK,
        NotSupport4MeterType,
        InvalidArguments,
        AlreadyExist,
        TooMuchCommands
    };
  
}
