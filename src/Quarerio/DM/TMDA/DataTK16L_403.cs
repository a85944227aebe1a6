using System;
using System.Collections.Generic;
using Quarerio.Common.Shared;
using Quarerio.Public.TK_16L;
using Quarerio.DM.TMDA.Protocol;
using System.Xml.Serialization;

// Класс для обмена данными с потоком сбора информации

namespace Quarerio.DM.TMDA
{
	#region TK16L_DataDef403

	/// <summary>
	/// Stored with XmlSerializer. Members marked XmlIgnore are runtime state only and are not read
	/// from the settings file.
	/// </summary>
	[Serializable]
	[ExcludeObfuscation]
public class DeviceParams
{
	public LineAddress LineAddress;           // Номер телефонной линии - для контроллеров, 0 - для адаптеров
	public Byte BaseAddress;           // Сетевой адрес модуля
	public Byte PeriodPollTS;          // Периодичность опроса ТС
	public Byte PeriodPollTIR;         // Периодичность опроса ТИИ
	public ParamsTS[] ParamsTS;
	public ParamsTIR[] ParamsTIR;
	public ParamsTIT[] ParamsTIT;
    [XmlIgnore]
    private StateLink? _stateLink = null;
    /// <summary>
    /// Get and set lock the instance, so a reader never sees a nullable value that is only half
    /// written.
    /// </summary>
    [XmlIgnore]
    public StateLink? StateLink { 
        get{ lock (this) { return _stateLink; } } 
        set{ lock (this) { _stateLink = value; } } 
    }

	public string DeviceID = string.Empty;	/* Только для уровня обмена */
	/// <summary>
	/// True only when DeviceID is empty and all three arrays are null. Empty arrays count as
	/// non-empty, and the address fields are ignored.
	/// </summary>
	public bool IsEmpty
	{
		get
		{
			if (string.IsNullOrEmpty(DeviceID) && ParamsTS == null && ParamsTIR == null && ParamsTIT == null)
				return true;
			else
				return false;
		}
	}

	[XmlIgnore]
	public DeviceState State;				// состояние обработки устройства. НЕ ИСПОЛЬЗУЕТСЯ
	/// <summary>
	/// Every instance gets its own processing state. It is not serialized, so it starts fresh after
	/// each load.
	/// </summary>
	[XmlIgnore]
	public DeviceDataProcess Data = new DeviceDataProcess();

}

public class DeviceDataProcess
{
	public StateTIR[] StateTIR;               // состояние процесса обработки ТИ
	public StateTIT[] StateTIT;               // состояние процесса обработки ТИ
	public List<CommandParams> Commands = new List<CommandParams>(); // Ставим вначале команды высокого приоритета. При опросе идем сначала
	/// <summary>
	/// Fixed receive buffer of MaxAnswerLength (300) bytes.
	/// </summary>
	public Byte[] Answer = new Byte[Common.MaxAnswerLength]; // буфер приема ответа
	public Quarerio.Public.Stopwatch WaitTimeout = new Quarerio.Public.Stopwatch ();
	public Quarerio.Public.Stopwatch SendTimeout = new Quarerio.Public.Stopwatch ();
	public Values Values = new Values();               // Параметры из контроллера
    }

	public class CommandParams
	{
		public CommandType CommandType;
		public Byte[] Command;

	}

	public class Values
	{
		/// <summary>
		/// One bit per discrete input, so 16 bits match CountTS.
		/// </summary>
		public Nullable<UInt16> TS;               // TCR - упакованные с 16 ТС
		public UInt16[] TIR;                // TIC 16 каналов = 48 байт
		public UInt16[] TIT;                // TIA 8 каналов = 16 байт
		public UInt16[] OverflowTIR;
        public Nullable<DateTime> ResetDateTime;
	}

}
#endregion TK16L_DataDef403
