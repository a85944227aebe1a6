/*
 * Builds and prints in-memory collections of meter readings. The AddDrumValue, AddProfileValue,
 * AddQualityValue and AddMeterEvent families each take a list owned by the caller. In that list
 * they find or create a container for the meter, then a nested entry by timestamp or calendar day,
 * then a channel or parameter slot, and write into it. The Fill methods walk a time range on
 * period-aligned slots and feed each slot to the matching Add method, while SetDateTimePeriod
 * supplies the slot alignment for profiles. The *ToStr methods turn the same structures into log
 * text and share IfContinue, so a list longer than 100 items shows only its first and last 50
 * around an ellipsis. The remaining helpers cover XML serialization through a serializer cache,
 * 7-bit parity on byte buffers, drum-type detection at midnight, enum attribute lookup, a
 * poll-timing correction and character filtering.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using DataCollect.Public.Serialization;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;


namespace DataCollect.Public
{
    public static class Common
    {
        /// <summary>
        /// Threshold used by IfContinue: lists longer than this are cut down to their first and
        /// last half of it, 50 items each.
        /// </summary>
        private const int _maxCountList = 100;

        #region конвертер сериализации

        /// <summary>
        /// Shorthand for Serialize with no extra types.
        /// </summary>
        public static string Serialize<T>(T objectValue)
        {
            return Serialize<T>(objectValue, null);
        }

        /// <summary>
        /// Returns the XML text of objectValue, or an empty string when it is null; extraTypes goes
        /// to the serializer cache together with typeof(T), so further types that appear at runtime
        /// can be listed there.
        /// </summary>
        public static string Serialize<T>(T objectValue, Type[] extraTypes)
        {
            System.IO.MemoryStream ms;
            XmlWriter xwriter;
            if (objectValue == null)
                return string.Empty;

            // The serializer is taken from the shared cache instead of being built on every call.
            XmlSerializer s = XmlSerializerCache.This.GetSerializer(typeof (T), extraTypes);
            ms = new MemoryStream();
            xwriter = XmlWriter.Create(ms);
            s.Serialize(xwriter, objectValue);

            using (StreamReader sr = new StreamReader(ms, Encoding.UTF8))
            {
                // Writing leaves the stream positioned after the written data, so it is rewound
                // before ReadToEnd reads the document back as UTF-8 text.
                sr.BaseStream.Seek(0, SeekOrigin.Begin);
                string res = sr.ReadToEnd();
                return res;
            }
        }

        public static T Deserialize<T>(string stringValue)
        {
            return Deserialize<T>(stringValue, null);
        }

        /// <summary>
        /// Inverse of Serialize: a null or empty string yields default(T), which is null for
        /// reference types, without any parsing; otherwise the text is encoded to UTF-8 bytes so
        /// XmlReader can read it from a stream.
        /// </summary>
        public static T Deserialize<T>(string stringValue, Type[] extraTypes)
        {
            if (string.IsNullOrEmpty(stringValue))
                return default(T);

            XmlSerializer s = XmlSerializerCache.This.GetSerializer(typeof (T), extraTypes);
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(stringValue));

            using (XmlReader xreader = XmlReader.Create(ms))
            {
                return (T) s.Deserialize(xreader);
            }
        }
        #endregion

        #region Конвертация списка профилей в строку

        /// <summary>
        /// Prints "[n] " followed by each profile, separated by "; ", with the middle of lists over
        /// 100 items replaced by " ... "; a null array gives an empty string.
        /// </summary>
        public static string MeterProfileListToStr<T>(ConsumerMeterProfile<T>[] meterProfileList) where T : IComparable
        {
            if (meterProfileList == null)
                return string.Empty;

            string res = string.Format("[{0}] ", meterProfileList.Length);
            for (int i = 0; i < meterProfileList.Length; i++)
            {
                // IfContinue both decides whether item i is skipped and appends the separator or
                // ellipsis to res, so it has to run before the item's own text is added.
                if (IfContinue(i, meterProfileList.Length, ref res))
                    continue;

                res += MeterProfileToStr(meterProfileList[i]);
            }

            return res;
        }

        public static string MeterProfileToStr<T>(ConsumerMeterProfile<T> meterProfile) where T : IComparable
        {
            if (meterProfile == null)
                return string.Empty;

            // ProfileDayListToStr prints the days in the short form, which lists only slots that
            // hold a recorded flag.
            return string.Format("MeterID={0}, PeriodIntegration={1}, ArrayDayValues=({2})",
                                 meterProfile.MeterID, meterProfile.PeriodIntegration_s,
                                 ProfileDayListToStr(meterProfile.ArrayDayValues));
        }

        #endregion

        #region Конвертация списка барабанов в строку

        /// <summary>
        /// Shared abbreviation rule for the list printers; returns true when the caller should skip
        /// item index. When count exceeds 100, indices 50 through count-51 are skipped. Example
        /// with count 150: items 0–49 print, items 50–99 are replaced by a single " ... ", and
        /// items 100–149 print again. Every printed item except index 0 is preceded by "; ", so the
        /// join after the ellipsis reads " ... ; ".
        /// </summary>
        public static bool IfContinue(int index, int count, ref string result)
        {
            if (count > _maxCountList && index >= _maxCountList/2 && index < count - _maxCountList/2)
            {
                // Only the first hidden index writes the ellipsis, so it appears once however many
                // items are hidden.
                if (index == _maxCountList/2)
                    result += " ... ";

                return true;
            }

            if (index > 0)
                result += "; ";

            return false;
        }

        /// <summary>
        /// Same "[n] " plus abbreviated layout as MeterProfileListToStr, applied to drum
        /// containers.
        /// </summary>
        public static string MeterDrumsListToStr<T>(ConsumerMeterDrumsContainer<T>[] meterDrumsList) where T : IComparable
        {
            if (meterDrumsList == null)
                return string.Empty;

            string res = string.Format("[{0}] ", meterDrumsList.Length);
            for (int i = 0; i < meterDrumsList.Length; i++)
            {
                if (IfContinue(i, meterDrumsList.Length, ref res))
                    continue;

                res += MeterDrumsToStr(meterDrumsList[i]);
            }

            return res;
        }

        public static string MeterDrumsToStr<T>(ConsumerMeterDrumsContainer<T> meterDrums) where T : IComparable
        {
            if (meterDrums == null)
                return string.Empty;

            // The drum list is printed through DrumsValueListToStr, which in turn prints each
            // drum's channels.
            return string.Format("MeterID={0}, DrumsArray=({1})", meterDrums.MeterID, DrumsValueListToStr(meterDrums.DrumsArray));
        }

        #endregion

        #region Конвертация мгновенных показателей качества в строку

        public static string MeterQualityListToStr<T>(ConsumerMeterQualityProfile<T>[] meterQualityList) where T : IComparable
        {
            // Per-item text comes from MeterQualityToStr; the surrounding list layout is whatever
            // DataUtils.ObjectArrayToStr produces, not the IfContinue format.
            return DataUtils.ObjectArrayToStr(meterQualityList, MeterQualityToStr<T>);
        }

        public static string MeterQualityToStr<T>(ConsumerMeterQualityProfile<T> meterQuality) where T : IComparable
        {
            if (meterQuality == null)
                return string.Empty;

            return string.Format("MeterId={0}, QualityProfile=({1})", meterQuality.MeterId, EnergyMeterQualityListToStr(meterQuality.QualityProfile));
        }

        /// <summary>
        /// Each quality entry is formatted by EnergyMeterQualityToStr.
        /// </summary>
        public static string EnergyMeterQualityListToStr(List<Energy_Meter_Quality> energyMeterQuality)
        {
            return DataUtils.ObjectListToStr(energyMeterQuality, EnergyMeterQualityToStr);
        }

        /// <summary>
        /// Same abbreviated layout as the other list printers, for per-meter event stores.
        /// </summary>
        public static string MeterEventsStoreListToStr<T>(MeterEventsStore<T>[] eventList) where T : IComparable
        {
            if (eventList == null)
                return string.Empty;

            string res = string.Format("[{0}] ", eventList.Length);
            for (int i = 0; i < eventList.Length; i++)
            {
                if (IfContinue(i, eventList.Length, ref res))
                    continue;

                res += MeterEventsStoreToStr(eventList[i]);
            }

            return res;
        }

        public static string MeterEventsStoreToStr<T>(MeterEventsStore<T> meterEventsStore) where T : IComparable
        {
            if (meterEventsStore == null)
                return string.Empty;

            return string.Format("MeterID={0}, Events=({1})", meterEventsStore.MeterID, MeterEventListToStr(meterEventsStore.Events));
        }

        /// <summary>
        /// Each event prints as its date, its event type immediately followed by the meter-specific
        /// code, and then Info, ending in ';'.
        /// </summary>
        public static string MeterEventListToStr(List<EventJournalMeter> eventList)
        {
            if (eventList == null)
                return string.Empty;

            string res = string.Format("[{0}] ", eventList.Count);
            for (int i = 0; i < eventList.Count; i++)
            {
                if (IfContinue(i, eventList.Count, ref res))
                    continue;

                res += string.Format("{0} {1}{2} {3};", DataUtils.DateTimeToStr(eventList[i].DateTime), DataUtils.EnumToStr(eventList[i].EventType),
                                              eventList[i].MeterSpecificEventCode, eventList[i].Info);
            }

            return res;
        }

        //Добавить событие счётчика потребителя
        public static void AddMeterEvent<T>(T meterID, DateTime dateTime, enum_Energy_Meter_Event_Code eventType, long meterCode, List<MeterEventsStore<T>> meterEvents) where T : IComparable
        {
            // Records the event with an empty Info string, so it counts as a duplicate only of
            // stored events whose Info is also empty.
            AddMeterEvent(meterID, dateTime, eventType, meterCode, string.Empty, meterEvents);
        }

        //Добавить событие счётчика потребителя
        public static void AddMeterEvent<T>(T meterID, DateTime dateTime, enum_Energy_Meter_Event_Code eventType, long meterCode, string info, List<MeterEventsStore<T>> meterEvents) where T : IComparable
        {
            // Finds the store for this meter: two null ids match each other, otherwise CompareTo
            // must return 0, and the first match in list order is used.
            MeterEventsStore<T> meterEventsStore = null;
            for (int i = 0; i < meterEvents.Count; i++)
            {
                if ((meterEvents[i].MeterID == null && meterID == null) || (meterEvents[i].MeterID != null && meterEvents[i].MeterID.CompareTo(meterID) == 0))
                {
                    meterEventsStore = meterEvents[i];
                    break;
                }
            }

            // A meter seen for the first time gets a new store appended to the caller's list, so
            // that list is changed in place.
            if (meterEventsStore == null)
            {
                meterEventsStore = new MeterEventsStore<T>
                {
                    MeterID = meterID
                };
                meterEvents.Add(meterEventsStore);
            }

            //Проверяем наличие дубликата!!! С таким временем с таким типом ивента с таким кодом и такими параметрами
            bool isDouble = false;
            for (int i = 0; i < meterEventsStore.Events.Count; i++)
            {
                if (meterEventsStore.Events[i].DateTime == dateTime && meterEventsStore.Events[i].EventType == eventType &&
                    meterEventsStore.Events[i].MeterSpecificEventCode == meterCode && meterEventsStore.Events[i].Info == info)
                {
                    isDouble = true; 
                    break;
                }
            }

            // An event equal in time, type, code and Info to a stored one is dropped, so reading
            // the same journal twice leaves a single entry.
            if (!isDouble)
            {
                EventJournalMeter eventMeter = new EventJournalMeter { DateTime = dateTime, EventType = eventType, MeterSpecificEventCode = meterCode, Info = info };
                meterEventsStore.Events.Add(eventMeter);
            }
        }
        #endregion

        #region Вспомагательные функции создания профилей, барабанов и качества

        /// <summary>
        /// Default overload: meter-specific channel 0, flag OK and no replacement, so a channel
        /// that already holds a value for this date and drum type keeps it.
        /// </summary>
        public static void AddDrumValue<T>(T meterID, DateTime dateTime, EConsumerMeterDrumType drumType, enum_Energy_Meter_ChannelType channelType, double value, List<ConsumerMeterDrumsContainer<T>> meterDrums) where T : IComparable
        {
            AddDrumValue(meterID, dateTime, drumType, channelType, 0, ValueFlag.OK, value, meterDrums);
        }

        public static void AddDrumValue<T>(T meterID, DateTime dateTime, EConsumerMeterDrumType drumType, enum_Energy_Meter_ChannelType channelType, ushort meterSpecificChannel, ValueFlag valueFlag, double value, List<ConsumerMeterDrumsContainer<T>> meterDrums) where T : IComparable
        {
            AddDrumValue(meterID, dateTime, drumType, channelType, meterSpecificChannel, valueFlag, value, false, meterDrums);
        }

        /// <summary>
        /// Walks three levels: a container per meter, created if absent; a drum per exact DateCheck
        /// and drum type; and a channel per channel type and meter-specific channel. A new channel
        /// always receives value and valueFlag, while an existing one receives them only when
        /// replaceValue is true.
        /// </summary>
        public static void AddDrumValue<T>(T meterID, DateTime dateTime, EConsumerMeterDrumType drumType, enum_Energy_Meter_ChannelType channelType, ushort meterSpecificChannel, ValueFlag valueFlag, double value, bool replaceValue, List<ConsumerMeterDrumsContainer<T>> meterDrums) where T : IComparable
        {
            ConsumerMeterDrumsContainer<T> drumsContainer = null;
            for (int i = 0; i < meterDrums.Count; i++)
            {
                if ((meterDrums[i].MeterID == null && meterID == null) || (meterDrums[i].MeterID != null && meterDrums[i].MeterID.CompareTo(meterID) == 0))
                {
                    drumsContainer = meterDrums[i];
                    break;
                }
            }

            if (drumsContainer == null)
            {
                drumsContainer = new ConsumerMeterDrumsContainer<T> { MeterID = meterID };
                meterDrums.Add(drumsContainer);
            }

            ConsumerMeterDrum drum = null;
            for (int i = 0; i < drumsContainer.DrumsArray.Count; i++)
            {
                // Drums are keyed by timestamp and drum type together, so one time with two drum
                // types produces two separate drums.
                if (drumsContainer.DrumsArray[i].DateCheck == dateTime && drumsContainer.DrumsArray[i].DrumType == drumType)
                {
                    drum = drumsContainer.DrumsArray[i];
                    break;
                }
            }

            if (drum == null)
            {
                drum = new ConsumerMeterDrum { DateCheck = dateTime, DrumType = drumType };
                drumsContainer.DrumsArray.Add(drum);
            }

            if (replaceValue)
                drum.DrumType = drumType;

            ConsumerMeterDrumChannel drumChannel = null;
            for (int i = 0; i < drum.DataByChannels.Count; i++)
            {
                if (drum.DataByChannels[i].DrumChType == channelType && drum.DataByChannels[i].MeterSpecificChannel == meterSpecificChannel)
                {
                    drumChannel = drum.DataByChannels[i];
                    break;
                }
            }

            if (drumChannel == null)
            {
                drumChannel = new ConsumerMeterDrumChannel
                {
                    DrumChType = channelType,
                    MeterSpecificChannel = meterSpecificChannel
                };
                drum.DataByChannels.Add(drumChannel);
            }
            else if (!replaceValue)
            {
                // Without replaceValue the first value stored for a channel is kept and later ones
                // are discarded, flag included.
                return;
            }

            drumChannel.DrumValue = value;
            drumChannel.DrumFlag = valueFlag;
        }

        /// <summary>
        /// Adds the same value at every period-aligned time in [beginTime, endTime] through the
        /// non-replacing AddDrumValue, so slots that already hold a value keep it. period is in
        /// seconds, and 0 returns without changes.
        /// </summary>
        public static void FillDrumsValues<T>(T meterID, DateTime beginTime, DateTime endTime, int period, EConsumerMeterDrumType drumType, enum_Energy_Meter_ChannelType channelType, ushort meterSpecificChannel, ValueFlag valueFlag, double value, List<ConsumerMeterDrumsContainer<T>> meterDrums) where T : IComparable
        {
            if (period == 0)
                return;

            // The integer division floors beginTime's seconds since midnight to a whole number of
            // periods. Example with period 1800 and beginTime 10:17: 37020 / 1800 = 20, and 20 ×
            // 1800 = 36000, so the walk starts at 10:00.
            int startIndex = (int)(beginTime - beginTime.Date).TotalSeconds / period;
            startIndex *= period;

            for (DateTime curDateTime = beginTime.Date.AddSeconds(startIndex); curDateTime <= endTime; curDateTime = curDateTime.AddSeconds(period))
            {
                // The first aligned slot can fall before beginTime, like 10:00 in the example, and
                // is skipped, so filling starts at 10:30.
                if (curDateTime >= beginTime)
                    AddDrumValue(meterID, curDateTime, drumType, channelType, meterSpecificChannel, valueFlag, value, meterDrums);
            }
        }

        // Добавить значение в профиль мощности
        public static void AddProfileValue<T>(T meterID, int period, DateTime dateTime, enum_Energy_Meter_ChannelType channelType, double value, List<ConsumerMeterProfile<T>> meterProfiles) where T : IComparable
        {
            // This overload and the next two all pass addValue true, so repeated calls for one
            // slot add up instead of overwriting.
            AddProfileValue(meterID, period, dateTime, channelType, 0, ValueFlag.OK, value, true, meterProfiles);
        }       

        // Добавить значение в профиль мощности
        public static void AddProfileValue<T>(T meterID, int period, DateTime dateTime, enum_Energy_Meter_ChannelType channelType, ValueFlag valueFlag, double value, List<ConsumerMeterProfile<T>> meterProfiles) where T : IComparable
        {
            AddProfileValue(meterID, period, dateTime, channelType, 0, valueFlag, value, true, meterProfiles);
        }

        // Добавить значение в профиль мощности
        public static void AddProfileValue<T>(T meterID, int period, DateTime dateTime, enum_Energy_Meter_ChannelType channelType, ushort meterSpecificChannel, ValueFlag valueFlag, double value, List<ConsumerMeterProfile<T>> meterProfiles) where T : IComparable
        {
            AddProfileValue(meterID, period, dateTime, channelType, meterSpecificChannel, valueFlag, value, true, meterProfiles);
        }

        // Добавить значение в профиль мощности
        public static void AddProfileValue<T>(T meterID, int period, DateTime dateTime, enum_Energy_Meter_ChannelType channelType, ushort meterSpecificChannel, ValueFlag valueFlag, double value, bool addValue, List<ConsumerMeterProfile<T>> meterProfiles) where T : IComparable
        {
            // Profiles are keyed by meter id and integration period together, so one meter can
            // hold separate profiles for, for example, 1800 s and 3600 s data.
            ConsumerMeterProfile<T> meterProfile = null;
            for (int i = 0; i < meterProfiles.Count; i++)
            {
                if (((meterProfiles[i].MeterID == null && meterID == null) || (meterProfiles[i].MeterID != null && meterProfiles[i].MeterID.CompareTo(meterID) == 0)) &&
                    meterProfiles[i].PeriodIntegration_s == period)
                {
                    meterProfile = meterProfiles[i];
                    break;
                }
            }

            if (meterProfile == null)
            {
                meterProfile = new ConsumerMeterProfile<T> { MeterID = meterID, PeriodIntegration_s = period };
                meterProfiles.Add(meterProfile);
            }

            ConsumerMeterProfileDay profileDay = null;
            for (int i = 0; i < meterProfile.ArrayDayValues.Count; i++)
            {
                // There is one day entry per calendar date, and the time of day is ignored when
                // matching.
                if (meterProfile.ArrayDayValues[i].ProfileDay.Date == dateTime.Date)
                {
                    profileDay = meterProfile.ArrayDayValues[i];
                    break;
                }
            }

            if (profileDay == null)
            {
                profileDay = new ConsumerMeterProfileDay { ProfileDay = dateTime.Date };
                meterProfile.ArrayDayValues.Add(profileDay);
            }

            ConsumerMeterProfileChannel profileChannel = null;
            for (int i = 0; i < profileDay.ChannelsValues.Count; i++)
            {
                if (profileDay.ChannelsValues[i].ChannelType == channelType && profileDay.ChannelsValues[i].MeterSpecificChannel == meterSpecificChannel)
                {
                    profileChannel = profileDay.ChannelsValues[i];
                    break;
                }
            }

            if (profileChannel == null)
            {
                // A new channel is built with the profile period; the size of its value and flag
                // arrays comes from that constructor.
                profileChannel = new ConsumerMeterProfileChannel(period) {ChannelType = channelType, MeterSpecificChannel = meterSpecificChannel};
                profileDay.ChannelsValues.Add(profileChannel);
            }

            // Приводим datetime к датам, кратным периоду (напрмер 00:00, 30:00 для 30-минутного)
            SetDateTimePeriod(period, ref dateTime);

            // The slot index is the aligned time's seconds since midnight divided by period.
            // Example: with period 1800, 10:17:30 is aligned to 10:00:00, which gives 36000 / 1800
            // = 20.
            int index = (int)((dateTime - dateTime.Date).TotalSeconds / period);
            // An index outside the value array is ignored without an error, so the value is not
            // stored anywhere.
            if (index >= 0 && index < DataUtils.Length(profileChannel.DayValuesDouble))
            {
                if (addValue)
                {
                    // Для тех ситуаций, когда в один канал попадают несколько значений (например, A+ и ~A+)
                    profileChannel.DayValuesDouble[index] += value;
                }
                else
                {
                    profileChannel.DayValuesDouble[index] = value;
                }
            }

            // The flag is written whenever its own array holds the index, whether or not the value
            // was stored, and it is overwritten even when the values are being summed.
            if (index >= 0 && index < DataUtils.Length(profileChannel.DayFlags))
                profileChannel.DayFlags[index] = valueFlag;
        }

        /// <summary>
        /// Same slot walk as FillDrumsValues, but it calls AddProfileValue with addValue false, so
        /// every slot in range is overwritten with value and valueFlag.
        /// </summary>
        public static void FillProfileValues<T>(T meterID, DateTime beginTime, DateTime endTime, int period, enum_Energy_Meter_ChannelType channelType, ushort meterSpecificChannel, ValueFlag valueFlag, double value, List<ConsumerMeterProfile<T>> meterProfiles) where T : IComparable
        {
            // Если period - 0, то получим exception
            if (period == 0)
                return;

            int startIndex = (int)(beginTime-beginTime.Date).TotalSeconds/period;
            startIndex *= period;

            for (DateTime curDateTime = beginTime.Date.AddSeconds(startIndex); curDateTime <= endTime; curDateTime = curDateTime.AddSeconds(period))
            {
                if (curDateTime >= beginTime)
                    AddProfileValue(meterID, period, curDateTime, channelType, meterSpecificChannel, valueFlag, value, false, meterProfiles);
            }
        }    

        // Добавить показатели качества
        public static void AddQualityValue<T>(T meterID, DateTime dateTime, Energy_Meter_Quality.ParamType channelType, float value, List<ConsumerMeterQualityProfile<T>> meterQuality) where T : IComparable
        {
            // The default does not replace, so the first value stored for a parameter at a given
            // time is kept.
            AddQualityValue(meterID, dateTime, channelType, value, false, meterQuality);
        }

        // Добавить показатели качества
        public static void AddQualityValue<T>(T meterID, DateTime dateTime, Energy_Meter_Quality.ParamType channelType, float value, bool replaceValue, List<ConsumerMeterQualityProfile<T>> meterQuality) where T : IComparable
        {
            // Quality profiles are keyed by meter id alone, with the same null-matches-null rule
            // as the other Add methods.
            ConsumerMeterQualityProfile<T> meterQualityProfile = null;
            for (int i = 0; i < meterQuality.Count; i++)
            {
                if ((meterQuality[i].MeterId == null && meterID == null) || (meterQuality[i].MeterId != null && meterQuality[i].MeterId.CompareTo(meterID) == 0))
                {
                    meterQualityProfile = meterQuality[i];
                    break;
                }
            }

            if (meterQualityProfile == null)
            {
                meterQualityProfile = new ConsumerMeterQualityProfile<T> { MeterId = meterID };
                meterQuality.Add(meterQualityProfile);
            }

            Energy_Meter_Quality energyMeterQuality = null;
            for (int i = 0; i < meterQualityProfile.QualityProfile.Count; i++)
            {
                // Entries are matched by exact timestamp, so readings taken a few seconds apart
                // form separate entries.
                if (meterQualityProfile.QualityProfile[i].dt == dateTime)
                {
                    energyMeterQuality = meterQualityProfile.QualityProfile[i];
                    break;
                }
            }

            if (energyMeterQuality == null)
            {
                energyMeterQuality = new Energy_Meter_Quality{dt = dateTime};
                meterQualityProfile.QualityProfile.Add(energyMeterQuality);
            }

            int index = -1;
            // Linear search of the parameter array for channelType; index stays -1 when the
            // parameter is absent.
            for (int i = 0; i < DataUtils.Length(energyMeterQuality.aray); i++)
            {
                if (energyMeterQuality.aray[i].ParameterType == channelType)
                {
                    index = i;
                    break;
                }
            }

            if (index < 0)
            {
                // A missing parameter is appended by growing the array by one and placing a new
                // InstantaneousParameter at the old length.
                index = DataUtils.Length(energyMeterQuality.aray);
                DataUtils.Resize(ref energyMeterQuality.aray, index + 1);
                energyMeterQuality.aray[index] = new InstantaneousParameter { ParameterType = channelType };
            }
            else if (!replaceValue)
            {
                // An existing parameter is left unchanged unless replaceValue is set.
                return;
            }

            energyMeterQuality.aray[index].ParameterValue = value;
        }
        #endregion

        // Расчет времени периода данных
        public static void SetDateTimePeriod(int period, ref DateTime dateTime)
        {
            // Floors dateTime to a whole multiple of period seconds counted from
            // DateTime.MinValue; the cast to long truncates the division. Because MinValue falls
            // at midnight, a period that divides 86400 also lines up with each day's midnight:
            // with period 900, 10:17:30 becomes 10:15:00.
            long totalInteralSeconds = (long)((dateTime - DateTime.MinValue).TotalSeconds / period);
            totalInteralSeconds *= period;

            dateTime = DateTime.MinValue.AddSeconds(totalInteralSeconds);
        }

        #region Конвертации строк

        /// <summary>
        /// Prints controller journal events in the same abbreviated "[n] " layout, showing each
        /// event's date, event type and Info.
        /// </summary>
        public static string EventListToStr(EventJournalUSPD[] eventList)
        {
            if (eventList == null)
                return string.Empty;

            string res = string.Format("[{0}] ", eventList.Length);
            for (int i = 0; i < eventList.Length; i++)
            {
                if (IfContinue(i, eventList.Length, ref res))
                    continue;

                res += string.Format("DateTime={0}, EventType=({1}), Info=({2})", DataUtils.DateTimeToStr(eventList[i].DateTime), DataUtils.EnumToStr(eventList[i].EventType),
                                              eventList[i].Info);
            }

            return res;
        }

        #endregion

        /// <summary>
        /// Clears the top bit of count bytes starting at index. A null buffer is ignored, and the
        /// range has to lie inside data.
        /// </summary>
        public static void ClearParity(byte[] data, int index, int count)
        {
            if (data == null)
                return;

            for (int i = index; i < index + count; i++)
                data[i] = (byte)(data[i] & 0x7F);
        }

        /// <summary>
        /// Recomputes the top bit of each byte in the range so that the whole byte has an even
        /// number of set bits. Example: 0x03 has two low bits set and stays 0x03, while 0x07 has
        /// three and becomes 0x87. A null buffer is ignored.
        /// </summary>
        public static void SetParity(byte[] data, int index, int count)
        {
            if (data == null)
                return;

            for (int i = index; i < index + count; i++)
            {
                int setBitCount = 0;
                // Считаем, сколько бит стоит в младших 7 битах
                for (int j = 0; j < 7; j++)
                {
                    if (DataUtils.IsSetBit(data[i], j))
                        setBitCount++;
                }

                // Обнуляем 8-й бит
                data[i] = (byte) (data[i] & 0x7F);
                // Если нечетное количество бит, выставляем 8-й бит
                if (setBitCount%2 == 1)
                    data[i] = DataUtils.SetBit(data[i], 7);
            }
        }

        // Преобразование технологического параметра в строку
        public static string EnergyMeterQualityToStr(Energy_Meter_Quality energyMeterQuality)
        {
            // Formats one quality entry as its time plus each parameter's type and value; null
            // gives an empty string.
            if (energyMeterQuality == null)
                return string.Empty;

            return string.Format("dt={0}, aray=({1})", DataUtils.DateTimeToStr(energyMeterQuality.dt), DataUtils.ObjectArrayToStr(energyMeterQuality.aray, parameter => string.Format("ParameterType={0}, ParameterValue={1}", DataUtils.EnumToStr(parameter.ParameterType), parameter.ParameterValue)));
        }

        //Перекрытие функции вычисления типа барабана для счётчиков
        public static EConsumerMeterDrumType GetDrumType(DateTime dateTime, EConsumerMeterDrumType drumTypeDefault)
        {
            // With delta 0, only a timestamp at exactly 00:00:00 counts as an automatic read;
            // milliseconds are not checked.
            return GetDrumType(dateTime, drumTypeDefault, 0);
        }

        //Перекрытие функции вычисления типа барабана для счётчиков
        public static EConsumerMeterDrumType GetDrumType(DateTime dateTime, EConsumerMeterDrumType drumTypeDefault, byte delta)
        {
            DateTime drumTime;
            // The aligned drum time is computed but not returned by this overload.
            return GetDrumType(dateTime, drumTypeDefault, delta, out drumTime);
        }

        /// <summary>
        /// Возвращает тип барабана для заданной даты
        /// </summary>
        /// <param name="dateTime"></param>
        /// <param name="drumTypeDefault"></param>
        /// <param name="drumTime">Время начала дня, для которого получен барабан</param>
        /// <returns></returns>
        public static EConsumerMeterDrumType GetDrumType(DateTime dateTime, EConsumerMeterDrumType drumTypeDefault, byte delta, out DateTime drumTime)
        {
            // drumTime stays equal to the input unless the midnight rule applies.
            drumTime = dateTime;

            EConsumerMeterDrumType res = drumTypeDefault;
            // Проверяем, что метка времени пришлась в ноль часов. В этому случае мы считаем
            // показания полученными из автобарабана
            if (dateTime.Hour == 0 && 
                dateTime.Minute == 0 && 
                dateTime.Second >= 0 && dateTime.Second <= delta)
            {
                // Example with delta 5: 00:00:03 gives AutoRead and drumTime 00:00:00, while
                // 00:00:07 gives drumTypeDefault and the original time. The rebuilt DateTime also
                // drops milliseconds.
                res = EConsumerMeterDrumType.AutoRead;
                drumTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0);
            }

            return res;
        }

        /// <summary>
        /// ПОлучить атрибут для переданного значения
        /// </summary>
        /// <typeparam name="T">Тип атрибута</typeparam>
        /// <param name="value">Значение перечисления</param>
        /// <param name="attrubute">найденный атрибут</param>
        /// <returns>найден или нет</returns>
        public static bool GetValueAttrubite<T>(object value, out T attrubute) where T : System.Attribute
        {
            // attrubute stays null when no match is found.
            attrubute = default(T);
            if (value == null)
                return false;

            Type element = value.GetType();
            // For an enum value, each named member is a public static field; the loop returns the
            // first member that carries attribute T and whose field value equals value.
            FieldInfo[] infos = element.GetFields();
            for (int i = 0; i < infos.Length; i++)
            {
                object[] attributes = infos[i].GetCustomAttributes(typeof(T), false);
                // Only the first attribute of type T on a field is considered.
                if (attributes.Length > 0 && attributes[0] is T)
                {
                    object compvalue = infos[i].GetValue(value);
                    if (compvalue != null && compvalue.Equals(value))
                    {
                        attrubute = (T)attributes[0];
                        return true;
                    }
                }
            }
            return false;
        }

        //---------------------------------------------------------------------------------------------------------------
        // Вычисление зсдержки опроса канала по посылкам
        public static int GetShiftTime(TimePollParams firstPoll, TimePollParams secondPoll, out double channelDelay)
        {
            // Unless both polls have a timeout timer, waiting stays 0 and firstPoll's times are
            // used.
            double waiting = 0;
            TimePollParams tpp = firstPoll;
            if (firstPoll.TimeoutAnswer != null && secondPoll.TimeoutAnswer != null)
            {
                // Of the two polls, the one with the shorter elapsed timeout is used.
                if (firstPoll.TimeoutAnswer.ElapsedMilliseconds > secondPoll.TimeoutAnswer.ElapsedMilliseconds)
                    tpp = secondPoll;

                waiting = tpp.TimeoutAnswer.ElapsedMilliseconds / 1000d;
            }
            TimeSpan ts = tpp.Receive.Subtract(tpp.StartPoll);
            // channelDelay is half the chosen wait in seconds.
            channelDelay = waiting / 2;
            // The result is that half-wait minus the Receive − StartPoll span, truncated toward
            // zero. Example: 400 ms elapsed gives 0.2; with Receive 2.5 s before StartPoll the
            // span is −2.5, so the result is (int)2.7 = 2.
            double corrTime = (channelDelay - ts.TotalSeconds);
            return (int)corrTime;
        }

        public static string GetValidString(string str)
        {
            // Default set of allowed punctuation; letters, digits and separator characters are
            // kept in every case.
            return GetValidString(str, "~`!@\"#№$;%^:&?*()_-+=\\/.,<>[]{}\'");
        }

        /// <summary>
        /// Returns a string of the same length in which every character that is not a letter,
        /// digit, Unicode separator or one of validSpecChars becomes '.'. A null validSpecChars
        /// allows no punctuation at all.
        /// </summary>
        public static string GetValidString(string str, string validSpecChars)
        {
            int count = DataUtils.Length(str);
            StringBuilder sb = new StringBuilder(count);
            for (int i = 0; i < count; i++)
            {
                char item = str[i];
                // Tabs and line breaks are control characters, not separators, so "a\tb" becomes
                // "a.b".
                bool isValid = Char.IsLetterOrDigit(item) || Char.IsSeparator(item) || (validSpecChars != null && validSpecChars.IndexOf(item) >= 0);
                if (!isValid)
                    item = '.';
                sb.Append(item);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Prints each drum's date, channel list and drum type in the abbreviated layout.
        /// </summary>
        private static string DrumsValueListToStr(List<ConsumerMeterDrum> drumsValueList)
        {
            if (drumsValueList == null)
                return string.Empty;

            string res = string.Format("[{0}] ", drumsValueList.Count);
            for (int i = 0; i < drumsValueList.Count; i++)
            {
                if (IfContinue(i, drumsValueList.Count, ref res))
                    continue;

                res += string.Format("DateCheck={0}, DataByChannels=({1}), DrumType={2}",
                    DataUtils.DateTimeToStr(drumsValueList[i].DateCheck), DrumsListToStr(drumsValueList[i].DataByChannels), DataUtils.EnumToStr(drumsValueList[i].DrumType));
            }

            return res;
        }

        private static string DrumsListToStr(List<ConsumerMeterDrumChannel> drumsList)
        {
            if (drumsList == null)
                return string.Empty;

            string res = string.Format("[{0}] ", drumsList.Count);
            for (int i = 0; i < drumsList.Count; i++)
            {
                if (IfContinue(i, drumsList.Count, ref res))
                    continue;

                res += string.Format("DrumChType={0}, MeterSpecificChannel={1}, DrumValue={2}, DrumFlag={3}",
                    DataUtils.EnumToStr(drumsList[i].DrumChType), drumsList[i].MeterSpecificChannel, drumsList[i].DrumValue, DataUtils.EnumToStr(drumsList[i].DrumFlag));
            }

            return res;
        }

        private static string ProfileDayListToStr(List<ConsumerMeterProfileDay> profileDayList)
        {
            if (profileDayList == null)
                return string.Empty;

            string res = string.Format("[{0}] ", profileDayList.Count);
            for (int i = 0; i < profileDayList.Count; i++)
            {
                if (IfContinue(i, profileDayList.Count, ref res))
                    continue;

                res += string.Format("ProfileDay={0}, ChannelsValues=({1})",
                    DataUtils.DateTimeToStr(profileDayList[i].ProfileDay), ChannelValueListToStrShort(profileDayList[i].ChannelsValues));
            }

            return res;
        }

        /// <summary>
        /// Long form that lists every value and every flag of each channel, together with its
        /// period.
        /// </summary>
        private static string ChannelValueListToStr(List<ConsumerMeterProfileChannel> channelsValueList)
        {
            if (channelsValueList == null)
                return string.Empty;

            string res = string.Format("[{0}]", channelsValueList.Count);
            for (int i = 0; i < channelsValueList.Count; i++)
            {
                if (IfContinue(i, channelsValueList.Count, ref res))
                    continue;

                res += string.Format("ChannelType={0}, MeterSpecificChannel={1}, DayValuesDouble=({2}), DayFlags=({3}), ChPeriod={4}",
                    DataUtils.EnumToStr(channelsValueList[i].ChannelType), channelsValueList[i].MeterSpecificChannel, ValueListToStr(channelsValueList[i].DayValuesDouble), FlagListToStr(channelsValueList[i].DayFlags), channelsValueList[i].ChPeriod_s);
            }

            return res;
        }

        /// <summary>
        /// Short form: for each channel, prints only the slots whose flag is neither None nor
        /// NotRecordedValue, each as HH:mm=value(flag);.
        /// </summary>
        private static string ChannelValueListToStrShort(List<ConsumerMeterProfileChannel> channelsValueList)
        {
            if (channelsValueList == null)
                return string.Empty;

            string res = string.Format("[{0}]", channelsValueList.Count);
            for (int i = 0; i < channelsValueList.Count; i++)
            {
                if (IfContinue(i, channelsValueList.Count, ref res))
                    continue;

                StringBuilder sb = new StringBuilder();

                TimeSpan ts = new TimeSpan(0, 0, 0);
                // Loops over DayFlags but reads DayValuesDouble with the same j, so the value
                // array must be at least as long as the flag array.
                for (int j = 0; j < channelsValueList[i].DayFlags.Length; j++)
                {
                    if (channelsValueList[i].DayFlags[j] != ValueFlag.None && channelsValueList[i].DayFlags[j] != ValueFlag.NotRecordedValue)
                        sb.AppendFormat(
                            "{0:00}:{1:00}={2}({3});", ts.Hours, ts.Minutes,
                            channelsValueList[i].DayValuesDouble[j], channelsValueList[i].DayFlags[j]);

                    // ts advances by one period for every slot, printed or not, so each label is
                    // the slot's start time: with ChPeriod_s 1800, slot 3 prints as 01:30.
                    ts = ts.Add(new TimeSpan(0, 0, channelsValueList[i].ChPeriod_s));
                }
                res += string.Format("ChannelType={0}, MeterSpecificChannel={1}, Values=({2}), ChPeriod={3}",
                    DataUtils.EnumToStr(channelsValueList[i].ChannelType), channelsValueList[i].MeterSpecificChannel, sb, channelsValueList[i].ChPeriod_s);
            }

            return res;
        }

        /// <summary>
        /// Prints every flag name in the abbreviated layout.
        /// </summary>
        private static string FlagListToStr(ValueFlag[] flagList)
        {
            if (flagList == null)
                return string.Empty;

            string res = string.Format("[{0}] ", flagList.Length);
            for (int i = 0; i < flagList.Length; i++)
            {
                if (IfContinue(i, flagList.Length, ref res))
                    continue;

                res += string.Format("{0}", DataUtils.EnumToStr(flagList[i]));
            }

            return res;
        }

        /// <summary>
        /// Prints every value in the abbreviated layout; the count prefix has no trailing space.
        /// </summary>
        private static string ValueListToStr(double[] valueList)
        {
            if (valueList == null)
                return string.Empty;

            string res = string.Format("[{0}]", valueList.Length);
            for (int i = 0; i < valueList.Length; i++)
            {
                if (IfContinue(i, valueList.Length, ref res))
                    continue;

                res += string.Format("{0}", valueList[i]);
            }

            return res;
        }
    }
}
