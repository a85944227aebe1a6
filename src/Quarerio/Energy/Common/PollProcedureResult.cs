/*
 * Holds the state that a meter poll carries between runs, as public fields with no logic. It
 * covers timers, flags and offsets for meter clock correction, the times of the last profile,
 * logbook, drum and meter reads, and the containers those reads filled. Only the two timers are
 * created here. The other reference fields stay null, and the DateTime fields stay
 * DateTime.MinValue, until callers set them.
 */
namespace Quarerio.Energy.Common {
	using System;
	using Quarerio.Public;
	using Quarerio.Public.Exceptions;
	using Quarerio.Energy.PLC.ConsumerData;

	public class PollProcedureResult {
		
		public Stopwatch TimerLastSetTimeAction = new Stopwatch();
		public Stopwatch TimerLastErrorSetTimeAction = new Stopwatch();
		public Boolean TimeCorrectionFlag;
		public Int32 ClockSetOffset_sec;
		
		public Double ClockInitDisp_sec;
		public Boolean ClockDispReaded;

		public DateTime DtLastSetTimeAction;
		public Boolean AnyErrorOnSetDeviceClockCorrection;

		

		public Boolean CurrentDrumsReadFlag;
		public DateTime DtLastReadProfiles;
		public Energy_Meter_Profiles_Load_Container ProfilesContainer;
		public Energy_Meter_Profiles_Load_Container ProfilesContainerN_min;

		public DateTime DtLastReadLogBook;
		public Energy_Meter_Profile_Events_State LogBookContainer;

		public DateTime DtLastReadDrums;

		public DateTime DtLastReadMeter;
		public Boolean ReadMeterLinkLastErrorExist;
		public Energy_Meter_Drums_Container DrumsContainer;
		public Energy_Meter_Drums_Container DayDrumsContainer;
		public Energy_Meter_Drums_Container CurrentDrumsContainer;		// Контейнер текущего интегратора сч.
		public EnergyServerEventLogBook MeterWorkLogBook;		// Журнал работы по сч.
	}

}
