/*
 * Defines the abstract contract that each energy meter driver implements, plus static helpers that
 * map meter types and channel types to display text. Every reading or clock method takes the
 * serial port interface to talk through and a flag for closing the session afterwards, and most
 * return their data by filling a ref argument rather than through a return value. Two virtual
 * methods have empty default bodies, so drivers override only what they support. MeterTypeToString
 * and StringToMeterType use the same name table and convert in opposite directions.
 */
using System;
using System.Collections.Generic;
using Quarerio.Common.Shared;
using Quarerio.Public.SerialPorts;

namespace Quarerio.Energy.Common
{
    [ExcludeObfuscation]
    public abstract class Manage_Energy_Meter
    {
        /// <summary>
        /// Public field that the base class never assigns or reads; whoever creates or configures
        /// the driver must set it.
        /// </summary>
        public enum_Energy_Meter_Type MeterType;

        public abstract Energy_Meter_Capabilities GetMeterCapabilities();
        /// <summary>
        /// profileConfiguration is passed by ref so the implementation can replace or fill the
        /// caller's list, while configurationParameters is passed by value.
        /// </summary>
        public abstract void GetMeterConfiguration(ref List<Energy_Meter_ProfileConfiguration> profileConfiguration, List<Energy_Meter_Parameter> configurationParameters, bool closeCommunicationAfterSession, IClient_Serial_Port_Interface communicationPort);
        public abstract void Return_all_readed_supported_Parameters(ref List<Energy_Meter_Parameter> allParameters, bool closeCommunicationAfterSession, IClient_Serial_Port_Interface communicationPort);
        public abstract Energy_Meter_Parameter ReturnMeterParameterByEnum(enum_Energy_Meter_Parameter_Type parameterType, bool closeCommunicationAfterSession, IClient_Serial_Port_Interface communicationPort);
        /// <summary>
        /// Empty by default: a driver that does not override it leaves quality exactly as the
        /// caller passed it, so callers cannot tell "no support" from "nothing read".
        /// </summary>
        virtual public void GetInstanteneousValues(ref Energy_Meter_Quality quality, IClient_Serial_Port_Interface communicationPort)
        {

        }

        public abstract void ReReadParameter(ref Energy_Meter_Parameter meterParameter, bool closeCommunicationAfterSession, IClient_Serial_Port_Interface communicationPort);
        public abstract void Return_Profiles_Load_Container(ref Energy_Meter_Profiles_Load_Container profilesContainer, DateTime dateStart, DateTime dateEnd, bool closeCommunicationAfterSession, IClient_Serial_Port_Interface communicationPort);
        /// <summary>
        /// Like GetInstanteneousValues, this default does nothing, so ProfilesContainer comes back
        /// unchanged unless a driver overrides it.
        /// </summary>
        virtual public void ReturnCustomProfileLoad(ref Energy_Meter_Profiles_Load_Container ProfilesContainer, DateTime date_start, DateTime date_end, bool CloseCommunicationAfterSession, IClient_Serial_Port_Interface communication_port)
        {

        }


        public abstract void Return_Energy_Meter_Drums_Container(ref Energy_Meter_Drums_Container drumsContainer, enum_Energy_Meter_Drum_Type drumType, DateTime dateStart, DateTime dateEnd, bool closeCommunicationAfterSession, IClient_Serial_Port_Interface communicationPort);
        public abstract void ReadCurrentEnergy_Meter_Drums(ref Energy_Meter_Drums_Container drumsContainer, bool closeCommunicationAfterSession, IClient_Serial_Port_Interface communicationPort);
        public abstract void Return_Energy_Meter_Profiles_events(ref Energy_Meter_Profile_Events_State logBook, DateTime dateStart, DateTime dateEnd, bool closeCommunicationAfterSession, IClient_Serial_Port_Interface communicationPort);
        public abstract bool CorrectMeterTime(int timeInterval, bool closeCommunicationAfterSession, IClient_Serial_Port_Interface communicationPort);
        /// <summary>
        /// relativeMeterClockDisplacement is ref, letting the implementation report a value back to
        /// the caller in addition to the bool result.
        /// </summary>
        public abstract bool SetMeterDateTime(ref int relativeMeterClockDisplacement, bool closeCommunicationAfterSession, IClient_Serial_Port_Interface communicationPort);
        public abstract void CloseMeterSession();
        public abstract void SetMeterNotifyObject(Energy_Meter_Notify_object obj);

