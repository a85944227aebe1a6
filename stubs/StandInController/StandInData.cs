// Part of the stand-in for a TK-16L controller (see Program.cs): the data file data.xml in the
// state folder, from which the modules answer the read jobs (meter readings, journals, device
// states), and into which the command jobs add their commands. It is the XmlSerializer form of
// StandInData below, with the project's own types inside:
//
// <StandInData>
//   <Kernel>                                   the kernel account (null module, type 0)
//     <Journal><EventJournal .../></Journal>    controller journal (TK_16L.Kernel.EventJournal; a subclass
//                                               is named by xsi:type, e.g. EventJournalCorrectTimeDevice)
//     <TimeSource SourceType= LinkState= LastSet= LastClockOffset= />   time-source state
//   </Kernel>
//   <EnergyMeters>                             Energy module (0x0C0A), per meter factory number
//     <EnergyMeter Serial="12345678">
//       <Profiles><Profile Period="1800" Start="...">   load profile: one value per Period seconds from
//         <Channels><ProfileChannelValues/>...       Start (1800 = the main 30-minute profile)
//       <Drums><Energy_Meter_Drums_Container/>...   month and day registers (DrumType)
//       <Events/>                               the meter's event journal (Energy_Meter_Profile_Events_State)
//       <Sessions><EnergyMeterSessionEvent/>... the link history (session journal)
//   <EnergyPowerStores/> <EnergyTariffStores/> <EnergyCommandStores/>   Mercury stores, by MeterSerial
//   <Plc>                                      PLC module (0x0C14), by MeterSerial (WorkStores by M225ID)
//     <MeterStates/> <PowerStores/> <Drums/> <TariffStores/> <WorkStores/> <Profiles/> <Events/> <CommandStores/>
//   <TMDA><DeviceState DeviceID="..."><State/></DeviceState></TMDA>     poll state per device (StateTMDA)
//   <PIKA16><DeviceState DeviceID="..."><State/></DeviceState></PIKA16> (StatePIKA16)
//   <UK/>                                      poll state of the UK, one device (StateUK)
// </StandInData>
// Where two of these types share a name, the later one's list items are written under its full
// name (e.g. DM_PIKA16_Protocol_ValueTS). sample-state/ holds a filled example.
//
// The PLC topology is the file plc-topology.xml beside it, served as it stands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.M225;
using Quarerio.Protocols.TK16LEnergy;

namespace StandInController
{
    public class StandInData
    {
        public const string FileName = "data.xml";

        public KernelData Kernel = new KernelData();

        [XmlArrayItem("EnergyMeter")]
        public List<EnergyMeterData> EnergyMeters = new List<EnergyMeterData>();

        public List<ConsumerPowerManagementStore> EnergyPowerStores = new List<ConsumerPowerManagementStore>();
        public List<ConsumerMeterTariffStore> EnergyTariffStores = new List<ConsumerMeterTariffStore>();
        public List<ConsumerMeterDirectCommandsStore> EnergyCommandStores = new List<ConsumerMeterDirectCommandsStore>();

        public PlcData Plc = new PlcData();

        [XmlArrayItem("DeviceState")]
        public List<TMDAState> TMDA = new List<TMDAState>();

        [XmlArrayItem("DeviceState")]
        public List<PIKA16State> PIKA16 = new List<PIKA16State>();

        public Quarerio.DM.UK.StateUK UK;

        public EnergyMeterData FindEnergyMeter(string serial)
        {
            return EnergyMeters.FirstOrDefault(m => m.Serial == serial);
        }

        #region File

        private static XmlSerializer _serializer;

        /// <summary>
        /// The serializer knows every subclass the stores and journals may hold.
        /// </summary>
        private static XmlSerializer Serializer
        {
            get
            {
                if (_serializer == null)
                {
                    Type[] bases = { typeof(ConsumerMeterCommand), typeof(Quarerio.TK_16L.Kernel.EventJournal), typeof(Event_struct), typeof(ConsumerMeterEventRecord) };
                    Type[] extraTypes = bases.SelectMany(b => b.Assembly.GetTypes().Where(t => t != b && b.IsAssignableFrom(t) && !t.IsAbstract && t.IsPublic))
                        .ToArray();
                    // the modules' types share names (StateLink, ValueTS, ProfileFlags...): the first
                    // met keeps its name, the others are written under their full names
                    XmlAttributeOverrides overrides = new XmlAttributeOverrides();
                    List<Type> types = new List<Type>();
                    CollectTypes(typeof(StandInData), types);
                    foreach (Type type in extraTypes)
                        CollectTypes(type, types);
                    foreach (IGrouping<string, Type> same in types.GroupBy(t => t.Name).Where(g => g.Count() > 1))
                        foreach (Type type in same.Skip(1))
                            overrides.Add(type, new XmlAttributes { XmlType = new XmlTypeAttribute(type.FullName.Replace("Quarerio.", "").Replace('.', '_').Replace('+', '_')) });
                    _serializer = new XmlSerializer(typeof(StandInData), overrides, extraTypes, null, null);
                }
                return _serializer;
            }
        }

