/*
 * A modal WinForms dialog that edits TMDA device settings in a PropertyGrid and reads them from,
 * or writes them to, the device over a remote IP485 port using Modbus RTU-style frames. EditConfig
 * holds the device settings and nests EditLinkParams, which describes how to reach the device. A
 * static EditConfig instance backs the grid and survives from one opening of the dialog to the
 * next. Reading sends function 17, then reads 51 holding registers from 0x100 and decodes them
 * into a new EditConfig; writing sends two function-16 frames, at 0x100 and at 0x130. Every frame
 * is built in the shared _buffer, answers are received into it, and each exchange opens and closes
 * its own port.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using Quarerio.Common.SerialPort_IP485;
using ClientTK16L.PropertyGrid;
using Quarerio.DM.TMDA;
using Quarerio.DM.TMDA.Protocol;

#endregion

namespace ClientTK16L.Modules.TMDA
{
	/// <summary>
	/// Конфигурировние параметров ТМДА
	/// </summary>
	public class ConfigTMDA : Form
	{
		/// <summary>
		/// Параметры связи с ТМДА
		/// </summary>
        [ExcludeObfuscation]
        [TypeConverter(typeof(PropertySorter))]
		[Settings("Параметры связи")]
		public class EditLinkParams : FilterablePropertyBase
		{
			/// <summary>
			/// Line kind; OpenPort uses it to choose the IP source, GetTcpPort to choose the TCP
			/// port, and ToString to choose the text format.
			/// </summary>
			LineType _lineType;

			[ClientTK16L.PropertyGrid.PropertyOrder(10)]
			[System.ComponentModel.DisplayName("Тип линии")]
			[Description("Тип линии передачи данных")]
			public LineType LineType
			{
				get { return _lineType; }
				set { _lineType = value; }
			}

			/// <summary>
			/// Numeric value 1-4 is used directly: it is cast to byte for the remote port and
			/// multiplied into the RS232 TCP port.
			/// </summary>
			LineNumber _lineNumber = LineNumber.Line1;

			[ClientTK16L.PropertyGrid.PropertyOrder(20)]
			[System.ComponentModel.DisplayName("Номер линии")]
			[Description("Номер линии передачи данных (1-4)")]
            [TypeConverter(typeof(EnumTypeConverter))]
			public LineNumber LineNumber
			{
				get { return _lineNumber; }
				set { _lineNumber = value; }
			}
			
			/// <summary>
			/// Used by OpenPort only when LineType is IP485; for any other line type the address
			/// passed to ShowConfig is used instead.
			/// </summary>
			string _ipAddress = "192.168.0.123";

			[ClientTK16L.PropertyGrid.PropertyOrder(30)]
			[System.ComponentModel.DisplayName("IP адрес")]
			[Description("IP адрес подключенного устройства")]
			[DynamicPropertyFilter("LineType", "IP485")]
			public string IPAddress
			{
				get { return _ipAddress; }
				set { _ipAddress = value; }
			}

			/// <summary>
			/// Passed to Common.GetTcpPort for non-RS232 lines and shown in ToString only for
			/// IP485.
			/// </summary>
			[ClientTK16L.PropertyGrid.PropertyOrder(40)]
			[System.ComponentModel.DisplayName("Тип устройства")]
			[Description("Тип подключенного устройства")]
			[DynamicPropertyFilter("LineType", "IP485")]
            [TypeConverter(typeof(EnumTypeConverter))]
			public DeviceType DeviceType { get; set; }

			bool _serviceMode;

			[ClientTK16L.PropertyGrid.PropertyOrder(50)]
			[System.ComponentModel.DisplayName("Сервисный режим")]
			[Description("Включен сервисный режим на ТМДА")]
			public bool ServiceMode
			{
				get { return _serviceMode; }
				set 
				{ 
					// Turning the mode on overwrites address, speed and parity with 48, 9600 and
					// even parity; turning it off leaves whatever values they hold.
					_serviceMode = value;
					if (_serviceMode)
					{
						ModbusAddress = 48;
						BaudRate = LinkBaudRate.Baud9600;
						Parity = LinkParity.Even;
					}
				}
			}

			/// <summary>
			/// The address placed first in every request, and the one CheckAnswer expects back in
			/// the first byte of each reply.
			/// </summary>
			byte _modbusAddress = 48;

			[ClientTK16L.PropertyGrid.PropertyOrder(60)]
			[System.ComponentModel.DisplayName("Modbus адрес")]
			[Description("Modbus адрес")]
			[DynamicPropertyFilter("ServiceMode", "False")]
			public byte ModbusAddress
			{
				get { return _modbusAddress; }
				set { _modbusAddress = value; }
			}

			/// <summary>
			/// Speed and parity of the serial line used to reach the device, applied in OpenPort
			/// through GetParams. They are separate from EditConfig.BaudRate and EditConfig.Parity,
			/// which are values written into the device.
			/// </summary>
			LinkBaudRate _baudRate = LinkBaudRate.Baud9600;

			[ClientTK16L.PropertyGrid.PropertyOrder(70)]
			[System.ComponentModel.DisplayName("Скорость")]
			[Description("Скорость передачи данных")]
			[DynamicPropertyFilter("ServiceMode", "False")]
            [TypeConverter(typeof(EnumTypeConverter))]
			public LinkBaudRate BaudRate
			{
				get { return _baudRate; }
				set { _baudRate = value; }
			}

			LinkParity _parity = LinkParity.Even;

			[ClientTK16L.PropertyGrid.PropertyOrder(80)]
			[System.ComponentModel.DisplayName("Четность")]
			[Description("Четность при передаче данных")]
			[DynamicPropertyFilter("ServiceMode", "False")]
            [TypeConverter(typeof(EnumTypeConverter))]
			public LinkParity Parity
			{
				get { return _parity; }
				set { _parity = value; }
			}

			/// <summary>
			/// Short summary, with the IP and device type included only for IP485 lines, e.g.
			/// "IP485, Line=1, IP=..., Device=..., Address=48".
			/// </summary>
			public override string ToString()
			{
				if (LineType == LineType.IP485)
				{
					return String.Format("{0}, Линия={1}, IP={2}, Устройство={3}, Адрес={4}", 
						SettingsAttribute.EnumToStr(LineType),
						SettingsAttribute.EnumToStr(LineNumber),
						IPAddress,
						SettingsAttribute.EnumToStr(DeviceType), 
						ModbusAddress);
				}
				
				return String.Format("{0}, Линия={1}, Адрес={2}", 
					SettingsAttribute.EnumToStr(LineType),
					SettingsAttribute.EnumToStr(LineNumber),
					ModbusAddress);
			}

			/// <summary>
			/// Maps a numeric speed onto LinkBaudRate by its Settings text (19200 -&gt; "19200"
			/// -&gt; Baud19200). Any parity other than Odd or Even, including Mark and Space,
			/// becomes None.
			/// </summary>
			public void SetParams(uint baudRate, System.IO.Ports.Parity parity)
			{
				BaudRate = (LinkBaudRate)SettingsAttribute.StrToEnum(baudRate.ToString(CultureInfo.InvariantCulture), typeof(LinkBaudRate));
				if (parity == System.IO.Ports.Parity.Odd)
				{
					Parity = LinkParity.Odd;
				}
				else if (parity == System.IO.Ports.Parity.Even)
				{
					Parity = LinkParity.Even;
				}
				else
				{
					Parity = LinkParity.None;
				}
			}

			/// <summary>
			/// Inverse of SetParams: parses the Settings text of BaudRate, e.g. Baud38400 -&gt;
			/// "38400" -&gt; 38400, and falls back to 9600 when the text does not parse.
			/// </summary>
			public void GetParams(out uint baudRate, out System.IO.Ports.Parity parity)
			{
				if (!UInt32.TryParse(SettingsAttribute.EnumToStr(BaudRate), out baudRate))
				{
					baudRate = 9600;
				}
				if (Parity == LinkParity.Odd)
				{
					parity = System.IO.Ports.Parity.Odd;
				}
				else if (Parity == LinkParity.Even)
				{
					parity = System.IO.Ports.Parity.Even;
				}
				else
				{
					parity = System.IO.Ports.Parity.None;
				}
			}
		}

		/// <summary>
		/// Member values equal the line numbers, which GetTcpPort and OpenPort use as numbers.
		/// </summary>
		public enum LineNumber
		{
			[Settings("1")]
			Line1 = 1,
			[Settings("2")]
			Line2 = 2,
			[Settings("3")]
			Line3 = 3,
			[Settings("4")]
			Line4 = 4,
		}

		/// <summary>
		/// Скорость передачи для ТМДА
		/// </summary>
		[ExcludeObfuscation]
		[Serializable]
		[Settings("Скорость")]
		public enum LinkBaudRate
		{
			[Settings("1200")]
			Baud1200 = 0,
			[Settings("2400")]
			Baud2400 = 1,
			[Settings("4800")]
			Baud4800 = 2,
			[Settings("9600")]
			Baud9600 = 3,
			[Settings("19200")]
			Baud19200 = 4,
			[Settings("38400")]
			Baud38400 = 5,
			[Settings("57600")]
			Baud57600 = 6,
			[Settings("115200")]
			Baud115200 = 7,
		}

		/// <summary>
		/// Четность для ТМДА
		/// </summary>
		[ExcludeObfuscation]
		[Serializable]
		[Settings("Четность")]
		public enum LinkParity
		{
			[Settings("Нет")]
			None = 0,
			[Settings("Чет.")]
			Even = 3,
			[Settings("Нечет.")]
			Odd = 2,
		}

		/// <summary>
		/// Конфигурация ТМДА
		/// </summary>
        [ExcludeObfuscation]
        [TypeConverter(typeof(PropertySorter))]
		public class EditConfig
		{
			/// <summary>
			/// Link settings travel with the config object, but they are never sent to the device;
			/// after a read they are replaced by the dialog's current ones.
			/// </summary>
			EditLinkParams _linkParams = new EditLinkParams();

			[ClientTK16L.PropertyGrid.PropertyOrder(10)]
			[System.ComponentModel.Category("1.Параметры связи")]
			[System.ComponentModel.DisplayName("Параметры связи")]
			[Description("Параметры связи c ТМДА")]
			public EditLinkParams LinkParams
			{
				get { return _linkParams; }
				set { _linkParams = value; }
			}

			/// <summary>
			/// Device-side Modbus address, written as the first data byte of the 0x130 block.
			/// </summary>
			byte _baseAddress = 48;

			[ClientTK16L.PropertyGrid.PropertyOrder(20)]
			[System.ComponentModel.Category("2.Параметры ТМДА")]
			[System.ComponentModel.DisplayName("Базовый Modbus адрес")]
			[Description("Базовый Modbus адрес")]
			public byte BaseAddress
			{
				get { return _baseAddress; }
				set { _baseAddress = value; }
			}

			LinkBaudRate _baudRate = LinkBaudRate.Baud9600;

			[ClientTK16L.PropertyGrid.PropertyOrder(30)]
            [System.ComponentModel.Category("2.Параметры ТМДА")]
            [TypeConverter(typeof(EnumTypeConverter))]
			[System.ComponentModel.DisplayName("Скорость")]
			[Description("Скорость передачи данных")]
			public LinkBaudRate BaudRate
			{
				// Each speed change recomputes both delays as 3.5 character times in ms, with 10
				// bits per character plus one for parity. For example, 9600 with even parity gives
				// 3.5*11*1000/9600 = 4.01, rounded to 4.0, so ReceiveDelay = 4.0 and SendDelay =
				// 5.0. At 1200 with no parity, 29.2 is clamped to 25; at 115200, 0.3 is raised to
				// 2.
				get { return _baudRate; }
				set 
				{ 
					_baudRate = value;
					int countBit = 10;
					if (_parity != LinkParity.None)
					{
						countBit++;
					}
					// Reads _parity, so the parity setter must store its value before it calls
					// this setter again.
					double receiveDelay = 3.5 * (countBit * 1000d / GetBaudRate(_baudRate));
					receiveDelay = Math.Round(receiveDelay, 1);
					if (receiveDelay < 2)
					{
						receiveDelay = 2;
					}
					if (receiveDelay > 25)
					{
						receiveDelay = 25;
					}
					ReceiveDelay = receiveDelay;
					SendDelay = ReceiveDelay + 1;
				}
			}

			LinkParity _parity = LinkParity.Even;

			[ClientTK16L.PropertyGrid.PropertyOrder(40)]
            [System.ComponentModel.Category("2.Параметры ТМДА")]
			[System.ComponentModel.DisplayName("Четность")]
			[Description("Четность при передаче данных")]
            [TypeConverter(typeof(EnumTypeConverter))]
			public LinkParity Parity
			{
				get { return _parity; }
				set 
				{ 
					_parity = value;
					// Self-assignment re-runs the BaudRate setter so the delays are recomputed for
					// the new parity.
					BaudRate = BaudRate;
				}
			}

			/// <summary>
			/// Milliseconds, sent to the device as tenths of a millisecond in one byte, so 25 ms
			/// becomes 250 and still fits.
			/// </summary>
			double _receiveDelay = 4.5;

			[ClientTK16L.PropertyGrid.PropertyOrder(50)]
            [System.ComponentModel.Category("2.Параметры ТМДА")]
			[System.ComponentModel.DisplayName("Пауза на приеме, мс")]
			[Description("Максимальная пауза при приеме байта. Время приема 3.5 байтов. Расчитывается автоматически при изменении скорости или четности")]
            [TypeConverter(typeof(BorderConverter<DoubleConverter>))]
			[Settings(MinValue = 2, MaxValue = 25)]
			public double ReceiveDelay
			{
				get { return _receiveDelay; }
				set { _receiveDelay = value; }
			}

			/// <summary>
			/// Always set one ms above ReceiveDelay when speed or parity changes; it can still be
			/// edited separately afterwards.
			/// </summary>
			double _sendDelay = 5.5;

			[ClientTK16L.PropertyGrid.PropertyOrder(60)]
			[System.ComponentModel.Category("2.Параметры ТМДА")]
			[System.ComponentModel.DisplayName("Пауза при передаче, мс")]
			[Description("Максимальная пауза при передаче байта. Время приема 3.5 байтов + 1 мс. Расчитывается автоматически при изменении скорости или четности")]
			[Settings(MinValue = 2, MaxValue = 25)]
            [TypeConverter(typeof(BorderConverter<DoubleConverter>))]
			public double SendDelay
			{
				get { return _sendDelay; }
				set { _sendDelay = value; }
			}

			/// <summary>
			/// Written as one byte per channel, so values above 255 would be truncated; the
			/// Settings range keeps it within 1..255.
			/// </summary>
			ushort _timeSetTIR = 50;

			[ClientTK16L.PropertyGrid.PropertyOrder(70)]
            [System.ComponentModel.Category("2.Параметры ТМДА")]
			[System.ComponentModel.DisplayName("Время определения ТИР, мс")]
			[Description("Минимальное время распознавания состояния для ТИР")]
            [TypeConverter(typeof(BorderConverter<UInt16Converter>))]
			[Settings(MinValue = 1, MaxValue = 255)]
			public ushort TimeSetTIR
			{
				get { return _timeSetTIR; }
				set { _timeSetTIR = value; }
			}

			/// <summary>
			/// Sent as tens of milliseconds in one byte: 500 -&gt; 50, and the maximum 2550 -&gt;
			/// 255. When read back, any remainder below 10 ms is lost.
			/// </summary>
			ushort _timeSetTS = 500;

			[ClientTK16L.PropertyGrid.PropertyOrder(80)]
			[System.ComponentModel.Category("2.Параметры ТМДА")]
			[System.ComponentModel.DisplayName("Время определения ТС, мс")]
			[Description("Минимальное время распознавания состояния для ТС")]
			[Settings(MinValue = 1, MaxValue = 2550)]
            [TypeConverter(typeof(BorderConverter<UInt16Converter>))]
			public ushort TimeSetTS
			{
				get { return _timeSetTS; }
				set { _timeSetTS = value; }
			}

			[ClientTK16L.PropertyGrid.PropertyOrder(90)]
			[System.ComponentModel.Category("2.Параметры ТМДА")]
			[System.ComponentModel.DisplayName("Коэффициент усиления ТИТ")]
			[Description("Коэффициент усиления для ТИТ")]
            [TypeConverter(typeof(EnumTypeConverter))]
			public KoeffGain KoeffGainTIT { get; set; }

			/// <summary>
			/// Written big-endian, once for each of eight channels; DecodeReadConfig reads back
			/// only the first copy.
			/// </summary>
			ushort _koeffKalibrTIT = 34133;

			[ClientTK16L.PropertyGrid.PropertyOrder(100)]
			[System.ComponentModel.Category("2.Параметры ТМДА")]
			[System.ComponentModel.DisplayName("Коэффициент калибровки ТИТ")]
			[Description("Коэффициент калибровки для ТИТ")]
			public ushort KoeffKalibrTIT
			{
				get { return _koeffKalibrTIT; }
				set { _koeffKalibrTIT = value; }
			}

			byte _periodPollTS = 10;

			[ClientTK16L.PropertyGrid.PropertyOrder(110)]
			[System.ComponentModel.Category("2.Параметры ТМДА")]
			[System.ComponentModel.DisplayName("Частота обработки ТС, мс")]
			[Description("Частота вызова подпрограммы обработки всех ТС")]
			[Settings(MinValue = 1)]
            [TypeConverter(typeof(BorderConverter<ByteConverter>))]
			public byte PeriodPollTS
			{
				get { return _periodPollTS; }
				set { _periodPollTS = value; }
			}

			byte _periodPollTIR = 1;

			[ClientTK16L.PropertyGrid.PropertyOrder(120)]
			[System.ComponentModel.Category("2.Параметры ТМДА")]
			[System.ComponentModel.DisplayName("Опрос ТИР")]
			[Description("Частота выборок для ТИР, мс")]
            [TypeConverter(typeof(BorderConverter<ByteConverter>))]
			[Settings(MinValue = 1)]
			public byte PeriodPollTIR
			{
				get { return _periodPollTIR; }
				set { _periodPollTIR = value; }
			}

			/// <summary>
			/// Sent inverted: the device byte is 0 when tracking is on and 1 when it is off.
			/// </summary>
			bool _checkPower = true;

			[ClientTK16L.PropertyGrid.PropertyOrder(130)]
			[System.ComponentModel.Category("2.Параметры ТМДА")]
			[System.ComponentModel.DisplayName("Слежение за питанием")]
			[Description("Режим отслеживания сбоя питания")]
			public bool CheckPower
			{
				get { return _checkPower; }
				set { _checkPower = value; }
			}

			/// <summary>
			/// Turns the enum into bits per second for the delay calculation; any value outside the
			/// enum falls back to 9600.
			/// </summary>
			int GetBaudRate(LinkBaudRate baudRate)
			{
				switch (baudRate)
				{
					case LinkBaudRate.Baud1200:
						return 1200;
					case LinkBaudRate.Baud2400:
						return 2400;
					case LinkBaudRate.Baud4800:
						return 4800;
					case LinkBaudRate.Baud9600:
						return 9600;
					case LinkBaudRate.Baud19200:
						return 19200;
					case LinkBaudRate.Baud38400:
						return 38400;
					case LinkBaudRate.Baud57600:
						return 57600;
					case LinkBaudRate.Baud115200:
						return 115200;
				}
				return 9600;
			}
		}

		/// <summary>
		/// Коэффициент усиления для ТИТ
		/// </summary>
        [ExcludeObfuscation]
		[Serializable]
		[Settings("Коэффициент усиления ТИТ")]
		public enum KoeffGain
		{
			[Settings("1")]
			Gain1 = 0,
			[Settings("2")]
			Gain2 = 1,
			[Settings("4")]
			Gain4 = 2,
			[Settings("8")]
			Gain8 = 3,
			[Settings("16")]
			Gain16 = 4,
			[Settings("0.5")]
			Gain05 = 5,
		}

		/// <summary>
		/// Outcome of a read or write exchange; None is the starting value before any frame is
		/// sent.
		/// </summary>
		enum CommandResult
		{
			[Settings("None")]
			None,
			[Settings("OK")]
			OK,
			[Settings("NotAnswer")]
			NotAnswer,
			[Settings("IncorrectAnswer")]
			IncorrectAnswer,
		}

		/// <summary>
		/// Static, so edits and read results stay while the process runs and are shown again the
		/// next time the dialog opens; only btnDefault replaces it.
		/// </summary>
		static EditConfig _editConfig = new EditConfig();

		/// <summary>
		/// Device address used when the link type is not IP485; set by Init before the form loads.
		/// </summary>
		string _ipAddress = String.Empty;
		/// <summary>
		/// Scratch space shared by all frame builders and by SendCommand's receive, so each frame
		/// is consumed before the next is built. 300 bytes covers the largest reply, 3 + 102 + 2 =
		/// 107 bytes.
		/// </summary>
		byte[] _buffer = new byte[300];

		public ConfigTMDA()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Entry point: Init must run before ShowDialog, because ShowDialog raises Load, and by
		/// then OpenPort needs the address.
		/// </summary>
		public static void ShowConfig(string ipAddress)
		{
			ConfigTMDA dlg = new ConfigTMDA();
			dlg.Init(ipAddress);
			dlg.ShowDialog();
		}

		void Init(string ipAddress)
		{
			_ipAddress = ipAddress;
		}

		void ConfigTMDA_Load(object sender, EventArgs e)
		{
			RefreshConfig();
		}

		void propsConfig_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			// Redraws the grid so values changed by other setters show up, such as the delays
			// after a speed or parity edit, or the forced link values when ServiceMode is set.
			propsConfig.Refresh();
		}

		void btnDefault_Click(object sender, EventArgs e)
		{
			// A fresh EditConfig also brings fresh default link parameters, so the chosen line and
			// address are reset as well.
			_editConfig = new EditConfig();
			RefreshConfig();
		}

		void btnReadConfig_Click(object sender, EventArgs e)
		{
			Cursor currentCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			btnReadConfig.Enabled = false;
			try
			{
				CommandResult commandResult;
				EditConfig config;
				ReadConfig(_editConfig.LinkParams, out commandResult, out config);
				// None and NotAnswer are both reported as no answer; exceptions from the port fall
				// through to the catch below.
				if (commandResult == CommandResult.NotAnswer || (commandResult == CommandResult.None))
				{
					Common.ShowError("Нет ответа от ТМДА");
					return;
				}
				else if (commandResult == CommandResult.IncorrectAnswer)
				{
					Common.ShowError("Некорректный ответ от ТМДА");
					return;
				}
				// The decoded config carries default link parameters, so the current ones are
				// kept; otherwise the next read or write would go to the default line and address.
				config.LinkParams = _editConfig.LinkParams;
				_editConfig = config;
				RefreshConfig();
				Common.ShowInfo("Чтение параметров ТМДА - ОК");
			}
			catch (Exception ex)
			{
				Common.ShowException("Чтение параметров ТМДА", ex);
			}
			finally
			{
				btnReadConfig.Enabled = true;
				Cursor.Current = currentCursor;
			}
		}

		void btnSaveConfig_Click(object sender, EventArgs e)
		{
			// Writing changes the device, so the user must confirm first; Cancel leaves everything
			// untouched.
			if (MessageBox.Show("Записать параметры ТМДА ?", "Сохранение", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
			{
				return;
			}
			Cursor currentCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			btnSaveConfig.Enabled = false;
			try
			{
				CommandResult commandResult;
				// Sends the whole current grid object, including values edited by hand after a
				// read.
				WriteConfig(_editConfig, out commandResult);
				if (commandResult == CommandResult.NotAnswer || (commandResult == CommandResult.None))
				{
					Common.ShowError("Нет ответа от ТМДА");
					return;
				}
				else if (commandResult == CommandResult.IncorrectAnswer)
				{
					Common.ShowError("Некорректный ответ от ТМДА");
					return;
				}
				Common.ShowInfo("Запись параметров ТМДА - ОК");
			}
			catch (Exception ex)
			{
				Common.ShowException("Запись параметров ТМДА", ex);
			}
			finally
			{
				btnSaveConfig.Enabled = true;
				Cursor.Current = currentCursor;
			}
		}

		/// <summary>
		/// Sends block 0x100 and then block 0x130, and the second only if the first reply passed
		/// CheckAnswer. Any failure stops at once, so the first block can be written while the
		/// second is not. The port is closed in finally even when an exception propagates to the
		/// caller.
		/// </summary>
		void WriteConfig(EditConfig config, out CommandResult commandResult)
		{
			Common.Log(String.Format("ConfigTMDA.WriteConfigTMDA, Config=({0})", EditConfigToStr(config)));
			commandResult = CommandResult.None;
			Remote_IP485_Port remotePort = null;
			try
			{
				remotePort = OpenPort(config.LinkParams);
				byte[] cmnd = CommandWriteConfig1(config);
				byte[] answer;
				SendCommand(remotePort, cmnd, out answer);
				// Zero length covers both an empty read and a null answer, which is reported as no
				// answer rather than a bad one.
				if (DataUtils.Length(answer) == 0)
				{
					commandResult = CommandResult.NotAnswer;
					Common.LogError("ConfigTMDA.WriteConfigTMDA - Fail, Not answer");
					return;
				}
				if (!DecodeWriteConfig1(answer, config.LinkParams))
				{
					commandResult = CommandResult.IncorrectAnswer;
					Common.LogError("ConfigTMDA.WriteConfigTMDA - Fail, Incorrect answer");
					return;
				}
				cmnd = CommandWriteConfig2(config);
				SendCommand(remotePort, cmnd, out answer);
				if (DataUtils.Length(answer) == 0)
				{
					commandResult = CommandResult.NotAnswer;
					Common.LogError("ConfigTMDA.WriteConfigTMDA - Fail, Not answer");
					return;
				}
				if (!DecodeWriteConfig2(answer, config.LinkParams))
				{
					commandResult = CommandResult.IncorrectAnswer;
					Common.LogError("ConfigTMDA.WriteConfigTMDA - Fail, Incorrect answer");
					return;
				}
				commandResult = CommandResult.OK;
			}
			finally
			{
				if (remotePort != null)
				{
					if (remotePort.IsOpen)
					{
						remotePort.Close();
					}
				}
			}
			// Reached only after both blocks succeed, because every failure path returns from
			// inside the try.
			Common.Log(String.Format("ConfigTMDA.WriteConfigTMDA - OK, CommandResult={0}", commandResult.EnumToStr()));
		}

		Remote_IP485_Port OpenPort(EditLinkParams linkParams)
		{
			// Non-IP485 links go through the device whose address was given to ShowConfig; IP485
			// links use their own IPAddress.
			string ipAddress = _ipAddress;
			if (linkParams.LineType == LineType.IP485)
			{
				ipAddress = linkParams.IPAddress;
			}
			ushort tcpPort = GetTcpPort(linkParams.LineType, linkParams.LineNumber, linkParams.DeviceType);
			Remote_IP485_Port remotePort = new Remote_IP485_Port(ipAddress, tcpPort, (byte)linkParams.LineNumber, true);
			remotePort.Open();
			uint baudRate;
			System.IO.Ports.Parity parity;
			// The serial line is always set to 8 data bits and one stop bit; only speed and parity
			// come from the link settings.
			linkParams.GetParams(out baudRate, out parity);
			remotePort.SetReadPortSettings((int)baudRate, 8, System.IO.Ports.StopBits.One, parity, true, true, true);
			remotePort.SetPortTimeouts(50, 0, 3000, 0, UInt32.MaxValue);
			return remotePort;
		}

		ushort GetTcpPort(LineType lineType, LineNumber lineNumber, DeviceType deviceType)
		{
			if (lineType == LineType.RS232)
			{
				// RS232 ports count down from 10000 by 1000 per line: Line1 -> 9000, Line4 ->
				// 6000.
				return (ushort)(10000 - ((int)lineNumber * 1000)); 
			}
			return Common.GetTcpPort((byte)lineNumber, deviceType);
		}

		void RefreshConfig()
		{
			// Re-assigning SelectedObject is needed whenever _editConfig is replaced, because the
			// grid keeps a reference to the old object.
			propsConfig.SelectedObject = _editConfig;
			propsConfig.Refresh();
		}

		/// <summary>
		/// Asks for device info (function 17) first, and reads the configuration block only if that
		/// reply passes the address, function and CRC checks. config stays null on any failure, and
		/// the port is always closed.
		/// </summary>
		void ReadConfig(EditLinkParams linkParams, out CommandResult commandResult, out EditConfig config)
		{
			Common.Log(String.Format("ConfigTMDA.ReadConfigTMDA, LinkParams=({0})", EditLinkParamsToStr(linkParams)));
			commandResult = CommandResult.None;
			config = null;
			Remote_IP485_Port remotePort = null;
			try
			{
				remotePort = OpenPort(linkParams);
				byte[] cmnd = CommandReadInfo(linkParams);
				byte[] answer;
				SendCommand(remotePort, cmnd, out answer);
				if (DataUtils.Length(answer) == 0)
				{
					commandResult = CommandResult.NotAnswer;
					Common.LogError("ConfigTMDA.ReadConfigTMDA - Fail, Not answer");
					return;
				}
				if (!DecodeReadInfo(answer, linkParams))
				{
					commandResult = CommandResult.IncorrectAnswer;
					Common.LogError("ConfigTMDA.ReadConfigTMDA - Fail, Incorrect answer");
					return;
				}
				cmnd = CommandReadConfig(linkParams);
				SendCommand(remotePort, cmnd, out answer);
				if (DataUtils.Length(answer) == 0)
				{
					commandResult = CommandResult.NotAnswer;
					Common.LogError("ConfigTMDA.ReadConfigTMDA - Fail, Not answer");
					return;
				}
				if (!DecodeReadConfig(answer, linkParams, out config))
				{
					commandResult = CommandResult.IncorrectAnswer;
					Common.LogError("ConfigTMDA.ReadConfigTMDA - Fail, Incorrect answer");
					return;
				}
				commandResult = CommandResult.OK;
			}
			finally
			{
				if (remotePort != null)
				{
					if (remotePort.IsOpen)
					{
						remotePort.Close();
					}
				}
			}
			Common.Log(String.Format("ConfigTMDA.ReadConfigTMDA - OK, CommandResult={0}, ConfigTMDA=({1})", commandResult.EnumToStr(), EditConfigToStr(config)));
		}

		/// <summary>
		/// Does one write and one read; the answer is whatever that single Read returns, up to 300
		/// bytes, taken from _buffer, which the next frame build overwrites.
		/// </summary>
		void SendCommand(Remote_IP485_Port remotePort, byte[] cmnd, out byte[] answer)
		{
			Common.Log(String.Format("ConfigTMDA.SendCommand, Cmnd=({0})", cmnd.DataToStr(true)));
			remotePort.Write(cmnd, 0, cmnd.Length);
			int countRead = remotePort.Read(ref _buffer, 0, _buffer.Length);
			answer = DataUtils.GetData(_buffer, 0, countRead);
			Common.Log(String.Format("ConfigTMDA.SendCommand - OK, Answer=({0})", answer.DataToStr(true)));
		}

		/// <summary>
		/// The CRC-16 over every byte except the last two must equal those two bytes read low byte
		/// first, the Modbus RTU order. Frames of two bytes or fewer fail.
		/// </summary>
		bool CheckCRC(byte[] cmnd)
		{
			if (DataUtils.Length(cmnd) <= 2)
			{
				return false;
			}
			ushort crcCalc = cmnd.CRC16(0, cmnd.Length - 2);
            int indexCrc = cmnd.Length - 2;
			ushort crcCmnd;
            if (!DataUtils.DataToUInt16(cmnd, ref indexCrc, false, out crcCmnd))
			{
				return false;
			}
			return (crcCalc == crcCmnd);
		}

		/// <summary>
		/// Logging helpers; a null object gives an empty string, so failed reads can still be
		/// logged.
		/// </summary>
		string EditConfigToStr(EditConfig config)
		{
			if (config == null)
			{
				return String.Empty;
			}
			return String.Format("LinkParams=({0}), BaseAddress={1}, BaudRate={2}, Parity={3}, TimeSetTIR={4}, TimeSetTS={5}, KoeffGainTIT={6}, KoeffKalibrTIT={7}, PeriodPollTS={8}, PeriodPollTIR={9}, ReceiveDelay={10}, SendDelay={11}, CheckPower={12}",
				EditLinkParamsToStr(config.LinkParams), config.BaseAddress, config.BaudRate.EnumToStr(), config.Parity.EnumToStr(),
				config.TimeSetTIR, config.TimeSetTS, config.KoeffGainTIT.EnumToStr(), config.KoeffKalibrTIT, 
				config.PeriodPollTS, config.PeriodPollTIR, 
				config.ReceiveDelay, config.SendDelay, config.CheckPower);
		}

		string EditLinkParamsToStr(EditLinkParams linkParams)
		{
			if (linkParams == null)
			{
				return String.Empty;
			}
			return String.Format("LineType={0}, LineNumber={1}, IPAddress={2}, DeviceType={3}, ServiceMode={4}, ModbusAddress={5}, BaudRate={6}, Parity={7}",
				linkParams.LineType.EnumToStr(), linkParams.LineNumber.EnumToStr(), linkParams.IPAddress, 
				linkParams.DeviceType.EnumToStr(), linkParams.ServiceMode, linkParams.ModbusAddress,
				linkParams.BaudRate.EnumToStr(), linkParams.Parity.EnumToStr());
		}

		/// <summary>
		/// Builds write-multiple-registers (function 16) for three registers at 0x130, with a
		/// 6-byte payload: base address, speed/parity byte, receive delay, send delay, power flag
		/// and a zero pad. Register fields are big-endian; the CRC is appended low byte first.
		/// </summary>
		byte[] CommandWriteConfig2(EditConfig config)
		{
            int index = 0;
			DataUtils.ByteToData(config.LinkParams.ModbusAddress, ref _buffer, ref index);
			DataUtils.ByteToData(16, ref _buffer, ref index);
			DataUtils.UInt16ToData(0x130, ref _buffer, ref index, true);
			DataUtils.UInt16ToData(3, ref _buffer, ref index, true);
			DataUtils.ByteToData(6, ref _buffer, ref index);

			DataUtils.ByteToData(config.BaseAddress, ref _buffer, ref index);
			// Speed code in bits 0-2 and parity code in bits 6-7; for example, Baud9600 (3) with
			// Even (3) gives 0xC3.
			byte baudParity = (byte)(((int)config.BaudRate & 7));
			baudParity |= (byte)(((int)config.Parity & 3) << 6);
			DataUtils.ByteToData(baudParity, ref _buffer, ref index);

			// ms to tenths of a ms, truncated: 4.5 -> 45. DecodeReadConfig divides by 10 to undo
			// it.
			byte receiveDelay = (byte)((config.ReceiveDelay * 1000) / 100);
			DataUtils.ByteToData(receiveDelay, ref _buffer, ref index);
			byte sendDelay = (byte)((config.SendDelay * 1000) / 100);
			DataUtils.ByteToData(sendDelay, ref _buffer, ref index);

			byte checkPower = 0;
			if (config.CheckPower == false)
			{
				checkPower = 1;
			}
			DataUtils.ByteToData(checkPower, ref _buffer, ref index);

			DataUtils.ByteToData(0, ref _buffer, ref index);

			ushort crc = _buffer.CRC16(0, index);
			DataUtils.UInt16ToData(crc, ref _buffer, ref index, false);
			return _buffer.GetData(0, index);
		}

		/// <summary>
		/// Function 16 replies are only checked for address, function code and CRC. A Modbus
		/// exception reply has the high bit set on the function, so it fails here and counts as
		/// incorrect.
		/// </summary>
		bool DecodeWriteConfig2(byte[] answer, EditLinkParams linkParams)
		{
			if (!CheckAnswer(answer, 16, linkParams))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds function 16 for 29 registers at 0x100. The 58 data bytes are 16 pairs of TIR time
		/// and TS time/10 (32 bytes), 8 gain codes, 8 big-endian calibration words (16 bytes), then
		/// the TIR and TS poll periods. The same value goes to every channel.
		/// </summary>
		byte[] CommandWriteConfig1(EditConfig config)
		{
			int indexCmnd = 0;
			DataUtils.ByteToData(config.LinkParams.ModbusAddress, ref _buffer, ref indexCmnd);
			DataUtils.ByteToData(16, ref _buffer, ref indexCmnd);
			DataUtils.UInt16ToData(0x100, ref _buffer, ref indexCmnd, true);
			DataUtils.UInt16ToData(29, ref _buffer, ref indexCmnd, true);
			DataUtils.ByteToData(58, ref _buffer, ref indexCmnd);

			for (int index = 0; index < 16; index++)
			{
				DataUtils.ByteToData((byte)config.TimeSetTIR, ref _buffer, ref indexCmnd);
				DataUtils.ByteToData((byte)(config.TimeSetTS / 10), ref _buffer, ref indexCmnd);
			}

			for (int index = 0; index < 8; index++)
			{
				DataUtils.ByteToData((byte)(int)config.KoeffGainTIT, ref _buffer, ref indexCmnd);
			}

			for (int index = 0; index < 8; index++)
			{
				DataUtils.UInt16ToData(config.KoeffKalibrTIT, ref _buffer, ref indexCmnd, true);
			}

			DataUtils.ByteToData(config.PeriodPollTIR, ref _buffer, ref indexCmnd);
			DataUtils.ByteToData(config.PeriodPollTS, ref _buffer, ref indexCmnd);

			ushort crc = _buffer.CRC16(0, indexCmnd);
			DataUtils.UInt16ToData(crc, ref _buffer, ref indexCmnd, false);
			return _buffer.GetData(0, indexCmnd);
		}

		bool DecodeWriteConfig1(byte[] answer, EditLinkParams linkParams)
		{
			if (!CheckAnswer(answer, 16, linkParams))
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Function 17 frame, address and function code only; its reply serves just to confirm the
		/// device answers before the real read.
		/// </summary>
		byte[] CommandReadInfo(EditLinkParams linkParams)
		{
			int indexCmnd = 0;
			DataUtils.ByteToData(linkParams.ModbusAddress, ref _buffer, ref indexCmnd);
			DataUtils.ByteToData(17, ref _buffer, ref indexCmnd);

			ushort crc = _buffer.CRC16(0, indexCmnd);
			DataUtils.UInt16ToData(crc, ref _buffer, ref indexCmnd, false);
			return _buffer.GetData(0, indexCmnd);
		}

		bool DecodeReadInfo(byte[] answer, EditLinkParams linkParams)
		{
			if (!CheckAnswer(answer, 17, linkParams))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Read holding registers (function 3) for 51 registers from 0x100, i.e. 102 data bytes,
		/// which covers both the 0x100 block and the 0x130 block.
		/// </summary>
		byte[] CommandReadConfig(EditLinkParams linkParams)
		{
			int indexCmnd = 0;
			DataUtils.ByteToData(linkParams.ModbusAddress, ref _buffer, ref indexCmnd);
			DataUtils.ByteToData(3, ref _buffer, ref indexCmnd);
			DataUtils.UInt16ToData(0x100, ref _buffer, ref indexCmnd, true);
			DataUtils.UInt16ToData(51, ref _buffer, ref indexCmnd, true);

			ushort crc = _buffer.CRC16(0, indexCmnd);
			DataUtils.UInt16ToData(crc, ref _buffer, ref indexCmnd, false);
			return _buffer.GetData(0, indexCmnd);
		}

		/// <summary>
		/// Data starts at reply index 3, after address, function and byte count, so register 0x100
		/// + n sits at index 3 + 2n. The fixed offsets follow the write layout: 35 = 3 + 32
		/// (gains), 43 = 35 + 8 (calibration), 59 = 43 + 16 (periods), and 99 = 3 + 96 (register
		/// 0x130). Only the first channel's values are read.
		/// </summary>
		bool DecodeReadConfig(byte[] answer, EditLinkParams linkParams, out EditConfig config)
		{
			config = new EditConfig();
			if (!CheckAnswer(answer, 3, linkParams))
			{
				return false;
			}
			int indexAnswer = 3;
			byte data;
			if (!answer.DataToByte(ref indexAnswer, out data))
			{
				return false;
			}
			config.TimeSetTIR = data;

			if (!answer.DataToByte(ref indexAnswer, out data))
			{
				return false;
			}
			config.TimeSetTS = (ushort)(data * 10);

			indexAnswer = 35;
			if (!answer.DataToByte(ref indexAnswer, out data))
			{
				return false;
			}
			config.KoeffGainTIT = (KoeffGain)data;
			// An undefined gain code gives empty Settings text and is treated as a bad reply.
			if (DataUtils.Length(SettingsAttribute.EnumToStr(config.KoeffGainTIT)) == 0)
			{
				return false;
			}

			indexAnswer = 43;
			ushort data16;
			if (!answer.DataToUInt16(ref indexAnswer, true, out data16))
			{
				return false;
			}
			config.KoeffKalibrTIT = data16;

			indexAnswer = 59;
			if (!answer.DataToByte(ref indexAnswer, out data))
			{
				return false;
			}
			config.PeriodPollTIR = data;

			if (!answer.DataToByte(ref indexAnswer, out data))
			{
				return false;
			}
			config.PeriodPollTS = data;

			indexAnswer = 99;
			if (!answer.DataToByte(ref indexAnswer, out data))
			{
				return false;
			}
			config.BaseAddress = data;

			if (!answer.DataToByte(ref indexAnswer, out data))
			{
				return false;
			}
			// Setting BaudRate, then Parity, recomputes the delays; the device's own delays are
			// read afterwards and overwrite them, so this order must be kept.
			config.BaudRate = (LinkBaudRate)(data & 7);
			if (DataUtils.Length(SettingsAttribute.EnumToStr(config.BaudRate)) == 0)
			{
				return false;
			}
			config.Parity = (LinkParity)((data >> 6) & 3);
			if (DataUtils.Length(SettingsAttribute.EnumToStr(config.Parity)) == 0)
			{
				return false;
			}

			if (!answer.DataToByte(ref indexAnswer, out data))
			{
				return false;
			}
			// Tenths of a ms back to ms: 40 -> 4.0.
			config.ReceiveDelay = (((double)data) * 100) / 1000;
			
			if (!answer.DataToByte(ref indexAnswer, out data))
			{
				return false;
			}
			config.SendDelay = (((double)data) * 100) / 1000;

			if (!answer.DataToByte(ref indexAnswer, out data))
			{
				return false;
			}
			// Inverse of the write: 0 means power tracking is on.
			config.CheckPower = (data == 0);
			return true;
		}

		/// <summary>
		/// Checks the first byte against the link's ModbusAddress and the second against the
		/// expected function, then checks the CRC. Reply length and contents are not checked here.
		/// </summary>
		bool CheckAnswer(byte[] answer, byte function, EditLinkParams linkParams)
		{
			int indexAnswer = 0;
			byte dataAnswer;
			if (!answer.DataToByte(ref indexAnswer, out dataAnswer))
			{
				return false;
			}
			if (dataAnswer != linkParams.ModbusAddress)
			{
				return false;
			}
			if (!answer.DataToByte(ref indexAnswer, out dataAnswer))
			{
				return false;
			}
			if (dataAnswer != function)
			{
				return false;
			}
			if (!CheckCRC(answer))
			{
				return false;
			}
			return true;
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Controls of the dialog; Dispose releases the component container holding the image list.
		/// </summary>
		IContainer components;
		Button btnReadConfig;
		GroupBox groupBox1;
		Button btnClose;
		ImageList imageList;
		System.Windows.Forms.PropertyGrid propsConfig;
		Button btnDefault;
		Button btnSaveConfig;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out the grid and buttons and wires the Click, PropertyValueChanged and Load
		/// handlers. AcceptButton makes Enter start a read, and btnClose simply closes the dialog
		/// with OK.
		/// </summary>
		void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigTMDA));
			this.btnReadConfig = new Button();
			this.imageList = new ImageList(this.components);
			this.groupBox1 = new GroupBox();
			this.propsConfig = new System.Windows.Forms.PropertyGrid();
			this.btnClose = new Button();
			this.btnDefault = new Button();
			this.btnSaveConfig = new Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnReadConfig
			// 
			this.btnReadConfig.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnReadConfig.ImageIndex = 0;
			this.btnReadConfig.ImageList = this.imageList;
			this.btnReadConfig.Location = new System.Drawing.Point(383, 28);
			this.btnReadConfig.Name = "btnReadConfig";
			this.btnReadConfig.Size = new System.Drawing.Size(80, 23);
			this.btnReadConfig.TabIndex = 1;
			this.btnReadConfig.Text = "Считать";
			this.btnReadConfig.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnReadConfig.UseVisualStyleBackColor = true;
			this.btnReadConfig.Click += new EventHandler(this.btnReadConfig_Click);
			// 
			// imageList
			// 
			this.imageList.ImageStream = (ImageListStreamer)resources.GetObject("imageList.ImageStream");
			this.imageList.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
			this.imageList.Images.SetKeyName(1, "pencil_16.bmp");
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.propsConfig);
			this.groupBox1.Location = new System.Drawing.Point(12, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(351, 375);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Параметры ТМДА";
			// 
			// propsConfig
			// 
			this.propsConfig.Dock = DockStyle.Fill;
			this.propsConfig.HelpBackColor = System.Drawing.SystemColors.Info;
			this.propsConfig.Location = new System.Drawing.Point(3, 16);
			this.propsConfig.Name = "propsConfig";
			this.propsConfig.Size = new System.Drawing.Size(345, 356);
			this.propsConfig.TabIndex = 15;
			this.propsConfig.PropertyValueChanged += new PropertyValueChangedEventHandler(this.propsConfig_PropertyValueChanged);
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = DialogResult.OK;
			this.btnClose.Location = new System.Drawing.Point(383, 149);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(80, 23);
			this.btnClose.TabIndex = 4;
			this.btnClose.Text = "Закрыть";
			this.btnClose.UseVisualStyleBackColor = true;
			// 
			// btnDefault
			// 
			this.btnDefault.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnDefault.Location = new System.Drawing.Point(383, 109);
			this.btnDefault.Name = "btnDefault";
			this.btnDefault.Size = new System.Drawing.Size(80, 23);
			this.btnDefault.TabIndex = 5;
			this.btnDefault.Text = "Сбросить";
			this.btnDefault.UseVisualStyleBackColor = true;
			this.btnDefault.Click += new EventHandler(this.btnDefault_Click);
			// 
			// btnSaveConfig
			// 
			this.btnSaveConfig.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnSaveConfig.ImageIndex = 1;
			this.btnSaveConfig.ImageList = this.imageList;
			this.btnSaveConfig.Location = new System.Drawing.Point(383, 68);
			this.btnSaveConfig.Name = "btnSaveConfig";
			this.btnSaveConfig.Size = new System.Drawing.Size(80, 23);
			this.btnSaveConfig.TabIndex = 6;
			this.btnSaveConfig.Text = "Сохранить";
			this.btnSaveConfig.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnSaveConfig.UseVisualStyleBackColor = true;
			this.btnSaveConfig.Click += new EventHandler(this.btnSaveConfig_Click);
			// 
			// ConfigTMDA
			// 
			this.AcceptButton = this.btnReadConfig;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(482, 399);
			this.Controls.Add(this.btnSaveConfig);
			this.Controls.Add(this.btnDefault);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnReadConfig);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfigTMDA";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Параметры ТМДА";
			this.Load += new EventHandler(this.ConfigTMDA_Load);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
