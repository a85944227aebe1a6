using System;
using System.Collections.Generic;
using System.Linq;
using Quarerio.Energy.PLC.Common;
using Quarerio.Energy.PLC.M225;
using Quarerio.Energy.PLC.PlcMeter.Commands;

namespace Quarerio.Energy.PLC.PlcMeter
{
    /// <summary>
    /// Класс-обертка для объекта чтения данных из прибора учета по интерфейсу PLC или PLCII
    /// </summary>
    public class PLCIIMETER
    {
        /// <summary>
        /// Счетчик поддерживает работу по протоколу 200-го
        /// </summary>
        private static readonly M203Meter _plcmeterM203 = new M203Meter();

        /// <summary>
        /// Счетчик поддерживает работу по протоколу 230-го
        /// </summary>
        private static readonly M233Meter _plcmeterM233 = new M233Meter();
        /// <summary>
        /// Методы управления и опроса счетчика в автопоиске. При записи вычитываются ответы
        /// </summary>
        public PLCIIMeterCycleCommands CycleCommands;
       /// <summary>
       /// Методы управления и опроса счетчика в Прямом режиме. При записи не вычитываются ответы
       /// </summary>
        public PLCIIMeterDirectCommands DirectCommands;

        /// <summary>
        /// Получить объект управления счетчиком по интерфейсу PLCII
        /// </summary>
        private IPlcMeter _plcmeter;
        /// <summary>
        /// Получить объект управления счетчиком по интерфейсу PLCII
        /// </summary>
        public IPlcMeter MeterInterface { get { return _plcmeter; } }
        private int _childAddr;
        /// <summary>
        /// Сетевой адрес счетчика
        /// </summary>
        public int ChildAddr { get { return _childAddr; } }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="mType">Тип поддерживаемых счетчиком протоколов</param>
        /// <param name="childAddr">Сетевой адрес счетчика</param>
        /// <param name="m225">PLC модем</param>
        public PLCIIMETER(EPLCIIMeterType mType, int childAddr, M225PLCII m225)
        {
            _childAddr = childAddr;
            // Both command sets share the same static protocol object, which also becomes
            // MeterInterface. Any other meter type throws NotSupportedException.
            switch (mType)
            {
                case EPLCIIMeterType.M20X:
                    CycleCommands = new PLCIIMeterCycleCommands(_plcmeter = _plcmeterM203, childAddr, m225);
                    DirectCommands = new PLCIIMeterDirectCommands(_plcmeter = _plcmeterM203, childAddr, m225);
                    break;
                case EPLCIIMeterType.M23X:
                    CycleCommands = new PLCIIMeterCycleCommands(_plcmeter = _plcmeterM233, childAddr, m225);
                    DirectCommands = new PLCIIMeterDirectCommands(_plcmeter = _plcmeterM233, childAddr, m225);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// Класс-обертка для опроса значений контроллера УСПД. 
    /// Параметры вычитываются ПС сегментами по таймеру по командам заведенным пользователем
    /// </summary>
    public class PLCIIMeterCycleCommands
    {
        /// <summary>
        /// Применяемый объект управления счетчиком по интерфейсу PLCII
        /// </summary>
        IPlcMeter _meter;
        int childAddr;
        M225PLCII m225;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="_meter">Применяемый объект управления счетчиком по интерфейсу PLCII</param>
        /// <param name="childAddr">Сетевой адрес счетчика</param>
        /// <param name="m225">PLC модем</param>
        public PLCIIMeterCycleCommands(IPlcMeter _meter, int childAddr, M225PLCII m225)
        {
            this._meter = _meter;
            this.childAddr = childAddr;
            this.m225 = m225;
        }

        private List<CycleCommand> _commands = new List<CycleCommand>();
        /// <summary>
        /// Команда по индексу. Если ее нет, то возвращается null
        /// </summary>
        /// <param name="index">Индекс</param>
        /// <returns>Команда или null</returns>
        public CycleCommand this[int index]
        {
            // An index past the end returns null instead of throwing.
            get { return index < _commands.Count ? _commands[index] : null; }
        }
        /// <summary>
        /// Количество команд
        /// </summary>
        public int Count
        {
            get { return _commands.Count; }
        }
        /// <summary>
        /// Удалить команду (к этому моменту должна быть выгружена в сегментную память)
        /// </summary>
        /// <param name="index">Индекс команды</param>
        public void RemoveCommand(int index)
        {
            // Indexes out of range are ignored, so removing a command that is not in the list,
            // where IndexOf gives -1, does nothing.
            if (index >= 0 && _commands.Count > index)
            {
                _commands.RemoveAt(index);
            }
        }
        /// <summary>
        /// Удалить команду (к этому моменту должна быть выгружена в сегментную память) по объекту команды
        /// </summary>
        /// <param name="cmd">команда</param>
        public void RemoveCommand(CycleCommand cmd)
        {
            RemoveCommand(_commands.IndexOf(cmd));
        }
        /// <summary>
        /// Добавить команду (еще она не записана в сегментную память)
        /// </summary>
        /// <param name="tarif">Тариф</param>
        /// <param name="phase">Фаза</param>
        /// <param name="ptype">Параметр</param>
        /// <returns>Результат добавления в камманды</returns>
        public EResultAddCommand AddCommand(EPLCIITarif tarif, EPLCIIPhase phase, EPLCIIParamType ptype)
        {
            // The clock-set command is carried out by the concentrator with its own packet type,
            // so it skips the meter's parameter check and stores four zero bytes as its data.
            if (ptype!= EPLCIIParamType.SetMeterDtByConcentratorClock && !_meter.CheckSupportedParameter(tarif, phase, ptype))
            {
                return EResultAddCommand.NotSupport4MeterType;
            }
            // Checks run in this order: unsupported, then duplicate (same tariff, phase and
            // parameter), then the limit of five segments. A duplicate is therefore reported even
            // when the list is full.
            foreach (CycleCommand c in _commands)
            {
                if (c.Phase == phase && c.pType == ptype && c.Tarif == tarif) return EResultAddCommand.AlreadyExist;
            }
            // Commands may fill up to the five periodic segments, and a two-part command takes two.
            int usedSegments = _commands.Sum(cc => cc.outdatapart2 != null ? 2 : 1);
            if (usedSegments >= 5) return EResultAddCommand.TooMuchCommands;
            if (ptype == EPLCIIParamType.SetMeterDtByConcentratorClock)
            {
                _commands.Add(new CycleCommand() { Tarif = tarif, Phase = phase, pType = ptype, outdata = new byte[4] { 0, 0, 0, 0 } });
            }
            else
            {
                byte[] outdatapart2;
                byte[] outdata = _meter.CreateOutData(tarif, phase, ptype, out outdatapart2);
                if (outdatapart2 != null && usedSegments >= 4) return EResultAddCommand.TooMuchCommands;
                _commands.Add(new CycleCommand() { Tarif = tarif, Phase = phase, pType = ptype, outdata = outdata, outdatapart2 = outdatapart2 });
            }
            return EResultAddCommand.OK;
        }
        /// <summary>
        /// Очистить (Очищается только локальный список, к этому моменту команды уже должны быть выгружены в сегментную память)
        /// </summary>
        public void Clear()
        {
            // Only the local list is cleared; segment memory in the modem is left unchanged.
            _commands.Clear();
        }
        /// <summary>
        /// Записать все команды в сегментную память контроллера с перенумерацией сегментов
        /// </summary>
        /// <returns>Код ошибки</returns>
        public EPLCIIErrorCode WriteCommands()
        {
            EPLCIIErrorCode ec;
            // Segments 1 to 5 hold periodic commands, and a two-part command takes two consecutive
            // segments. For example, single A, two-part B and single C land in 1, 2–3 and 4,
            // leaving 5 free.
            byte segment = 1;
            foreach (CycleCommand c in _commands)
            {
                c.Segment = segment;
                // UpdateCommand finds the command by reference in the list, so Segment must be
                // assigned before the call.
                if ((ec = UpdateCommand(c)) != EPLCIIErrorCode.OK) return ec;
                if (c.outdatapart2 != null) segment++;
                segment++;
            }
            // Every segment after the last used one is disabled and given a null packet, so no
            // command left there from an earlier write keeps being polled.
            if (segment <= 5) //заполняем оставшиеся сегменты
                do
                {
                    if ((ec = m225.WriteSegmentStatus(childAddr, segment, PLCII_STS_CYCLE_PERIOD.DISABLE)) != EPLCIIErrorCode.OK) return ec;
                    if ((ec = m225.PutPacketInSegment(childAddr, segment, null)) != EPLCIIErrorCode.OK) return ec;
                } while (++segment <= 5);
            return EPLCIIErrorCode.OK;
        }
        /// <summary>
        /// Выгрузить команду в прибор учета
        /// </summary>
        /// <param name="cmd">Объект команды</param>
        /// <returns>Код ошибки</returns>
        public EPLCIIErrorCode UpdateCommand(CycleCommand cmd)
        {
            return UpdateCommand(_commands.IndexOf(cmd));
        }
        /// <summary>
        /// Выгрузить команду в прибор учета по индексу
        /// </summary>
        /// <param name="commandindex">Индекс команды</param>
        /// <returns>Код ошибки</returns>
        public EPLCIIErrorCode UpdateCommand(int commandindex)
        {
            // An unknown command passed by reference arrives here as -1 and yields
            // InvalidArguments without any modem access.
            if (commandindex < 0 || commandindex >= _commands.Count)
            {
                return EPLCIIErrorCode.InvalidArguments;
            }
            CycleCommand cmd = _commands[commandindex];
            EPLCIIErrorCode ec;
            PLCII_STS_CYCLE_PERIOD cycle;
            if (!cmd.CycleWork.HasValue)
            {
                // Default period: Day and the concentrator clock-set command poll daily, Month
                // polls monthly, everything else polls cyclically. The same rule is repeated in
                // UpdateCommandCyclePeriod and UpdateAllCommandsCyclePeriod and must stay in step
                // with this one.
                cycle = PLCII_STS_CYCLE_PERIOD.CYCLE;

                if (cmd.pType == EPLCIIParamType.Day || cmd.pType == EPLCIIParamType.SetMeterDtByConcentratorClock) cycle = PLCII_STS_CYCLE_PERIOD.DAY;
                else if (cmd.pType == EPLCIIParamType.Month) cycle = PLCII_STS_CYCLE_PERIOD.MONTH;
            }
            else cycle = cmd.CycleWork.Value;
            // CycleWork, when set, overrides the default period from pType.
            if ((ec = m225.WriteSegmentStatus(childAddr, cmd.Segment, cycle)) != EPLCIIErrorCode.OK) return ec;
            if (cmd.pType == EPLCIIParamType.SetMeterDtByConcentratorClock)
            {
                // The clock-set command is stored with its dedicated packet type instead of as raw
                // meter data.
                if ((ec = m225.PutPacketInSegment(childAddr, cmd.Segment, EPLCIIHostSendPacketType.SET_PLC_HOST_DT, cmd.outdata)) != EPLCIIErrorCode.OK) return ec;
            }
            else
            {
                if ((ec = m225.PutPacketInSegment(childAddr, cmd.Segment, cmd.outdata)) != EPLCIIErrorCode.OK) return ec;
                if (cmd.outdatapart2 != null)
                {
                    // A second part uses the next segment with the same period, so both halves are
                    // polled together.
                    if ((ec = m225.WriteSegmentStatus(childAddr, (byte)(cmd.Segment + 1), cycle)) != EPLCIIErrorCode.OK) return ec;
                    if ((ec = m225.PutPacketInSegment(childAddr, (byte)(cmd.Segment + 1), cmd.outdatapart2)) != EPLCIIErrorCode.OK) return ec;
                }
            }
            return EPLCIIErrorCode.OK;
        }

        /// <summary>
        /// Изменить период опроса команды на указанный. Если указан null то на стандартный
        /// </summary>
        /// <param name="cycle">Период опроса команды</param>
        /// <param name="cmd">Команда</param>
        /// <returns>Код ошибки</returns>
        public EPLCIIErrorCode UpdateCommandCyclePeriod(PLCII_STS_CYCLE_PERIOD? cycle, CycleCommand cmd)
        {
            if (!cycle.HasValue)
            {
                cycle = PLCII_STS_CYCLE_PERIOD.CYCLE;

                if (cmd.pType == EPLCIIParamType.Day || cmd.pType == EPLCIIParamType.SetMeterDtByConcentratorClock) cycle = PLCII_STS_CYCLE_PERIOD.DAY;
                else if (cmd.pType == EPLCIIParamType.Month) cycle = PLCII_STS_CYCLE_PERIOD.MONTH;
            }
            EPLCIIErrorCode ec;
            // The second segment is written only when the first write succeeded and the command
            // has a second part. Only the modem is updated; cmd.CycleWork is not touched.
            if (
                (ec = m225.WriteSegmentStatus(childAddr, cmd.Segment, cycle.Value)) != EPLCIIErrorCode.OK
                || (cmd.outdatapart2 != null && (ec = m225.WriteSegmentStatus(childAddr, (byte)(cmd.Segment + 1), cycle.Value)) != EPLCIIErrorCode.OK)
                ) return ec;
            return EPLCIIErrorCode.OK;
        }
        /// <summary>
        /// Изменить время опроса команд (таких же). Если указан null то на стандартный
        /// </summary>
        /// <param name="cycle">Выбранный период команды</param>
        /// <param name="ifCycle">Период команды такой</param>
        /// <returns>Код ошибки</returns>
        public EPLCIIErrorCode UpdateAllCommandsCyclePeriod(PLCII_STS_CYCLE_PERIOD? cycle, PLCII_STS_CYCLE_PERIOD ifCycle)
        {
            for (int i = 0; i < _commands.Count; i++)
            {
                CycleCommand cmd = _commands[i];
                PLCII_STS_CYCLE_PERIOD mcycle = PLCII_STS_CYCLE_PERIOD.CYCLE;

                if (cmd.pType == EPLCIIParamType.Day || cmd.pType == EPLCIIParamType.SetMeterDtByConcentratorClock) mcycle = PLCII_STS_CYCLE_PERIOD.DAY;
                else if (cmd.pType == EPLCIIParamType.Month) mcycle = PLCII_STS_CYCLE_PERIOD.MONTH;

                // Commands are selected by their default period derived from pType, not by any
                // CycleWork override they carry.
                if (mcycle == ifCycle)
                {
                    EPLCIIErrorCode ec;
                    if ((ec = UpdateCommandCyclePeriod(cycle, cmd)) != EPLCIIErrorCode.OK) return ec;
                }
            }
            return EPLCIIErrorCode.OK;
        }

        /// <summary>
        /// Прочитать все команды со всех сегментов
        /// </summary>
        /// <returns>Код ошибки</returns>
        public EPLCIIErrorCode ReadCommands()
        {
            EPLCIIErrorCode ec;
            byte cseg = 1;
            // The local list is rebuilt from the modem, so unsaved local commands are lost.
            Clear();
            while (cseg <= 5)
            {
                EPLCIIHostSendPacketType sentype;
                if ((ec = m225.GetPacketFromSegment(childAddr, cseg, out sentype)) != EPLCIIErrorCode.OK) return ec;
                // Reading stops at the first empty segment, so commands stored after a gap are not
                // loaded.
                if (m225.Incount <= 0) break;
                try
                {
                    EPLCIITarif t = EPLCIITarif.NoTariff;
                    EPLCIIPhase ph = EPLCIIPhase.NoPhase;
                    EPLCIIParamType p = 0;
                    if (sentype == EPLCIIHostSendPacketType.SET_PLC_HOST_DT)
                    {
                        ph = EPLCIIPhase.NoPhase;
                        t = EPLCIITarif.NoTariff;
                        p = EPLCIIParamType.SetMeterDtByConcentratorClock;
                    }
                    else if (!_meter.FromOutData(m225.Inbuffer, m225.Incount, out t, out ph, out p) || !_meter.CheckSupportedParameter(t, ph, p)) continue;
                    bool exist = false, islastpart = false;
                    byte[] outdatapart2 = null;
                    foreach (CycleCommand cmd in _commands)
                    {
                        if (cmd.Phase == ph && cmd.pType == p && cmd.Tarif == t)
                        {
                            islastpart = p != EPLCIIParamType.SetMeterDtByConcentratorClock && (_commands.IndexOf(cmd) == _commands.Count - 1);
                            exist = true;
                            break;
                        }
                    }
                    // A repeat of a command that is not the last one in the list is dropped. A
                    // repeat of the last one is a candidate for its second part. A clock-set
                    // command never has a second part, so its repeats are always dropped.
                    if (exist && !islastpart) continue;
                    if (p == EPLCIIParamType.SetMeterDtByConcentratorClock)
                    {
                        // The clock-set command is rebuilt with four zero bytes instead of the
                        // packet that was read, the same as in AddCommand.
                        _commands.Add(new CycleCommand() { Tarif = t, Phase = ph, pType = p, Segment = cseg, outdata = new byte[4] { 0, 0, 0, 0 } });
                    }
                    else
                    {
                        byte[] outdata = new byte[m225.Incount];
                        System.Buffer.BlockCopy(m225.Inbuffer, 0, outdata, 0, outdata.Length);
                        // A packet is taken as the second part only if it matches byte for byte
                        // what CreateOutData builds as part 2 for the same tariff, phase and
                        // parameter. Otherwise the packet is discarded.
                        if (islastpart)
                        {
                            _meter.CreateOutData(t, ph, p, out outdatapart2);
                            if (DataConverter.EqualsBuffers(outdata, outdatapart2)) _commands[_commands.Count - 1].outdatapart2 = outdata;
                        }
                        else _commands.Add(new CycleCommand() { Tarif = t, Phase = ph, pType = p, Segment = cseg, outdata = outdata, outdatapart2 = null });
                    }
                }
                finally
                {
                    // The increment sits in finally because the body leaves early with continue.
                    // Without it, a skipped packet would re-read the same segment forever.
                    cseg++;
                }
            }
            return EPLCIIErrorCode.OK;
        }
        /// <summary>
        /// Прочитать ответ для всех команд 
        /// </summary>
        /// <returns>Код ошибки</returns>
        public EPLCIIErrorCode ReadAllCommandsAnswers()
        {
            EPLCIIErrorCode ec;
            foreach (var item in _commands)
            {
                // Stops at the first error, and the remaining commands keep their old values.
                if ((ec = ReadCommandAnswer(item)) != EPLCIIErrorCode.OK)
                    return ec;
            }
            return EPLCIIErrorCode.OK;
        }
        /// <summary>
        /// Прочитать ответ для команды 
        /// </summary>
        /// <param name="cmd">Команда</param>
        /// <returns>Код ошибки</returns>
        public EPLCIIErrorCode ReadCommandAnswer(CycleCommand cmd)
        {
            return ReadCommandAnswer(_commands.IndexOf(cmd));
        }
        /// <summary>
        /// Прочитать ответ для команды Обновляется значение 
        /// </summary>
        /// <param name="commandindex">Индекс команды</param>
        /// <returns>Код ошибки</returns>
        public EPLCIIErrorCode ReadCommandAnswer(int commandindex)
        {
            if (commandindex < 0 || commandindex >= _commands.Count) return EPLCIIErrorCode.InvalidArguments;
            CycleCommand cmd = _commands[commandindex];
            EPLCIIErrorCode ec;
            DateTime? ServerDT;
            EPLCIIHostReceivePacketType pType;
            if ((ec = m225.GetAnswerPacketFromSegment(childAddr, cmd.Segment, out pType, out ServerDT)) != EPLCIIErrorCode.OK)
            {
                return ec;
            }
            // With no timestamp there is no answer yet, and the previous value is kept.
            if (!ServerDT.HasValue) return EPLCIIErrorCode.OK;
            // A single-part answer with an unchanged timestamp is not parsed again. Two-part
            // answers are always re-read, because their stored Dt comes from the second segment.
            if (cmd.CommandValue != null && cmd.outdatapart2 == null && cmd.CommandValue.Dt == ServerDT) return EPLCIIErrorCode.OK;//Обновления нет
            if (cmd.pType == EPLCIIParamType.SetMeterDtByConcentratorClock)
            {
                // The clock-set answer must be exactly one byte with the matching packet type.
                // That byte is cast directly to the result enum.
                if (m225.Incount != 1 || pType != EPLCIIHostReceivePacketType.SET_PLC_HOST_DT) return EPLCIIErrorCode.M225NotFormatCommandData;
                cmd.CommandValue = new PlcMeterCommandAnswerSetMeterDtByConcentratorClock() { Result = (PlcMeterCommandAnswerSetMeterDtByConcentratorClock.ESetMeterDtResult)m225.Inbuffer[0] };
            }
            else
            {
                // The previous value is passed in so the meter object can reuse or merge into it.
                // The second part's answer is layered on top of the first in the same way.
                cmd.CommandValue = _meter.ReadAnswerData(cmd.CommandValue, cmd.Tarif, cmd.Phase, cmd.pType, cmd.outdata, m225.Inbuffer, m225.Incount);
                if (cmd.outdatapart2 != null)
                {
                    if ((ec = m225.GetAnswerPacketFromSegment(childAddr, (byte)(cmd.Segment + 1), out pType, out ServerDT)) != EPLCIIErrorCode.OK) return ec;
                    // If the second segment has not answered yet, the whole value is dropped, even
                    // though the first part was parsed.
                    if (!ServerDT.HasValue) cmd.CommandValue = null;
                    else cmd.CommandValue = _meter.ReadAnswerData(cmd.CommandValue, cmd.Tarif, cmd.Phase, cmd.pType, cmd.outdatapart2, m225.Inbuffer, m225.Incount);
                }
            }
            // Dt is taken from the last segment read, which is the second one for two-part
            // commands.
            if (cmd.CommandValue != null)
                cmd.CommandValue.Dt = ServerDT;
            return EPLCIIErrorCode.OK;
        }

        /// <summary>
        /// Класс циклической команды
        /// </summary>
        public class CycleCommand
        {
            /// <summary>
            /// Тариф
            /// </summary>
            public EPLCIITarif Tarif;
            /// <summary>
            /// Фаза
            /// </summary>
            public EPLCIIPhase Phase;
            /// <summary>
            /// Параметр
            /// </summary>
            public EPLCIIParamType pType;
            /// <summary>
            /// Сегмент. Присваиваивается при перезаписи команд
            /// </summary>
            public byte Segment;
            /// <summary>
            /// Часть 1
            /// </summary>
            public byte[] outdata;
            /// <summary>
            /// Часть 2
            /// </summary>
            public byte[] outdatapart2;
            /// <summary>
            /// Значение команды
            /// </summary>
            public PlcMeterCommandAnswerBase CommandValue;
            /// <summary>
            /// Последняя обновленная дата команды
            /// </summary>
            public DateTime UpdateCmdDt;
            /// <summary>
            /// Отобразить данные команды. Наименование параметра, тариф, фаза
            /// </summary>
            /// <returns>Отображение команды</returns>
            public override string ToString()
            {
                string ret = "Тариф: ";
                switch (Tarif)
                {
                    case EPLCIITarif.NoTariff:
                        ret += "Без тарифа; ";
                        break;
                    case EPLCIITarif.All:
                        ret += "сумма; ";
                        break;
                    default:
                        // A numbered tariff prints its number with a suffix; for example, tariff 2
                        // gives "2ый; ".
                        ret += ((int)Tarif).ToString() + "ый; ";
                        break;
                }
                ret += "Фаза: ";
                switch (Phase)
                {
                    case EPLCIIPhase.NoPhase:
                        ret += "Без фазы; ";
                        break;
                    case EPLCIIPhase.A:
                        ret += "A; ";
                        break;
                    case EPLCIIPhase.B:
                        ret += "B; ";
                        break;
                    case EPLCIIPhase.C:
                        ret += "C; ";
                        break;
                    case EPLCIIPhase.All:
                        ret += "Все фазы; ";
                        break;
                    default:
                        ret += "Сумма;";
                        break;
                }
                switch (pType)
                {
                    case EPLCIIParamType.Current:
                        ret += "Тек. показания"; break;                    
                    case EPLCIIParamType.Day:
                        ret += "На начало суток"; break;
                    case EPLCIIParamType.Month:
                        ret += "На начало месяца"; break;
                    case EPLCIIParamType.CurrUIP:
                        ret += "Мгнов. значение напряжения, тока и мощности"; break;
                    case EPLCIIParamType.CurrMeterDt:
                        ret += "Текущее время счетчика"; break;
                    case EPLCIIParamType.PowerLimit:
                        ret += "Лимит мощности"; break;
                    case EPLCIIParamType.EnergyMonthLimit:
                        ret += "Лимит энергии за месяц"; break;
                    case EPLCIIParamType.EnergyMonthTariffsLimitsRest:
                        ret += "Остатки потарифных лимитов"; break;
                    case EPLCIIParamType.Frequency:
                        ret += "Тек. частота сети"; break;
                    case EPLCIIParamType.SetMeterDtByConcentratorClock:
                        ret += "Уст. часов счетчика по часам конц."; break;
                    case EPLCIIParamType.ReadReleMode:
                        ret += "Чтение режима упр. реле"; break;
                    case EPLCIIParamType.ReadHolyDays:
                        ret += "Чтение праздничных дней"; break;
                    case EPLCIIParamType.CurrU:
                        ret += "Тек. напряжения по фазам"; break;
                    case EPLCIIParamType.CurrI:
                        ret += "Текущий ток"; break;
                    case EPLCIIParamType.CurrP:
                        ret += "Тек. акт. мощность"; break;
                    case EPLCIIParamType.CurrQ:
                        ret += "Тек. реакт. мощность"; break;
                    case EPLCIIParamType.CurrS:
                        ret += "Тек. сумм. мощность"; break;
                    case EPLCIIParamType.DynamicCmdEventBook:
                        ret += "Чтение журнала событий"; break;
                    default:
                        ret += pType.ToString(); break;
                }
                return ret;
            }
            /// <summary>
            /// Установить собственный период опроса команды вместо стандартного
            /// </summary>
            public PLCII_STS_CYCLE_PERIOD? CycleWork = null;
        }
    }
    /// <summary>
    /// Динамическая команда
    /// </summary>
    public class DynamicCommand
    {
        public byte[] outdata = new byte[0];
    }

    /// <summary>
    /// Класс-обертка для прямого опроса значений контроллера УСПД
    /// </summary>
    public class PLCIIMeterDirectCommands
    {
        IPlcMeter _meter;
        int childAddr;
        M225PLCII m225;
        /// <summary>
        /// Segments 6 and 7 hold one-off direct commands, with status DISABLE so the modem does not
        /// poll them periodically.
        /// </summary>
        byte freeSegment = 6;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="_meter">Применяемый объект управления счетчиком по интерфейсу PLCII</param>
        /// <param name="childAddr">Сетевой адрес счетчика</param>
        /// <param name="m225">PLC модем</param>
        public PLCIIMeterDirectCommands(IPlcMeter _meter, int childAddr, M225PLCII m225)
        {
            this._meter = _meter;
            this.childAddr = childAddr;
            this.m225 = m225;
        }

        private List<DirectCommand> _commands = new List<DirectCommand>();
        /// <summary>
        /// Команда по индексу. Если ее нет, то возвращается null 
        /// </summary>
        /// <param name="index">Индекс команды</param>
        /// <returns>Команда или null</returns>
        public DirectCommand this[int index]
        {
            get { return index < _commands.Count ? _commands[index] : null; }
        }
        /// <summary>
        /// Количество команд (загруженных с контроллера или добавленных)
        /// </summary>
        public int Count
        {
            get { return _commands.Count; }
        }

        /// <summary>
        ///  записать комманду на период ПС
        /// </summary>
        /// <param name="cmd">Команда ПС</param>
        /// <param name="directCmd">Команда прямого чтения</param>
        /// <param name="errCode">Код ошибки</param>
        /// <returns>Результат выполнения загрузки комманды в сегментную память</returns>
        public EResultAddCommand WriteCommand(PlcMeterCommandBase cmd, out DirectCommand directCmd, out EPLCIIErrorCode errCode)
        {
            directCmd = null;
            errCode = EPLCIIErrorCode.OK;
            if (!_meter.CheckSupportedCommand(cmd))
            {
                return EResultAddCommand.NotSupport4MeterType;
            }
            // Every direct write starts at segment 6, overwriting whatever direct command was
            // there before.
            freeSegment = 6;
            byte[] outdatapart2;
            directCmd = new DirectCommand() { Command = cmd, Segment = freeSegment, CommandOutData = _meter.CreateOutData(cmd ,out outdatapart2), CommandOutDataPart2 = outdatapart2 };
            // Callers must check errCode: the returned result is OK whenever the command passed
            // the support check, even if a modem write failed.
            if ((errCode = m225.WriteSegmentStatus(childAddr, freeSegment, PLCII_STS_CYCLE_PERIOD.DISABLE)) != EPLCIIErrorCode.OK) return EResultAddCommand.OK;
            if ((errCode = m225.PutPacketInSegment(childAddr, freeSegment, directCmd.CommandOutData)) != EPLCIIErrorCode.OK)  return EResultAddCommand.OK;
            for (int i = 0; i < _commands.Count; i++)
            {
                // List entries that pointed at the segment just written are removed, so the list
                // mirrors the modem's contents.
                if (_commands[i].Segment == freeSegment)
                {
                    _commands.RemoveAt(i);
                }
            }
            _commands.Add(directCmd);
            IncrementSegment(ref freeSegment);
            bool didnot = true;
            if (directCmd.CommandOutDataPart2 != null)
            {
                if ((errCode = m225.WriteSegmentStatus(childAddr, freeSegment, PLCII_STS_CYCLE_PERIOD.DISABLE)) != EPLCIIErrorCode.OK) return EResultAddCommand.OK;
                if ((errCode = m225.PutPacketInSegment(childAddr, freeSegment, directCmd.CommandOutDataPart2)) != EPLCIIErrorCode.OK)  return EResultAddCommand.OK;
                for (int i = 0; i < _commands.Count; i++)
                {
                    if (_commands[i].Segment == freeSegment)
                    {
                        _commands.RemoveAt(i);
                    }
                }
                didnot = false;
                IncrementSegment(ref freeSegment);
            }
            // A single-part command leaves segment 7 disabled and empty, so a second part left
            // over from a previous command is not read back as part of this one.
            if (didnot)
            {
                if ((errCode = m225.WriteSegmentStatus(childAddr, freeSegment, PLCII_STS_CYCLE_PERIOD.DISABLE)) != EPLCIIErrorCode.OK) return EResultAddCommand.OK;
                if ((errCode = m225.PutPacketInSegment(childAddr, freeSegment, null)) != EPLCIIErrorCode.OK)  return EResultAddCommand.OK;
            }
            return EResultAddCommand.OK;
        }
        /// <summary>
        /// Очистить сегменты, которые использовались для команды (после ее чтения)
        /// </summary>
        /// <param name="directCmd">Команда прямого чения</param>
        /// <returns>Код ошибки</returns>
        public EPLCIIErrorCode ClearCommand(DirectCommand directCmd)
        {
            EPLCIIErrorCode ec;
            byte seg = directCmd.Segment;
            // The packet is emptied with a zero-length buffer; the segment status is not changed
            // here.
            if ((ec = m225.PutPacketInSegment(childAddr, seg, new byte[0])) != EPLCIIErrorCode.OK) return ec;
            if (directCmd.CommandOutDataPart2 != null)
            {
                // The second part sits in the following segment, and 7 wraps to 6.
                IncrementSegment(ref seg);
                if ((ec = m225.PutPacketInSegment(childAddr, seg, new byte[0])) != EPLCIIErrorCode.OK) return ec;
            }
            return EPLCIIErrorCode.OK;
        }
        /// <summary>
        /// Загрузить команды из занятых сегментов (с 6 по 7)
        /// </summary>
        /// <returns>Код ошибки</returns>
        public EPLCIIErrorCode ReadCommands()
        {
            EPLCIIErrorCode ec;
            byte cseg = 6;
            // Clear also resets the free segment back to 6 before the scan.
            Clear();
            DirectCommand last = null;
            bool didnot = false;
            while (cseg <= 7)
            {
                EPLCIIHostSendPacketType pType;
                if ((ec = m225.GetPacketFromSegment(childAddr, cseg, out pType)) != EPLCIIErrorCode.OK) return ec;
                try
                {
                    if (m225.Incount <= 0)
                    {
                        // Records the first empty direct segment seen during the scan.
                        if (freeSegment == 6) freeSegment = cseg;
                        continue;
                    }
                    PlcMeterCommandBase cmd;
                    byte[] outdata = new byte[m225.Incount];
                    System.Buffer.BlockCopy(m225.Inbuffer, 0, outdata, 0, outdata.Length);
                    if (!didnot)
                    {
                        // FromOutData sets didnot when a second part is expected, and the next
                        // segment is then parsed against the previous command.
                        if (!_meter.FromOutData(outdata, outdata.Length, out cmd, out didnot, null) || !_meter.CheckSupportedCommand(cmd)) continue;
                        _commands.Add(last = new DirectCommand() { Segment = cseg, Command = cmd, CommandOutData = outdata });
                    }
                    else
                    {
                        didnot = false;
                        // A second part that does not parse is ignored, and the command keeps only
                        // its first part.
                        if (!_meter.FromOutData(outdata, outdata.Length, out cmd, out didnot, last.Command)) continue;
                        last.CommandOutDataPart2 = outdata;
                    }
                }
                finally
                {
                    cseg++;
                }
            }
            return EPLCIIErrorCode.OK;
        }
        /// <summary>
        /// Прочитать ответ для всех команд
        /// </summary>
        /// <returns>Код ошибки</returns>
        public EPLCIIErrorCode ReadAllCommandsAnswers()
        {
            EPLCIIErrorCode ec;
            foreach (var item in _commands)
            {
                // Stops at the first error, and the remaining commands keep their old values.
                if ((ec = ReadCommandAnswer(item)) != EPLCIIErrorCode.OK) 
                    return ec;
            }
            return EPLCIIErrorCode.OK;
        }
        /// <summary>
        /// Прочитать ответ для команды
        /// </summary>
        /// <param name="cmd">Команда</param>
        /// <returns>Код ошибки</returns>
        public EPLCIIErrorCode ReadCommandAnswer(DirectCommand cmd)
        {
            return ReadCommandAnswer(_commands.IndexOf(cmd));
        }
        /// <summary>
        /// Прочитать ответ для команды
        /// </summary>
        /// <param name="commandindex">Индекс команды</param>
        /// <returns>Код ошибки</returns>
        public EPLCIIErrorCode ReadCommandAnswer(int commandindex)
        {
            if (commandindex < 0 || commandindex >= _commands.Count) return EPLCIIErrorCode.InvalidArguments;
            DirectCommand cmd = _commands[commandindex];
            EPLCIIErrorCode ec;
            DateTime? ServerDT;
            EPLCIIHostReceivePacketType pType;
            if ((ec = m225.GetAnswerPacketFromSegment(childAddr, cmd.Segment, out pType, out ServerDT)) != EPLCIIErrorCode.OK) return ec;
            // Only OK, PENDING and TRANSACTION count as a usable segment state. Any other status
            // is reported as a transmit error before the answer is parsed.
            if (m225.LastReadSegmentStatus.Status != PLCII_SEG_STS.ESegmentStatus.OK
                && m225.LastReadSegmentStatus.Status != PLCII_SEG_STS.ESegmentStatus.PENDING
                && m225.LastReadSegmentStatus.Status != PLCII_SEG_STS.ESegmentStatus.TRANSACTION) return EPLCIIErrorCode.M225TrasmitReceiveError;
            // Unlike periodic commands, a direct command with no timestamp loses its previous
            // value.
            if (!ServerDT.HasValue) cmd.CommandValue = null;
            else
            {
                // A single-part answer with an unchanged timestamp is not parsed again.
                if (cmd.CommandValue != null && cmd.CommandOutDataPart2 == null && cmd.CommandValue.Dt == ServerDT)
                {
                    return EPLCIIErrorCode.OK; //Обновления нет
                }
                cmd.CommandValue = _meter.ReadAnswerData(cmd.Command, cmd.CommandValue, m225.Inbuffer, m225.Incount);
                if (cmd.CommandOutDataPart2 != null)
                {
                    byte seg = cmd.Segment;
                    IncrementSegment(ref seg);
                    if ((ec = m225.GetAnswerPacketFromSegment(childAddr, seg, out pType, out ServerDT)) != EPLCIIErrorCode.OK) return ec;
                    if (m225.LastReadSegmentStatus.Status != PLCII_SEG_STS.ESegmentStatus.OK
                        && m225.LastReadSegmentStatus.Status != PLCII_SEG_STS.ESegmentStatus.PENDING
                        && m225.LastReadSegmentStatus.Status != PLCII_SEG_STS.ESegmentStatus.TRANSACTION) return EPLCIIErrorCode.M225TrasmitReceiveError;
                    if (!ServerDT.HasValue) cmd.CommandValue = null;
                    else cmd.CommandValue = _meter.ReadAnswerData(cmd.Command, cmd.CommandValue, m225.Inbuffer, m225.Incount);
                }
            }
            if (cmd.CommandValue != null)
                cmd.CommandValue.Dt = ServerDT;
            return EPLCIIErrorCode.OK;
        }
        /// <summary>
        /// Очистить тблицу команд (до чтения с прибора, после чтениячисть автоматически)
        /// </summary>
        public void Clear()
        {
            freeSegment = 6;
            _commands.Clear();
        }
        private void IncrementSegment(ref byte segment)
        {
            segment++;
            // Direct segments run 6, 7, 6, and so on.
            if (segment > 7) segment = 6;
        }
        /// <summary>
        /// Класс команды прямого чения
        /// </summary>
        public class DirectCommand
        {
            /// <summary>
            /// Объект команды ПС
            /// </summary>
            public PlcMeterCommandBase Command;
            /// <summary>
            /// Выходная часть 1 для заведения в сегментную память
            /// </summary>
            public byte[] CommandOutData;
            /// <summary>
            /// Выходная часть 2 для заведения в сегментную память
            /// </summary>
            public byte[] CommandOutDataPart2;
            /// <summary>
            /// Ответ команды
            /// </summary>
            public PlcMeterCommandAnswerBase CommandValue;
            /// <summary>
            /// Номер исполнительного сегмента
            /// </summary>
            public byte Segment;
            /// <summary>
            /// Краткое описание команды
            /// </summary>
            /// <returns>Описание команды</returns>
            public override string ToString()
            {
                // Throws if Command is null.
                return Command.ToString();
            }
        }
    }

}