        private static void CollectTypes(Type type, List<Type> types)
        {
            if (type.IsArray)
            {
                CollectTypes(type.GetElementType(), types);
                return;
            }
            if (type.IsGenericType)
            {
                foreach (Type argument in type.GetGenericArguments())
                    CollectTypes(argument, types);
                if (type.GetGenericTypeDefinition() == typeof(Nullable<>) || type.GetGenericTypeDefinition() == typeof(List<>))
                    return;
            }
            if (type.IsPrimitive || type == typeof(string) || type == typeof(DateTime) || type == typeof(decimal) || types.Contains(type))
                return;
            types.Add(type);
            if (type.IsEnum)
                return;
            if (type.BaseType != null)
                CollectTypes(type.BaseType, types);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                CollectTypes(field.FieldType, types);
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                    CollectTypes(property.PropertyType, types);
        }

        public static StandInData Load(State state)
        {
            string path = state.PathOf(FileName);
            if (!File.Exists(path))
                return new StandInData();
            using (FileStream stream = File.OpenRead(path))
                return (StandInData)Serializer.Deserialize(stream);
        }

        public void Save(State state)
        {
            string path = state.PathOf(FileName);
            using (FileStream stream = File.Create(path))
                Serializer.Serialize(stream, this);
        }

        #endregion
    }

    public class KernelData
    {
        public List<Quarerio.TK_16L.Kernel.EventJournal> Journal = new List<Quarerio.TK_16L.Kernel.EventJournal>();
        public TimeSourceData TimeSource = new TimeSourceData();
    }

    public class TimeSourceData
    {
        [XmlAttribute]
        public TimeSyncType SourceType;
        [XmlAttribute]
        public TimeSyncLinkState LinkState;
        [XmlAttribute]
        public DateTime LastSet = DateTime.MinValue;
        [XmlAttribute]
        public double LastClockOffset;
    }

    public class EnergyMeterData
    {
        [XmlAttribute]
        public string Serial = string.Empty;
        public List<ProfileData> Profiles = new List<ProfileData>();
        public List<Energy_Meter_Drums_Container> Drums = new List<Energy_Meter_Drums_Container>();
        public Energy_Meter_Profile_Events_State Events = new Energy_Meter_Profile_Events_State();
        public List<EnergyMeterSessionEvent> Sessions = new List<EnergyMeterSessionEvent>();
    }

    [XmlType("Profile")]
    public class ProfileData
    {
        /// <summary>
        /// Seconds between two values; 1800 is the main 30-minute profile.
        /// </summary>
        [XmlAttribute]
        public ushort Period = 1800;
        /// <summary>
        /// Time of the first value.
        /// </summary>
        [XmlAttribute]
        public DateTime Start;
        public List<ProfileChannelValues> Channels = new List<ProfileChannelValues>();
    }

    public class PlcData
    {
        public List<ConsumerMeterCurrentState> MeterStates = new List<ConsumerMeterCurrentState>();
        public List<ConsumerPowerManagementStore> PowerStores = new List<ConsumerPowerManagementStore>();
        public List<ConsumerMeterDrumsContainer> Drums = new List<ConsumerMeterDrumsContainer>();
        public List<ConsumerMeterTariffStore> TariffStores = new List<ConsumerMeterTariffStore>();
        public List<M225JournalWork> WorkStores = new List<M225JournalWork>();
        public List<ConsumerMeterProfile> Profiles = new List<ConsumerMeterProfile>();
        public List<ConsumerMeterEventBook> Events = new List<ConsumerMeterEventBook>();
        public List<ConsumerMeterDirectCommandsStore> CommandStores = new List<ConsumerMeterDirectCommandsStore>();
    }

    public class TMDAState
    {
        [XmlAttribute]
        public string DeviceID = string.Empty;
        public Quarerio.DM.TMDA.Protocol.StateTMDA State;
    }

    public class PIKA16State
    {
        [XmlAttribute]
        public string DeviceID = string.Empty;
        public Quarerio.DM.PIKA16.Protocol.StatePIKA16 State;
    }
}