        /// <summary>
        /// Takes an int rather than the enum so raw stored values can be passed directly; the cast
        /// never fails, and values outside the listed cases fall through to the numeric fallback
        /// below.
        /// </summary>
        static public string MeterTypeToString(int mt)
        {
            // Each display string here must match the corresponding case in StringToMeterType
            // exactly, otherwise converting a type to text and back no longer returns the same
            // type.
            switch ((enum_Energy_Meter_Type)mt)
            {
                case enum_Energy_Meter_Type.ABB:  return "АВВ";
                    case enum_Energy_Meter_Type.ABB_A1800:   return "АВВ А1800";
                    case enum_Energy_Meter_Type.ABB_Euro:   return "АВВ ЕВРО";
                    case enum_Energy_Meter_Type.CE6850M:   return "СЕ 6850";
                    case enum_Energy_Meter_Type.EPQS:  return "EPQS";
                    case enum_Energy_Meter_Type.Landis_Gyr:   return "Landis+Gyr";
                    case enum_Energy_Meter_Type.Mercury:   return "Меркурий";
                    case enum_Energy_Meter_Type.NES_04:   return "НЭС";
                    case enum_Energy_Meter_Type.SET_4TM:   return "СЭТ4ТМ";
                    case enum_Energy_Meter_Type.SL7000:   return "SL7000";
                    case enum_Energy_Meter_Type.STS5606:   return "CTC5606";
                    case enum_Energy_Meter_Type.ABB_Alfa_Plus: return "АВВ Альфа Плюс";
                    case enum_Energy_Meter_Type.RiM: return "РиМ";
                    case enum_Energy_Meter_Type.Milur: return "Милур";
                    case enum_Energy_Meter_Type.Proton: return "Протон";
                    case enum_Energy_Meter_Type.Mirtek: return "Миртек";
                    case enum_Energy_Meter_Type.Mir: return "Мир C04,C05,C07";
                    case enum_Energy_Meter_Type.MirC010203: return "Мир C01,C02,C03";
                    case enum_Energy_Meter_Type.Matrix: return "МАТРИЦА";
                    case enum_Energy_Meter_Type.Matrix7E: return "МАТРИЦА ЭКСТРА";
                    case enum_Energy_Meter_Type.TeamRBinomIec104: return "БИНОМ IEC104";
                    case enum_Energy_Meter_Type.TeamRBinomModbus: return "БИНОМ MODBUS";
                    case enum_Energy_Meter_Type.Fobos: return "Фобос";
            }
            // Unknown values are shown as their decimal number, for example 999 gives "999", and
            // that text maps back to the default type in StringToMeterType.
            return mt.ToString();
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so extra spaces or different letter case fall to
        /// the default below.
        /// </summary>
        static public enum_Energy_Meter_Type StringToMeterType(string str)
        {
            // A null str matches no case and ends up at the default return instead of throwing.
            switch (str)
            {
                case "АВВ": return enum_Energy_Meter_Type.ABB;
                    case "АВВ А1800": return  enum_Energy_Meter_Type.ABB_A1800;
                    case "АВВ ЕВРО":  return enum_Energy_Meter_Type.ABB_Euro;
                    case "СЕ 6850":  return enum_Energy_Meter_Type.CE6850M;
                    case "EPQS":  return enum_Energy_Meter_Type.EPQS;
                    case "Landis+Gyr":  return enum_Energy_Meter_Type.Landis_Gyr;
                    case "Меркурий":  return enum_Energy_Meter_Type.Mercury;
                    case "НЭС": return enum_Energy_Meter_Type.NES_04;
                    case "СЭТ4ТМ":  return enum_Energy_Meter_Type.SET_4TM;
                    case "SL7000":  return enum_Energy_Meter_Type.SL7000;
                    case "CTC5606":  return enum_Energy_Meter_Type.STS5606;
                    case "АВВ Альфа Плюс":  return enum_Energy_Meter_Type.ABB_Alfa_Plus;
                    case "РиМ":  return enum_Energy_Meter_Type.RiM;
                    case "Милур":  return  enum_Energy_Meter_Type.Milur;
                    case "Протон":  return  enum_Energy_Meter_Type.Proton;
                    case "Миртек":  return  enum_Energy_Meter_Type.Mirtek;
                    case "Мир C04,C05,C07":  return enum_Energy_Meter_Type.Mir;
                    case "Мир C01,C02,C03":  return enum_Energy_Meter_Type.MirC010203;
                    case "МАТРИЦА":  return enum_Energy_Meter_Type.Matrix;
                    case "МАТРИЦА ЭКСТРА": return enum_Energy_Meter_Type.Matrix7E;
                    case "БИНОМ IEC104": return enum_Energy_Meter_Type.TeamRBinomIec104;
                    case "БИНОМ MODBUS": return enum_Energy_Meter_Type.TeamRBinomModbus;
                    case "Фобос": return enum_Energy_Meter_Type.Fobos;

            }
            // Unrecognised text silently becomes default(enum_Energy_Meter_Type), the member with
            // numeric value zero, so callers cannot tell a bad name from a real zero-valued type.
            return default(enum_Energy_Meter_Type);
        }

        /// <summary>
        /// With WithDefDim true the full enum text is returned; with false everything from the last
        /// comma onward is cut off.
        /// </summary>
        static public string ChannelTypeToString(enum_Energy_Meter_ChannelType Ch, bool WithDefDim)
        {
            string Result = "";
            Result = SettingsAttribute.EnumToStr(Ch);
            // проверим существование символа (запятые в именах каналов - неприятность)
            if (WithDefDim == false)
            {
                // LastIndexOf keeps earlier commas, so "A, B, C" becomes "A, B" rather than "A".
                int tmp = Result.LastIndexOf(',');
                // The check is greater than zero, not zero or more: text with no comma (index -1)
                // and text whose only comma is at index 0 are both returned whole.
                if (tmp > 0)
                {
                    Result = Result.Substring(0, tmp);
                    return Result;
                }
            }
            return Result;
        }
    }

}
