using System;
using System.IO;
using Quarerio.Common;
using Quarerio.Common.Shared;
using Quarerio.Common.Zlib;
using Quarerio.Public;

namespace Quarerio.Protocols.TK16L
{
	/// <summary>
	/// Builds command frames for the kernel and checks and unpacks the kernel's replies. A frame is
	/// a 2-byte command code, a 2-byte body length and the body. It gets a trailing CRC16 when
	/// PowerCrc is set, and its body is encrypted through _crypto when PowerCryptoKey is set. Every
	/// Command method writes into the shared _buffer, and IsValidSize uses the shared cipher, so
	/// one instance must not be used by several threads at once.
	/// </summary>
	public class ClientCommand
	{
		// ReSharper disable InconsistentNaming

		private readonly DES_ENC _crypto = new DES_ENC();

		#region Command decode functions

		/// <summary>
		///  Выполняет аутентификацию клиента. Ответом на эту команду является <see cref="CommandReceive.Login"/>.
		/// Такой ответ на эту команду означает, что клиент успешно аутентифицирован и теперь может отправлять другие команды (начиная с версии протокола 5)
		/// Данная команда может исполняться только по защищённым каналам связи. Для протокола (начиная с версии 5)
		/// при работе с ядром по незащищённым каналам будет принимать только команду ModuleStartDataTransfer2.
		/// </summary>
		/// <param name="password">пароль на аутентификацию клиента для ядра</param>
		/// <returns>сформированный массив байтов - команда для ядра</returns>
		public byte[] CommandLogin(string password)
		{
			TK16LDataUtils.StringToData(password, ref _buffer, 0);
			// The body length is the character count of password, so password must not be null.
			// The frame stays consistent only while StringToData writes one byte per character.
			// Login is never encrypted.
			return GetCommandData(CommandTransmit.Login, _buffer, password.Length);
		}

		/// <summary>
		/// Декодирует результат Login.
		/// Если вернулось true, то клиент успешно аутентифицирован и теперь может отправлять другие команды (начиная с версии протокола 5).
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру.
		/// Должна быть команда <see cref="CommandReceive.Login"/> вида [Byte0: 0x00, Byte1: 0x00]</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeLogin(byte[] cmnd)
		{
			// Every decoder calls IsValidSize first, which checks the length and CRC and decrypts
			// the body; only after that is the command code compared.
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.Login))
			{
				return false;
			}
			// A valid Login reply is header only, so any body rejects it.
			if (cmnd.Length != 4)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Реализация команды запроса версии протокола у ядра. Ответом на эту команду является <see cref="CommandReceive.ProtocolVersion"/>
		/// </summary>
		/// <returns>сформированный массив байтов - команда для ядра</returns>
		public byte[] CommandProtocolVersion()
		{
			return GetCommandData(CommandTransmit.ProtocolVersion, null, 0);
		}

		/// <summary>
		/// Реализация декодирования ответа ядра на команду <see cref="CommandProtocolVersion"/>. Ответом на эту команду является <see cref="CommandReceive.ProtocolVersion"/>.
		/// Если вернулось true, то функция корректно распознала входящий массив <paramref name="cmnd"/>.
		/// При этом внешней переменной <paramref name="version"/> присваивается значение из принятой команды.
		/// Если принятый массив не распознан, возвращается false.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.ProtocolVersion"/></param>
		/// <param name="version">версия протокола, предоставяемого сервером (поставлятеся значением в случае успешного разбора комнады)</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeProtocolVersion(byte[] cmnd, out UInt16 version)
		{
			// version is 1 on every false return, not 0.
			version = 1;
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.ProtocolVersion))
			{
				return false;
			}
			// 6 = header plus the 2-byte version.
			if (cmnd.Length != 6)
			{
				return false;
			}
			int offset = 4;
			version = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
			return true;
		}

		/// <summary>
		/// Реализация команды для синхронизации времени. Ответом на эту команду является <see cref="CommandReceive.SetDateTimeStart"/>.
		/// Время передается на основе корректированного значения времени сервера. Для корректировки необходимо вычислить разницу между значением времени, полученного в результате декодирования команды SetDateTime, и текущим значением времени сервера.
		/// </summary>
		/// <param name="deltaDateTime">количество секунд, на которое нужно скорректировать время сервера</param>
		/// <param name="delayChannel">количество миллисекул, потраченных на доставку пакета до ядра</param>
		/// <returns>сформированный массив байтов - команда для ядра</returns>
		public byte[] CommandSetDateTimeStart(Int64 deltaDateTime, UInt16 delayChannel)
		{
			int offset = 0;
			TK16LDataUtils.Int64ToData(deltaDateTime, ref _buffer, offset); offset += sizeof(Int64);
			TK16LDataUtils.UInt16ToData(delayChannel, ref _buffer, offset); offset += sizeof(UInt16);
			// The body is 10 bytes: an 8-byte delta followed by a 2-byte delay.
			return GetCommandData(CommandTransmit.SetDateTimeStart, _buffer, offset);
		}

		/// <summary>
		/// Декодирование функция для <see cref="CommandReceive.SetDateTimeStart"/>. Вызывается сразу после получения ответа на команду SetDateTime,
		/// так как ядро в ответ на команду SetDateTime отвечает сразу. То есть при получении результата команды вызывается только функция DecodeSetDateTimeAskForValue.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.SetDateTimeStart"/></param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeSetDateTimeAskForValue(byte[] cmnd)
		{
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.SetDateTimeStart))
			{
				return false;
			}
			if (cmnd.Length != 4)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Записать новое системное время в ядро. Ответом на эту команду является <see cref="CommandReceive.SetDateTimeValue"/>.
		/// </summary>
		/// <param name="dateTime">дата и время для записи в ядро</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandSetDateTimeValue(DateTime dateTime)
		{
			Int64 timeStamp = TK16LDataUtils.DateTimeToTimeStamp(dateTime);
			int offset = 0;
			TK16LDataUtils.Int64ToData(timeStamp, ref _buffer, offset); offset += sizeof(Int64);
			return GetCommandData(CommandTransmit.SetDateTimeValue, _buffer, offset);
		}

		/// <summary>
		/// Декодирование функция для <see cref="CommandReceive.SetDateTimeValue"/>.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.SetDateTimeValue"/></param>
		/// <param name="deltaDateTime">количество секунд, на которое нужно скорректировать время сервера</param>
		/// <param name="delayChannel">количество миллисекул, потраченных на доставку команды до ядра</param>
		/// <param name="errorCode">код ошибки</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeSetDateTimeComplete(byte[] cmnd, out Int64 deltaDateTime, out UInt16 delayChannel, out ErrorCode errorCode)
		{
			deltaDateTime = 0;
			delayChannel = 0;
			errorCode = ErrorCode.OK;
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.SetDateTimeValue))
			{
				return false;
			}
			// 15 bytes: header (4), delta (8), channel delay (2), error code (1).
			if (cmnd.Length != 4 + sizeof(Int64) + sizeof(UInt16) + 1)
			{
				return false;
			}
			int offset = 4;
			deltaDateTime = TK16LDataUtils.DataToInt64(cmnd, offset); offset += sizeof(Int64);
			delayChannel = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
			errorCode = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, offset); offset++;
			return true;
		}

		/// <summary>
		/// Реализация команды для синхронизации времени (2). Ответом на эту команду является <see cref="CommandReceive.SetDateTimeStart2"/>.
		/// </summary>
		/// <param name="maxSecDeltaDateTime">максимальное расхождение времени в секундах</param>
		/// <param name="minMSecDeltaDateTime">минимальное расхождение времени в миллисекундах</param>
		/// <param name="delayChannel">количество миллисекул, потраченных на доставку пакета до ядра</param>
		/// <param name="password">пароль</param>
		/// <returns>сформированный массив байтов - команда для ядра</returns>
		public byte[] CommandSetDateTimeStart2(UInt32 maxSecDeltaDateTime, UInt32 minMSecDeltaDateTime, UInt16 delayChannel, string password)
		{
			// Body: max delta (4), min delta (4), channel delay (2), length byte, password. A
			// 6-character password gives 17 bytes.
			int offset = 0;
			TK16LDataUtils.UInt32ToData(maxSecDeltaDateTime, ref _buffer, offset); offset += sizeof(UInt32);
			TK16LDataUtils.UInt32ToData(minMSecDeltaDateTime, ref _buffer, offset); offset += sizeof(UInt32);
			TK16LDataUtils.UInt16ToData(delayChannel, ref _buffer, offset); offset += sizeof(UInt16);
			int len = 0;
			if (password != null)
			{
				len = password.Length;
			}
			// The password length is one byte, so the password must be at most 255 characters.
			// null and empty both send length 0 and no text.
			TK16LDataUtils.ByteToData((byte)len, ref _buffer, offset); offset++;
			if (len > 0)
			{
				TK16LDataUtils.StringToData(password, ref _buffer, offset);
			}
			offset += len;
			return GetCommandData(CommandTransmit.SetDateTimeStart2, _buffer, offset);
		}

		/// <summary>
		/// Декодирование функция для <see cref="CommandReceive.SetDateTimeStart2"/>.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.SetDateTimeStart2"/></param>
		/// <param name="resultCode">код результата</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeSetDateTimeStart2(byte[] cmnd, out byte resultCode)
		{
			resultCode = 0;
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.SetDateTimeStart2))
			{
				return false;
			}
			if (cmnd.Length != 5)
			{
				return false;
			}
			int offset = 4;
			resultCode = TK16LDataUtils.DataToByte(cmnd, offset); offset++;
			return true;
		}

		/// <summary>
		/// Записать новое системное время и настроить часовой пояс в ядре. Ответом на эту команду является <see cref="CommandReceive.SetDateTimeValue2"/>.
		/// </summary>
		/// <param name="dateTime">дата и время для записи в ядро</param>
		/// <param name="timeZone">значение таймзоны</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandSetDateTimeValue2(DateTime dateTime, string timeZone)
		{
			int offset = 0;
			// DateTime1900ToData fills 8 bytes, hence the sizeof(UInt64) step.
			TK16LDataUtils.DateTime1900ToData(dateTime, ref _buffer, offset); offset += sizeof(UInt64);
			// длина таймзоны
			int tzLength = 0;
			if (timeZone != null)
			{
				tzLength = timeZone.Length;
			}
			// The time zone length is one byte, so timeZone must be at most 255 characters; null
			// sends length 0.
			TK16LDataUtils.ByteToData((byte)tzLength, ref _buffer, offset);
			offset++;
			if (tzLength > 0)
			{
				TK16LDataUtils.StringToData(timeZone, ref _buffer, offset);
			}
			offset += tzLength;
			return GetCommandData(CommandTransmit.SetDateTimeValue2, _buffer, offset);
		}

		/// <summary>
		/// Декодирование функция для <see cref="CommandReceive.SetDateTimeValue2"/>.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.SetDateTimeValue2"/></param>
		/// <param name="deltaDateTime">количество секунд, на которое нужно скорректировать время сервера</param>
		/// <param name="delayChannel">количество миллисекул, потраченных на доставку команды до ядра</param>
		/// <param name="errorCode">код ошибки</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeSetDateTimeValue2(byte[] cmnd, out Int64 deltaDateTime, out UInt16 delayChannel, out ErrorCode errorCode)
		{
			deltaDateTime = 0;
			delayChannel = 0;
			errorCode = ErrorCode.OK;
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.SetDateTimeValue2))
			{
				return false;
			}
			// 15 bytes: header (4), delta (8), channel delay (2), error code (1).
			if (cmnd.Length != 4 + sizeof(Int64) + sizeof(UInt16) + 1)
			{
				return false;
			}
			int offset = 4;
			deltaDateTime = TK16LDataUtils.DataToInt64(cmnd, offset); offset += sizeof(Int64);
			delayChannel = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
			errorCode = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, offset); offset++;
			return true;
		}

		/// <summary>
		/// Реализация команды перезагрузки платы ядра. Не имеет результата. Если команда была выполнена успешно, связь с платой будет потеряна
		/// </summary>
		/// <returns>сформированный массив байтов - команда для ядра</returns>
		public byte[] CommandReboot()
		{
			return GetCommandData(CommandTransmit.Reboot, null, 0);
		}

		/// <summary>
		/// Передает данные на модуль обработки на ядро [Outgoing from server to kernel]. Ответом является <see cref="CommandReceive.OutgoingModuleData"/>
		/// </summary>
		/// <param name="packetID">номер пакета</param>
		/// <param name="moduleType">тип модуля</param>
		/// <param name="data">данные для посылки на модуль в ядре</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandOutgoingModuleData(UInt16 moduleType, UInt16 packetID, byte[] data)
		{
			int offset = 0;
			TK16LDataUtils.UInt16ToData(packetID, ref _buffer, offset); offset += sizeof(UInt16);
			int length = 0;
			if (data != null)
			{
				length = data.Length;
			}
			// The length field counts moduleType plus data, not packetID or the field itself.
			// Example: 10 bytes of data give 12 here and a 16-byte body. packetID is written first
			// even though moduleType comes first in the parameter list.
			TK16LDataUtils.UInt16ToData((UInt16)(length + sizeof(UInt16)), ref _buffer, offset); offset += sizeof(UInt16);
			TK16LDataUtils.UInt16ToData(moduleType, ref _buffer, offset); offset += sizeof(UInt16);
			if (length > 0)
			{
				TK16LDataUtils.CopyArray(data, 0, ref _buffer, offset, length);
			}
			offset += length;
			return GetCommandData(CommandTransmit.OutgoingModuleData, _buffer, offset);
		}

		/// <summary>
		/// Передает данные на модуль обработки на ядро (2) [Outgoing from server to kernel]. Ответом является <see cref="CommandReceive.OutgoingModuleData2"/>
		/// </summary>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandOutgoingModuleData2()
		{
			throw new NotImplementedException("CommandOutgoingModuleData2 не реализован");
		}

		/// <summary>
		/// Реализация разбора подтверждения <see cref="CommandReceive.OutgoingModuleData"/>.
		/// Если вернулось true, то функция корректно распознала входящий массив <paramref name="cmnd"/>.
		/// При этом внешней переменной <paramref name="packetID"/> присваивается номер пакета, а <paramref name="errorCode"/> принятое значение кода ошибки.
		/// Если принятый массив не распознан, возвращается false.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.OutgoingModuleData"/></param>
		/// <param name="packetID">номер пакета</param>
		/// <param name="errorCode">результат операции</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeOutgoingModuleDataConfirm(byte[] cmnd, out UInt16 packetID, out ErrorCode errorCode)
		{
			packetID = 0;
			errorCode = ErrorCode.OK;
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.OutgoingModuleData))
			{
				return false;
			}
			// 7 = header plus packet ID (2) plus error code (1).
			if (cmnd.Length != 7)
			{
				return false;
			}
			int offset = 4;
			packetID = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
			errorCode = (ErrorCode)(TK16LDataUtils.DataToByte(cmnd, offset)); offset++;
			return true;
		}

		/// <summary>
		/// Отправляется модулем в ответ на <see cref="CommandReceive.IncomingModuleData2"/>.
		/// </summary>
		/// <param name="packetID">номер пакета</param>
		/// <param name="errorCode">результат операции</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandIncomingModuleDataConfirm(UInt16 packetID, ErrorCode errorCode)
		{
			int offset = 0;
			TK16LDataUtils.UInt16ToData(packetID, ref _buffer, offset); offset += sizeof(UInt16);
			TK16LDataUtils.ByteToData((byte)errorCode, ref _buffer, offset); offset++;
			return GetCommandData(CommandTransmit.IncomingModuleDataConfirm, _buffer, offset);
		}

		/// <summary>
		/// Декодирует входящие данные для модуля с ядра [Incoming from kernel to server]. Ответом является <see cref="CommandReceive.IncomingModuleData"/>
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.IncomingModuleData"/></param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeIncomingModuleData(byte[] cmnd)
		{
			throw new NotImplementedException("DecodeIncomingModuleData не реализован");
		}

		/// <summary>
		/// Отправляется модулем в ответ на <see cref="CommandReceive.EventJournal"/> в случае приема конфигом с ядра [Incoming from kernel to server].
		/// </summary>
		/// <param name="packetID">номер пакета</param>
		/// <param name="errorCode">результат операции</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandEventJournalConfirm(UInt16 packetID, ErrorCode errorCode)
		{
			int offset = 0;
			TK16LDataUtils.UInt16ToData(packetID, ref _buffer, offset); offset += sizeof(UInt16);
			TK16LDataUtils.ByteToData((byte)errorCode, ref _buffer, offset); offset++;
			return GetCommandData(CommandTransmit.EventJournalConfirm, _buffer, offset);
		}

		/// <summary>
		/// Декодирование функции для <see cref="CommandReceive.EventJournal"/>.
		/// Если вернулось true то модулю необходимо отправить подтверждение командой <see cref="CommandEventJournalConfirm"/> с одним из следующих значений ошибки:
		/// <see cref="ErrorCode.OK"/> - нет ошибок прием данных
		/// <see cref="ErrorCode.InvalidParam"/> - неверные данные
		/// Все остальные типы ошибок считаются системными, логгируются и данные на сервер не отправляются.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.EventJournal"/></param>
		/// <param name="packetID">номер пакета данных</param>
		/// <param name="eventDateTime">время и дата события в ядре</param>
		/// <param name="eventCode">код события</param>
		/// <param name="extendedCode">расширенный код события</param>
		/// <param name="extendedDataSize">размер доп. данных</param>
		/// <param name="extendedData">доп. данные</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeEventJournal(byte[] cmnd, out UInt16 packetID, out DateTime eventDateTime, out UInt16 eventCode, out string extendedCode, out UInt16 extendedDataSize, out byte[] extendedData)
		{
			throw new NotImplementedException("DecodeEventJournal не реализован");
		}

		/// <summary>
		/// Реализация команды запроса текущего идентификатора сессии [Outgoing to kernel]. Ответом является <see cref="CommandReceive.SessionID"/>
		/// </summary>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandRequestSessionID()
		{
			return GetCommandData(CommandTransmit.RequestSessionID, null, 0);
		}

		/// <summary>
		/// Декодирует полученый ответ (если ответ <see cref="CommandReceive.SessionID"/>, то результат обрабатывать по алгоритму описаному в cmdCommandUpdateSessionID)
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.SessionID"/></param>
		/// <param name="sessionID">идентификатор сессии</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeSessionID(byte[] cmnd, out string sessionID)
		{
			sessionID = string.Empty;
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.SessionID))
			{
				return false;
			}
			if (cmnd.Length < 4)
			{
				return false;
			}
			int offset = 4;
			// The session ID has no length prefix; it is everything after the header.
			sessionID = TK16LDataUtils.DataToString(cmnd, offset, cmnd.Length - offset); offset += sessionID.Length;
			return true;
		}

		/// <summary>
		/// Реализация команды запроса времени и таймзоны с ядра [Outgoing to kernel]. Ответом является <see cref="CommandReceive.RequestTimeZoneInfoResult2"/>
		/// </summary>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandRequestTimeZoneInfo2()
		{
			return GetCommandData(CommandTransmit.RequestTimeZoneInfo2, null, 0);
		}

		/// <summary>
		/// Реализация декодирования ответа ядра на команду <see cref="CommandRequestTimeZoneInfo2"/>. Ответом на эту команду является <see cref="CommandReceive.RequestTimeZoneInfoResult2"/>.
		/// Если вернулось true, то функция корректно распознала входящий массив <paramref name="cmnd"/>.
		/// При этом внешним переменным присваиваются значения из принятой команды.
		/// Если принятый массив не распознан, возвращается false.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру.Должна быть команда <see cref="CommandReceive.RequestTimeZoneInfoResult2"/></param>
		/// <param name="dateTime">время и дата</param>
		/// <param name="timeZone">таймзона</param>
		/// <param name="serverName">имя сервера ядра</param>
		/// <param name="oldDateTime">старая дата/время</param>
		/// <param name="newDateTime">новая дата/время</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeRequestTimeZoneInfoResult2(byte[] cmnd, out DateTime? dateTime, out string timeZone, out string serverName, out DateTime? oldDateTime, out DateTime? newDateTime)
		{
			dateTime = null;
			timeZone = string.Empty;
			serverName = string.Empty;
			oldDateTime = null;
			newDateTime = null;
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.RequestTimeZoneInfoResult2))
			{
				return false;
			}
			// 13 = header (4) + date/time (8) + time zone length (1), the smallest frame that
			// reaches the first length byte.
			if (cmnd.Length < 13)
			{
				return false;
			}
			int offset = 4;
			// Any read past the end inside the try is turned into a false return.
			try
			{
				dateTime = TK16LDataUtils.DataToDateTime1900(cmnd, offset); offset += sizeof(UInt64);
				byte len = TK16LDataUtils.DataToByte(cmnd, offset); offset++;
				if (offset + len > cmnd.Length)
				{
					return false;
				}
				timeZone = TK16LDataUtils.DataToString(cmnd, offset, len); offset += len;
				len = TK16LDataUtils.DataToByte(cmnd, offset); offset++;
				// One check covers the server name and both trailing 8-byte date/times.
				if (offset + len + sizeof(UInt64) + sizeof(UInt64) > cmnd.Length)
				{
					return false;
				}
				serverName = TK16LDataUtils.DataToString(cmnd, offset, len); offset += len;
				oldDateTime = TK16LDataUtils.DataToDateTime1900(cmnd, offset); offset += sizeof(UInt64);
				newDateTime = TK16LDataUtils.DataToDateTime1900(cmnd, offset); offset += sizeof(UInt64);
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Реализация команды запроса keep alive от ядра. Ответом на эту команду является <see cref="CommandReceive.KeepAlive"/>
		/// Пока никто из модулей не начнет обменивтаться данными с платой ядра, через определенный период времени клиент должен посылать запрос keep alive.
		/// В противном случае ядро разрывет соединение. Если клиент начал работу с модулями, то необходимость в команде KeepAlive исчезает, так как будет происходить передача данных.
		/// Запрос KeepAlive следует начать посылать в случае, когда модули находятся в состоянии initialized(в случае, если они были инициализированны) или in progress (если передача данных не началась).
		/// </summary>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandKeepAlive()
		{
			return GetCommandData(CommandTransmit.KeepAlive, null, 0);
		}

		/// <summary>
		/// Реализация декодирования ответа ядра на команду <see cref="CommandReceive.KeepAlive"/>.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.KeepAlive"/></param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeKeepAlive(byte[] cmnd)
		{
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.KeepAlive))
			{
				return false;
			}
			if (cmnd.Length != 4)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Записывает идентификатор сессии обратно в ядро. Если проект все еще отправляет данные ядру, то такая команда будет сигналом ядру о необходимости отложить отправку данных.
		/// Ответом на команду является команда <see cref="CommandReceive.UpdateSessionID"/>. Если sessionID пуста, то ответ <see cref="ErrorCode.InvalidCommandParameters"/>
		/// </summary>
		/// <returns>тело команды для ядра</returns>
		/// <param name="sessionID">идентификатор сессии</param>
		public byte[] CommandUpdateSessionID(string sessionID)
		{
			int offset = 0;
			// A null sessionID sends a header-only frame, which gets neither encryption nor a CRC.
			if (sessionID != null)
			{
				TK16LDataUtils.StringToData(sessionID, ref _buffer, offset); offset += sessionID.Length;
			}
			return GetCommandData(CommandTransmit.UpdateSessionID, _buffer, offset);
		}

		/// <summary>
		/// Декодирует полученый ответ на указанную команду
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.UpdateSessionID"/></param>
		/// <param name="errorCode">код ошибки</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeUpdateSessionID(byte[] cmnd, out ErrorCode errorCode)
		{
			errorCode = ErrorCode.OK;
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.UpdateSessionID))
			{
				return false;
			}
			if (cmnd.Length != 5)
			{
				return false;
			}
			int offset = 4;
			errorCode = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, offset); offset++;
			return true;
		}

		/// <summary>
		/// Команда устанавливает параметры работы сокет сервера.
		/// </summary>
		/// <param name="serverDeactivateTimeDays">количество дней, которое ядро не будет пытаться пытаться найти сервер и передать ему данные</param>
		/// <param name="serverParams">массив параметров сервера сбора данных</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandSetServerParams2(UInt16 serverDeactivateTimeDays, ServerParameter2[] serverParams)
		{
			int offset = 0;
			TK16LDataUtils.UInt16ToData(serverDeactivateTimeDays, ref _buffer, offset); offset += sizeof(UInt16);
			int len = 0;
			if (serverParams != null)
			{
				len = serverParams.Length;
			}
			TK16LDataUtils.ByteToData((byte)len, ref _buffer, offset); offset++;
			for (int i = 0; i < len; i++)
			{
				TK16LDataUtils.ByteToData((byte)serverParams[i].DataType, ref _buffer, offset); offset++;
				TK16LDataUtils.UInt16ToData(serverParams[i].LivePeriodMin, ref _buffer, offset); offset += sizeof(UInt16);
			}
			return GetCommandData(CommandTransmit.SetServerParams2, _buffer, offset);
		}

		/// <summary>
		/// Реализация декодирования ответа ядра на команду CommandSetServerParams2. Ответом на эту команду является <see cref="CommandReceive.SetServerParamsComplete2"/>
		/// Если вернулось true, то функция корректно распознала входящий массив <paramref name="cmnd"/>.
		/// При этом внешней переменной <paramref name="errorCode"/> присваивается значение из принятой команды.
		/// Если принятый массив не распознан, возвращается false.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.SetServerParamsComplete2"/></param>
		/// <param name="errorCode">код ошибки</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeSetServerParams2(byte[] cmnd, out ErrorCode errorCode)
		{
			errorCode = ErrorCode.OK;
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.SetServerParamsComplete2))
			{
				return false;
			}
			if (cmnd.Length != 5)
			{
				return false;
			}
			int offset = 4;
			errorCode = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, offset); offset++;
			return true;
		}

		/// <summary>
		/// Реализация команды регистрации сервера сбора данных в ядре. Данный шаг обязателен. После его выполнения можно обращаться к конкретному модулю.
		/// Ответом на данную команду является <see cref="CommandReceive.ServerRegisterComplete2"/>
		/// </summary>
		/// <param name="serverName">имя </param>
		/// <param name="password">пароль</param>
		/// <param name="keepAliveSec">время in секундах до отправки команды KeepAlive в случае неактивности со стороны ядра (если ядро что-то не отсылает, то по истечении этого времени будет отправлена команда KeepAlive)</param>
		/// <param name="keepAliveMaximumTimeOut">время в секундах, которое клиент должен ожидать ответа на команду KeepAlive (то есть когда начанает отсылаться команда KeepAlive, то выделяется время, чтобы либо поступил ответ на эту команду, либо вообще ответ со стороны ядра - любая команда)</param>
		/// <param name="sendDataMode">количество пакетов требующие подтверждение - SendDataMode</param>
		/// <param name="maximumPacketSize">максимальный размер пакета, который может принять ядро. Если размер передаваемого пакета больше, то ядро вернет ErrorCode.IncorrectPacketSize</param>
		/// <param name="maximumPacketsCountWithOutQwitance">количество пакетов, не требующих подтверждения приема. Обычно для работы с ядром этот параметр должен быть равен нулю, но может быть отлично от нуля для предварительных тестовых испытаний.</param>
		/// <param name="powerCrc">использование контрольной суммы в сетевых пакетов</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandServerRegister2(string serverName, string password, UInt16 keepAliveSec, UInt16 keepAliveMaximumTimeOut, SendDataMode sendDataMode, UInt16 maximumPacketSize, byte maximumPacketsCountWithOutQwitance, bool powerCrc)
		{
			int offset = 0;
			int len = 0;
			if (serverName != null)
			{
				len = serverName.Length;
			}
			// The name and the password each carry a one-byte length, so each must be at most 255
			// characters. null and empty both send length 0 and no text.
			TK16LDataUtils.ByteToData((byte) len, ref _buffer, offset); offset++;
			if (len > 0)
			{
				TK16LDataUtils.StringToData(serverName, ref _buffer, offset);
			}
			offset += len;
			len = 0;
			if (password != null)
			{
				len = password.Length;
			}
			TK16LDataUtils.ByteToData((byte) len, ref _buffer, offset); offset++;
			if (len > 0)
			{
				TK16LDataUtils.StringToData(password, ref _buffer, offset);
			}
			offset += len;
			TK16LDataUtils.UInt16ToData(keepAliveSec, ref _buffer, offset); offset += sizeof (UInt16);
			TK16LDataUtils.UInt16ToData(keepAliveMaximumTimeOut, ref _buffer, offset); offset += sizeof (UInt16);
			TK16LDataUtils.ByteToData((byte)sendDataMode, ref _buffer, offset); offset++;
			TK16LDataUtils.UInt16ToData(maximumPacketSize, ref _buffer, offset); offset += sizeof(UInt16);
			TK16LDataUtils.ByteToData(maximumPacketsCountWithOutQwitance, ref _buffer, offset); offset++;
			// The flag byte is present only when powerCrc is true. When powerCrc is false the byte
			// is omitted rather than sent as 0, so the body is one byte shorter. This argument
			// only tells the kernel the mode; CRC framing of this and later frames follows the
			// PowerCrc field, which this method does not change.
			if (powerCrc)
			{
				TK16LDataUtils.ByteToData(1, ref _buffer, offset); offset++;
			}

			// ServerRegister2 is never encrypted, even when PowerCryptoKey is set (see
			// GetCommandData).
			return GetCommandData(CommandTransmit.ServerRegister2, _buffer, offset);
		}

		/// <summary>
		/// Реализация декодирования ответа ядра на команду CommandServerRegister2. Ответом на эту команду является <see cref="CommandReceive.ServerRegisterComplete2"/>
		/// Если вернулось true, то функция корректно распознала входящий массив <paramref name="cmnd"/>.
		/// При этом внешним переменным присваиваются значения из принятой команды.
		/// Если принятый массив не распознан, возвращается false.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.ServerRegisterComplete2"/></param>
		/// <param name="errorCode">код ошибки</param>
		/// <param name="versionProtocol">версия протокола</param>
		/// <param name="info">дополнительная информация от ядра</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeServerRegister2(byte[] cmnd, out ErrorCode errorCode, out UInt16 versionProtocol, out string info)
		{
			errorCode = ErrorCode.OK;
			info = null;
			versionProtocol = 0;
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.ServerRegisterComplete2))
			{
				return false;
			}
			var emptyMessage = true;
			// A 5-byte frame carries only the error code; versionProtocol then stays 0 and info
			// stays null. Any other frame must hold at least 9 bytes: error code, protocol version
			// and a 2-byte info length. emptyMessage ends up true exactly in that longer case, and
			// lengths 6 to 8 are rejected.
			if (cmnd.Length == 5)
			{
				emptyMessage = false;
			}
			else if (cmnd.Length < 9)
			{
				return false;
			}
			int offset = 4;
			errorCode = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, offset); offset++;
			if (emptyMessage)
			{
				versionProtocol = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
				UInt16 i = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
				if (cmnd.Length < offset + i)
				{
					return false;
				}
				// info is decoded with Encoding.Unicode, and i counts bytes, not characters, so i
				// = 10 yields a 5-character string.
				info = System.Text.Encoding.Unicode.GetString(cmnd, offset, i); offset += i;
			}
			return true;
		}

		/// <summary>
		/// Реализация команды для регистрации нового устройства (ПУ) в модуле в ядре. Ответом на эту команду является <see cref="CommandReceive.ModuleInitializeDeviceResult2"/>. При этом можно посылать запрос на регистрацию нового устройства как советующего, так и неизвестного типа.
		/// Если ядро вернет результат ErrorCode.InvalidCommandParameters, то имеет смысл проверить: возможно такое устройство уже добавлено и теперь происходит обмен данными с ним - и выполнение операции бессмысленно. В данном случае ошибка не является критичной.
		/// Ядро в случае ошибки так же возвращает код ErrorCode.NackNotInitialized - ядро не инициализировано
		/// </summary>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="moduleType">тип модуля</param>
		/// <param name="deviceID">идентификатор ПУ</param>
		/// <param name="initializationData">массив инициализационных данных</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandModuleInitializeDevice2(UInt16 packetNumber, UInt16 moduleType, byte[] deviceID, byte[] initializationData)
		{
			int offset = 0;
			TK16LDataUtils.UInt16ToData(packetNumber, ref _buffer, offset); offset += sizeof(UInt16);
			TK16LDataUtils.UInt16ToData(moduleType, ref _buffer, offset); offset += sizeof(UInt16);
			int len = 0;
			if (deviceID != null)
			{
				len = deviceID.Length;
			}
			TK16LDataUtils.ByteToData((byte)len, ref _buffer, offset); offset++;
			if (len > 0)
			{
				TK16LDataUtils.CopyArray(deviceID, 0, ref _buffer, offset, deviceID.Length);
			}
			offset += len;
			// Initialization data has no length prefix and runs to the end of the body, so it must
			// stay the last field.
			if (initializationData != null)
			{
				TK16LDataUtils.CopyArray(initializationData, 0, ref _buffer, offset, initializationData.Length);
				offset += initializationData.Length;
			}
			return GetCommandData(CommandTransmit.ModuleInitializeDevice2, _buffer, offset);
		}

		/// <summary>
		/// Реализация декодирования ответа ядра на команду <see cref="CommandReceive.ModuleInitializeDeviceResult2"/>.
		/// Если вернулось true, то функция корректно распознала входящий массив <paramref name="cmnd"/>.
		/// При этом внешним переменным присваиваются значения из принятой команды.
		/// Если принятый массив не распознан, возвращается false.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.ModuleInitializeDeviceResult2"/></param>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="moduleType">тип модуля</param>
		/// <param name="deviceID">идентификатор устройства</param>
		/// <param name="kernelResult">код результата ядра</param>
		/// <param name="moduleResult">код результата модуля</param>
		/// <param name="initializationAnswer">массив инициализационных данных</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeModuleInitializeDevice2(byte[] cmnd, out UInt16 packetNumber, out UInt16 moduleType, out byte[] deviceID, out ErrorCode kernelResult, out ErrorCode moduleResult, out byte[] initializationAnswer)
		{
			packetNumber = 0;
			moduleType = 0;
			deviceID = null;
			kernelResult = ErrorCode.OK;
			moduleResult = ErrorCode.OK;
			initializationAnswer = null;

			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.ModuleInitializeDeviceResult2))
			{
				return false;
			}
			// 9 = 4-byte header + packet number (2) + module type (2) + ID length byte (1).
			if (cmnd.Length < 9)
			{
				return false;
			}
			int offset = 4;
			try
			{
				packetNumber = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
				moduleType = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
				byte devIDLen = TK16LDataUtils.DataToByte(cmnd, offset); offset += sizeof(byte);
				// The +2 reserves room for the kernel and module result bytes that follow the ID.
				if (offset + devIDLen + 2 > cmnd.Length)
				{
					// ответ неверный
					return false;
				}
				deviceID = TK16LDataUtils.GetArray(cmnd, offset, devIDLen); offset += devIDLen;
				kernelResult = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, offset); offset++;
				moduleResult = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, offset); offset++;
				// The initialization answer is present only when both results are OK. Otherwise
				// initializationAnswer stays null and the frame may end after the two result
				// bytes.
				if (kernelResult == ErrorCode.OK && moduleResult == ErrorCode.OK)
				{
					if (offset + 1 > cmnd.Length)
					{
						// ответ неверный
						return false;
					}
					// devIDLen is reused here for the one-byte length of the answer, so the answer
					// is at most 255 bytes.
					devIDLen = TK16LDataUtils.DataToByte(cmnd, offset); offset += sizeof(byte);
					if (offset + devIDLen > cmnd.Length)
					{
						// ответ неверный
						return false;
					}
					initializationAnswer = new byte[devIDLen];
					TK16LDataUtils.CopyArray(cmnd, offset, ref initializationAnswer, 0, devIDLen); offset += devIDLen;
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Реализация команды удаленния ПУ в модуле. Ответом на эту команду является <see cref="CommandReceive.ModuleDeInitializeDeviceResult2"/> 
		/// </summary>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="moduleType">тип модуля</param>
		/// <param name="deviceID">идентификатор ПУ</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandModuleDeInitializeDevice2(UInt16 packetNumber, UInt16 moduleType, byte[] deviceID)
		{
			int offset = 0;
			TK16LDataUtils.UInt16ToData(packetNumber, ref _buffer, offset); offset += sizeof(UInt16);
			TK16LDataUtils.UInt16ToData(moduleType, ref _buffer, offset); offset += sizeof(UInt16);
			int len = 0;
			if (deviceID != null)
			{
				len = deviceID.Length;
			}
			TK16LDataUtils.ByteToData((byte)len, ref _buffer, offset); offset++;
			if (len > 0)
			{
				TK16LDataUtils.CopyArray(deviceID, 0, ref _buffer, offset, deviceID.Length);
			}
			offset += len;
			return GetCommandData(CommandTransmit.ModuleDeInitializeDevice2, _buffer, offset);
		}

		/// <summary>
		/// Реализация декодирования ответа ядра на команду <see cref="CommandReceive.ModuleDeInitializeDeviceResult2"/>.
		/// Если вернулось true, то функция корректно распознала входящий массив <paramref name="cmnd"/>.
		/// При этом внешним переменным присваиваются значения из принятой команды.
		/// Если принятый массив не распознан, возвращается false.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.ModuleDeInitializeDeviceResult2"/></param>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="moduleType">тип модуля</param>
		/// <param name="deviceID">идентификатор устройства</param>
		/// <param name="kernelResult">код результата ядра</param>
		/// <param name="moduleResult">код результата модуля</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeModuleDeInitializeDevice2(byte[] cmnd, out UInt16 packetNumber, out UInt16 moduleType, out byte[] deviceID, out ErrorCode kernelResult, out ErrorCode moduleResult)
		{
			packetNumber = 0;
			moduleType = 0;
			deviceID = null;
			kernelResult = ErrorCode.OK;
			moduleResult = ErrorCode.OK;

			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.ModuleDeInitializeDeviceResult2))
			{
				return false;
			}
			// 9 = 4-byte header + packet number (2) + module type (2) + ID length byte (1).
			if (cmnd.Length < 9)
			{
				return false;
			}
			int offset = 4;
			try
			{
				packetNumber = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
				moduleType = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
				byte devIDLen = TK16LDataUtils.DataToByte(cmnd, offset); offset += sizeof(byte);
				if (offset + devIDLen + 1 > cmnd.Length)
				{
					// ответ неверный
					return false;
				}
				deviceID = TK16LDataUtils.GetArray(cmnd, offset, devIDLen); offset += devIDLen;
				kernelResult = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, offset); offset++;
				moduleResult = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, offset); offset++;
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Команда для синхронизации имеющихся описаний (ПУ) на ядре. Необходимо все время посылать данную команду с актуальным описанием ПУ, что были зарегистрированны в сервере. Лишние ПУ будут удалены, не хватающие инициализированны. Ответом на эту команду является <see cref="CommandReceive.ModuleSynchronizeDescriptionResult2"/>
		/// </summary>
		/// <param name="serverName">имя сервера</param>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="moduleType">тип модуля</param>
		/// <param name="descriptionBlocks">набор описаний</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandModuleSynchronizeDescription2Xbee(string serverName, UInt16 packetNumber, UInt16 moduleType, SynchronizeDescriptionBlock2[] descriptionBlocks)
		{
			byte[] tmp = CommandModuleSynchronizeDescription2(packetNumber, moduleType, descriptionBlocks);
			// The server-name prefix goes in front of the already framed command, with its header,
			// any CRC and any encryption left as they are. This outer part gets no header or CRC
			// of its own. Example: name "ab" and a 10-byte inner frame give 2 + 2 + 10 = 14 bytes.
			// serverName must not be null.
			byte[] cmnd = new byte[sizeof(UInt16) + serverName.Length + tmp.Length];
			int index = 0;
			TK16LDataUtils.UInt16ToData((UInt16)serverName.Length, ref cmnd, index); index += sizeof(UInt16);
			// The index advances by character count, which holds only while StringToData writes
			// one byte per character.
			TK16LDataUtils.StringToData(serverName, ref cmnd, index); index += serverName.Length;
			Buffer.BlockCopy(tmp, 0, cmnd, index, tmp.Length);
			return cmnd;
		}

		/// <summary>
		/// Команда для синхронизации имеющихся описаний (ПУ) на ядре. Необходимо все время посылать данную команду с актуальным описанием ПУ, что были зарегистрированны в сервере. Лишние ПУ будут удалены, не хватающие инициализированны. Ответом на эту команду является <see cref="CommandReceive.ModuleSynchronizeDescriptionResult2"/>
		/// </summary>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="moduleType">тип модуля</param>
		/// <param name="descriptionBlocks">набор описаний</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandModuleSynchronizeDescription2(UInt16 packetNumber, UInt16 moduleType, SynchronizeDescriptionBlock2[] descriptionBlocks)
		{
			int offset = 0;
			TK16LDataUtils.UInt16ToData(packetNumber, ref _buffer, offset); offset += sizeof(UInt16);
			TK16LDataUtils.UInt16ToData(moduleType, ref _buffer, offset); offset += sizeof(UInt16);

			int totalByteSize = 0;
			if (descriptionBlocks != null)
			{
				// No block count is written; the blocks are found by walking their lengths to the
				// end of the body. With a null array only the packet number and module type are
				// sent.
				for (int i = 0; i < descriptionBlocks.Length; i++)
				{
					totalByteSize = 0;
					if (descriptionBlocks[i].DeviceID != null)
					{
						totalByteSize = descriptionBlocks[i].DeviceID.Length;
					}
					if (descriptionBlocks[i].InitializeData != null)
					{
						totalByteSize += descriptionBlocks[i].InitializeData.Length;
					}
					// The block length counts moduleType (2), the ID length byte (1), the ID and
					// the init data, but not its own two bytes. Example: a 4-byte ID and 6 bytes
					// of init data give 13, and the block takes 15 bytes on the wire.
					totalByteSize = sizeof(UInt16) + sizeof(byte) + totalByteSize;
					TK16LDataUtils.UInt16ToData((UInt16)totalByteSize, ref _buffer, offset); offset += sizeof(UInt16);
					TK16LDataUtils.UInt16ToData(descriptionBlocks[i].ModuleType, ref _buffer, offset); offset += sizeof(UInt16);
					totalByteSize = 0;
					if (descriptionBlocks[i].DeviceID != null)
					{
						totalByteSize = descriptionBlocks[i].DeviceID.Length;
					}
					TK16LDataUtils.ByteToData((byte)totalByteSize, ref _buffer, offset); offset++;
					if (totalByteSize > 0)
					{
						TK16LDataUtils.CopyArray(descriptionBlocks[i].DeviceID, 0, ref _buffer, offset, descriptionBlocks[i].DeviceID.Length);
					}
					offset += totalByteSize;
					totalByteSize = 0;
					// Init data has no length prefix of its own. The kernel can only derive it
					// from the block length minus 3 and the ID length.
					if (descriptionBlocks[i].InitializeData != null)
					{
						totalByteSize = descriptionBlocks[i].InitializeData.Length;
					}
					if (totalByteSize > 0)
					{
						TK16LDataUtils.CopyArray(descriptionBlocks[i].InitializeData, 0, ref _buffer, offset, descriptionBlocks[i].InitializeData.Length);
					}
					offset += totalByteSize;
				}
			}
			return GetCommandData(CommandTransmit.ModuleSynchronizeDescription2, _buffer, offset);
		}

		/// <summary>
		/// Реализация декодирования ответа ядра на команду CommandModuleSynchronizeDescription2. Ответом на эту команду является <see cref="CommandReceive.ModuleSynchronizeDescriptionResult2"/>
		/// Если вернулось true, то функция корректно распознала входящий массив <paramref name="cmnd"/>.
		/// При этом внешним переменным присваиваются значения из принятой команды.
		/// Если принятый массив не распознан, возвращается false.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.ModuleSynchronizeDescriptionResult2"/></param>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="errorCode">код ошибки</param>
		/// <param name="resultBlocks">результат операции</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeModuleSynchronizeDescription2(byte[] cmnd, out UInt16 packetNumber, out ErrorCode errorCode, out SynchronizeDescriptionBlockResult2[] resultBlocks)
		{
			packetNumber = 0;
			errorCode = ErrorCode.OK;
			resultBlocks = null;
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.ModuleSynchronizeDescriptionResult2))
			{
				return false;
			}
			// 7 = header plus packet number (2) plus error code (1); any bytes after that are
			// result blocks.
			if (cmnd.Length < 7)
			{
				return false;
			}
			int offset = 4;
			try
			{
				packetNumber = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
				errorCode = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, offset); offset += sizeof(byte);
				System.Collections.Generic.List<SynchronizeDescriptionBlockResult2> blocks = null;
				blocks = new System.Collections.Generic.List<SynchronizeDescriptionBlockResult2>();
				SynchronizeDescriptionBlockResult2 block;

				UInt16 len = 0;
				// The reply has no block count, so blocks are read one after another until the
				// body ends. A body holding only the packet number and error code yields an empty
				// array, not null.
				while (offset < cmnd.Length)
				{
					len = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
					// A block whose declared length runs past the end stops the loop instead of
					// failing. The blocks read so far are returned, and the method still reports
					// true. The declared length is used only for this fit check; the fields below
					// are read through their own prefixes.
					if (offset + len > cmnd.Length)
					{
						break;
					}
					block = new SynchronizeDescriptionBlockResult2();
					block.ModuleType = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);

					// The device ID and the additional data each have a one-byte length, so each
					// is at most 255 bytes.
					len = TK16LDataUtils.DataToByte(cmnd, offset); offset += sizeof(byte);
					block.DeviceID = TK16LDataUtils.GetArray(cmnd, offset, len); offset += len;

					block.Operation = (SychronizeDescriptionOperation2)TK16LDataUtils.DataToByte(cmnd, offset); offset += sizeof(byte);
					block.KernelResult = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, offset); offset += sizeof(byte);
					block.ModuleResult = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, offset); offset += sizeof(byte);

					len = TK16LDataUtils.DataToByte(cmnd, offset); offset += sizeof(byte);
					block.AdditionalData = new byte[len];
					TK16LDataUtils.CopyArray(cmnd, offset, ref block.AdditionalData, 0, len); offset += len;

					blocks.Add(block);
				}
				resultBlocks = blocks.ToArray();

			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Команда для получения информации об имеющихся модулях в ядре и их состоянии. Ответом на эту команду является <see cref="CommandReceive.ModulesStateResult2"/>
		/// </summary>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandModulesState2()
		{
			return GetCommandData(CommandTransmit.RequestModulesState2, null, 0);
		}

		/// <summary>
		/// Реализация декодирования ответа ядра на команду CommandModulesState2. Ответом на эту команду является <see cref="CommandReceive.ModulesStateResult2"/>
		/// Если вернулось true, то функция корректно распознала входящий массив <paramref name="cmnd"/>.
		/// При этом внешним переменным присваиваются значения из принятой команды.
		/// Если принятый массив не распознан, возвращается false.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.ModulesStateResult2"/></param>
		/// <param name="modulesState">состояние всех модулей</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeModulesState2(byte[] cmnd, out ModuleStateBlock2[] modulesState)
		{
			modulesState = null;
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.ModulesStateResult2))
			{
				return false;
			}
			if (cmnd.Length < 5)
			{
				return false;
			}
			int offset = 4;
			byte count = TK16LDataUtils.DataToByte(cmnd, offset); offset++;
			// The array is assigned before the entries are parsed, so after a false return
			// modulesState may be non-null and only partly filled. Use it only when the method
			// returns true. count is one byte, so there are at most 255 modules. It is read
			// outside the try because the 5-byte minimum guarantees the byte is there.
			modulesState = new ModuleStateBlock2[count];
			try
			{
				byte verLen = 0;
				for (int i = 0; i < count; i++)
				{
					if (offset + sizeof(UInt16) + sizeof(byte) > cmnd.Length)
					{
						// ответ неверный
						return false;
					}
					modulesState[i].ModuleType = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
					verLen = TK16LDataUtils.DataToByte(cmnd, offset); offset += sizeof(byte);
					// This checks room for the version text plus size (4) and state (1) before any
					// of them is read.
					if (offset + verLen + sizeof(UInt32) + sizeof(byte) > cmnd.Length)
					{
						// ответ неверный
						return false;
					}
					modulesState[i].Version = TK16LDataUtils.DataToString(cmnd, offset, verLen); offset += verLen;
					modulesState[i].Size = TK16LDataUtils.DataToUInt32(cmnd, offset); offset += sizeof(UInt32);
					modulesState[i].State = (Module_State2)TK16LDataUtils.DataToByte(cmnd, offset); offset += sizeof(byte);
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Команда для получения списка инициализированных в модуле ядра устройств. Ответом на эту команду является <see cref="CommandReceive.ModuleRequestInitializedResult2"/>
		/// </summary>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="moduleType">тип модуля</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandModuleInitialized2(UInt16 packetNumber, UInt16 moduleType)
		{
			int offset = 0;
			TK16LDataUtils.UInt16ToData(packetNumber, ref _buffer, offset); offset += sizeof(UInt16);
			TK16LDataUtils.UInt16ToData(moduleType, ref _buffer, offset); offset += sizeof(UInt16);
			return GetCommandData(CommandTransmit.ModuleRequestInitialized2, _buffer, offset);
		}

		/// <summary>
		/// Реализация декодирования ответа ядра на команду <see cref="CommandModuleInitialized2"/>. Ответом на эту команду является <see cref="CommandReceive.ModuleRequestInitializedResult2"/>
		/// Если вернулось true, то функция корректно распознала входящий массив <paramref name="cmnd"/>.
		/// При этом внешним переменным присваиваются значения из принятой команды.
		/// Если принятый массив не распознан, возвращается false.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.ModuleRequestInitializedResult2"/></param>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="initializedBlocks">инициализированные устройства</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeModuleInitialized2(byte[] cmnd, out UInt16 packetNumber, out ModuleInitializedBlock2[] initializedBlocks)
		{
			packetNumber = 0;
			initializedBlocks = null;
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.ModuleRequestInitializedResult2))
			{
				return false;
			}
			if (cmnd.Length < 7)
			{
				return false;
			}
			int offset = 4;
			packetNumber = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
			byte count = TK16LDataUtils.DataToByte(cmnd, offset); offset += sizeof(byte);
			// The array is assigned before parsing, so after a false return it may be partly
			// filled. count is one byte, so there are at most 255 entries.
			initializedBlocks = new ModuleInitializedBlock2[count];
			try
			{
				byte devLen = 0;
				for (int i = 0; i < count; i++)
				{
					if (offset + sizeof(UInt16) + sizeof(byte) > cmnd.Length)
					{
						// ответ неверный
						return false;
					}
					initializedBlocks[i].ModuleType = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
					devLen = TK16LDataUtils.DataToByte(cmnd, offset); offset += sizeof(byte);
					// This reserves room for the device ID plus the 4-byte InitCRC.
					if (offset + devLen + sizeof(UInt32) > cmnd.Length)
					{
						// ответ неверный
						return false;
					}
					initializedBlocks[i].DeviceID = new byte[devLen];
					TK16LDataUtils.CopyArray(cmnd, offset, ref initializedBlocks[i].DeviceID, 0, devLen); offset += devLen;
					initializedBlocks[i].InitCRC = TK16LDataUtils.DataToUInt32(cmnd, offset); offset += sizeof(UInt32);
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Установка в начальное состояние [state machine] начала передачи данных по указанному типу модуля. Ответом на эту команду является <see cref="CommandReceive.ModuleStartDataTransferResult2"/>
		/// </summary>
		/// <param name="moduleType">тип модуля</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandModuleStartDataTransfer2(UInt16 moduleType)
		{
			int offset = 0;
			TK16LDataUtils.UInt16ToData(moduleType, ref _buffer, offset); offset += sizeof(UInt16);
			// A fixed zero byte follows the module type, so the body is always 3 bytes.
			TK16LDataUtils.ByteToData(0, ref _buffer, offset); offset++;
			return GetCommandData(CommandTransmit.ModuleStartDataTransfer2, _buffer, offset);
		}

		/// <summary>
		/// Реализация декодирования ответа ядра на команду <see cref="CommandReceive.ModuleStartDataTransferResult2"/>.
		/// Если вернулось true, то функция корректно распознала входящий массив <paramref name="cmnd"/>.
		/// При этом внешней переменной <paramref name="errorCode"/> присваивается значение из принятой команды.
		/// Если принятый массив не распознан, возвращается false.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.ModuleStartDataTransferResult2"/></param>
		/// <param name="errorCode">код ошибки</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeModuleStartDataTransfer2(byte[] cmnd, out ErrorCode errorCode)
		{
			errorCode = ErrorCode.OK;
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.ModuleStartDataTransferResult2))
			{
				return false;
			}
			if (cmnd.Length != 5)
			{
				return false;
			}
			int offset = 4;
			errorCode = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, offset); offset++;
			return true;
		}

		/// <summary>
		/// Остановка передачи данных модулями. Ответом на эту команду является <see cref="CommandReceive.ModuleStopDataTransferResult2"/>
		/// </summary>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandModuleStopDataTransfer2()
		{
			return GetCommandData(CommandTransmit.ModuleStopDataTransfer2, null, 0);
		}

		/// <summary>
		/// Реализация декодирования ответа ядра на команду <see cref="CommandReceive.ModuleStopDataTransferResult2"/>.
		/// Если вернулось true, то функция корректно распознала входящий массив <paramref name="cmnd"/>.
		/// При этом внешней переменной <paramref name="errorCode"/> присваивается значение из принятой команды.
		/// Если принятый массив не распознан, возвращается false.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.ModuleStopDataTransferResult2"/></param>
		/// <param name="errorCode">код ошибки</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeModuleStopDataTransfer2(byte[] cmnd, out ErrorCode errorCode)
		{
			errorCode = ErrorCode.OK;
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.ModuleStopDataTransferResult2))
			{
				return false;
			}
			if (cmnd.Length != 5)
			{
				return false;
			}
			int offset = 4;
			errorCode = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, offset); offset++;
			return true;
		}

		/// <summary>
		/// Реализация команды транзакции с ПУ типа модуля для XBee. Ответом на подобную команду является <see cref="CommandReceive.ModuleDeviceTransactionResult2"/>
		/// </summary>
		/// <param name="serverName">имя сервера</param>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="moduleType">тип модуля</param>
		/// <param name="deviceID">идентификатор устройства</param>
		/// <param name="command">команда</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandModuleDeviceTransaction2Xbee(string serverName, UInt16 packetNumber, UInt16 moduleType, byte[] deviceID, byte[] command)
		{
			byte[] tmp = CommandModuleDeviceTransaction2(packetNumber, moduleType, deviceID, command);
			// This uses the same layout as CommandModuleSynchronizeDescription2Xbee: a 2-byte name
			// length, the name, then the inner frame unchanged.
			byte[] cmnd = new byte[sizeof(UInt16) + serverName.Length + tmp.Length];
			int index = 0;
			TK16LDataUtils.UInt16ToData((UInt16)serverName.Length, ref cmnd, index); index += sizeof(UInt16);
			TK16LDataUtils.StringToData(serverName, ref cmnd, index); index += serverName.Length;
			Buffer.BlockCopy(tmp, 0, cmnd, index, tmp.Length);
			return cmnd;
		}

		/// <summary>
		/// Реализация команды транзакции с ПУ типа модуля. Ответом на подобную команду является <see cref="CommandReceive.ModuleDeviceTransactionResult2"/>
		/// </summary>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="moduleType">тип модуля</param>
		/// <param name="deviceID">идентификатор устройства</param>
		/// <param name="command">команда</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandModuleDeviceTransaction2(UInt16 packetNumber, UInt16 moduleType, byte[] deviceID, byte[] command)
		{
			int offset = 0;
			TK16LDataUtils.UInt16ToData(packetNumber, ref _buffer, offset); offset += sizeof(UInt16);
			TK16LDataUtils.UInt16ToData(moduleType, ref _buffer, offset); offset += sizeof(UInt16);
			int len = 0;
			if (deviceID != null)
			{
				len = deviceID.Length;
			}
			TK16LDataUtils.ByteToData((byte)len, ref _buffer, offset); offset++;
			if (len > 0)
			{
				TK16LDataUtils.CopyArray(deviceID, 0, ref _buffer, offset, deviceID.Length);
			}
			offset += len;
			len = 0;
			if (command != null)
			{
				len = command.Length;
			}
			// The command length is two bytes, while the ID length is one, so the command may
			// reach 65535 bytes and the ID only 255. Example: a 4-byte ID and a 10-byte command
			// give 2 + 2 + 1 + 4 + 2 + 10 = 21 body bytes.
			TK16LDataUtils.UInt16ToData((UInt16)len, ref _buffer, offset); offset += sizeof(UInt16);
			if (len > 0)
			{
				TK16LDataUtils.CopyArray(command, 0, ref _buffer, offset, command.Length);
			}
			offset += len;
			return GetCommandData(CommandTransmit.ModuleDeviceTransaction2, _buffer, offset);
		}

		/// <summary>
		/// Реализация декодирования ответа ядра на команду <see cref="CommandReceive.ModuleDeviceTransactionResult2"/>.
		/// Если вернулось true, то функция корректно распознала входящий массив <paramref name="cmnd"/>.
		/// При этом внешним переменным присваиваются значения из принятой команды.
		/// Если принятый массив не распознан, возвращается false.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.ModuleDeviceTransactionResult2"/></param>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="moduleType">тип модуля</param>
		/// <param name="errorCode">код ошибки</param>
		/// <param name="deviceID">идентификатор устройства</param>
		/// <param name="command">команда</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeModuleDeviceTransaction2(byte[] cmnd, out UInt16 packetNumber, out UInt16 moduleType, out ErrorCode errorCode, out byte[] deviceID, out byte[] command)
		{
			packetNumber = 0;
			moduleType = 0;
			errorCode = ErrorCode.OK;
			deviceID = null;
			command = null;
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.ModuleDeviceTransactionResult2))
			{
				return false;
			}
			// 10 = header (4) + packet number (2) + module type (2) + error code (1) + ID length
			// (1).
			if (cmnd.Length < 10)
			{
				return false;
			}
			int offset = 4;
			try
			{
				packetNumber = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
				moduleType = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
				errorCode = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, offset); offset++;
				UInt16 length = TK16LDataUtils.DataToByte(cmnd, offset); offset++;
				// This reserves room for the device ID and the 2-byte command length that follows
				// it.
				if (offset + length + sizeof(UInt16) > cmnd.Length)
				{
					return false;
				}
				deviceID = TK16LDataUtils.GetArray(cmnd, offset, length); offset += length;
				length = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
				command = TK16LDataUtils.GetArray(cmnd, offset, length); offset += length;
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Реализация команды транзакции с ПУ типа модуля для XBee. Ответом на подобную команду является <see cref="CommandReceive.ModuleDeviceTransactionResult2"/>
		/// </summary>
		/// <param name="serverName">имя сервера</param>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="moduleType">тип модуля</param>
		/// <param name="deviceId">идентификатор устройства</param>
		/// <param name="command">команда</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandModuleDeviceCommand2Xbee(string serverName, UInt16 packetNumber, UInt16 moduleType, byte[] deviceId, byte[] command)
		{
			byte[] tmp = CommandModuleDeviceCommand2(packetNumber, moduleType, deviceId, command);
			// This uses the same layout as CommandModuleSynchronizeDescription2Xbee; serverName
			// must not be null.
			byte[] cmnd = new byte[sizeof(UInt16) + serverName.Length + tmp.Length];
			int index = 0;
			TK16LDataUtils.UInt16ToData((UInt16) serverName.Length, ref cmnd, index); index += sizeof (UInt16);
			TK16LDataUtils.StringToData(serverName, ref cmnd, index); index += serverName.Length;
			Buffer.BlockCopy(tmp, 0, cmnd, index, tmp.Length);
			return cmnd;
		}

		/// <summary>
		/// Реализация команды транзакции с ПУ типа модуля. Ответом не является.
		/// </summary>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="moduleType">тип модуля</param>
		/// <param name="deviceID">идентификатор устройства</param>
		/// <param name="command">команда</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandModuleDeviceCommand2(UInt16 packetNumber, UInt16 moduleType, byte[] deviceID, byte[] command)
		{
			int offset = 0;
			TK16LDataUtils.UInt16ToData(packetNumber, ref _buffer, offset); offset += sizeof(UInt16);
			TK16LDataUtils.UInt16ToData(moduleType, ref _buffer, offset); offset += sizeof(UInt16);
			int len = 0;
			if (deviceID != null)
			{
				len = deviceID.Length;
			}
			TK16LDataUtils.ByteToData((byte)len, ref _buffer, offset); offset++;
			if (len > 0)
			{
				TK16LDataUtils.CopyArray(deviceID, 0, ref _buffer, offset, deviceID.Length);
			}
			offset += len;
			len = 0;
			if (command != null)
			{
				len = command.Length;
			}
			// The layout is the same as CommandModuleDeviceTransaction2; only the command code
			// differs.
			TK16LDataUtils.UInt16ToData((UInt16)len, ref _buffer, offset); offset += sizeof(UInt16);
			if (len > 0)
			{
				TK16LDataUtils.CopyArray(command, 0, ref _buffer, offset, command.Length);
			}
			offset += len;
			return GetCommandData(CommandTransmit.ModuleDeviceCommand2, _buffer, offset);
		}

		/// <summary>
		/// Реализация декодирования ответа ядра на команду <see cref="CommandReceive.ModuleDeviceCommandQwitance2"/>.
		/// Если вернулось true, то функция корректно распознала входящий массив <paramref name="cmnd"/>.
		/// При этом внешним переменным присваиваются значения из принятой команды.
		/// Если принятый массив не распознан, возвращается false.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.ModuleDeviceCommandQwitance2"/></param>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="errorCode">код ошибки</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeModuleDeviceCommandQwitance2(byte[] cmnd, out UInt16 packetNumber, out ErrorCode errorCode)
		{
			packetNumber = 0;
			errorCode = ErrorCode.OK;
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.ModuleDeviceCommandQwitance2))
			{
				return false;
			}
			// 7 = header plus packet number (2) plus error code (1).
			if (cmnd.Length != 7)
			{
				return false;
			}
			int offset = 4;
			packetNumber = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
			errorCode = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, offset); offset++;
			return true;
		}

		/// <summary>
		/// Реализация команды подтверждения приема посылки для ПУ типа модуля. Ответом не является.
		/// </summary>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="errorCode">код ошибки</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandModuleDeviceCommandQwitance2(UInt16 packetNumber, ErrorCode errorCode)
		{
			int offset = 0;
			TK16LDataUtils.UInt16ToData(packetNumber, ref _buffer, offset); offset += sizeof(UInt16);
			TK16LDataUtils.ByteToData((byte)errorCode, ref _buffer, offset); offset++;
			return GetCommandData(CommandTransmit.ModuleDeviceCommandQwitance2, _buffer, offset);
		}

		/// <summary>
		/// Реализация декодирования ответа ядра на команду <see cref="CommandReceive.ModuleDeviceCommand2"/>.
		/// Если вернулось true, то функция корректно распознала входящий массив <paramref name="cmnd"/>.
		/// При этом внешним переменным присваиваются значения из принятой команды.
		/// Если принятый массив не распознан, возвращается false.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру. Должна быть команда <see cref="CommandReceive.ModuleDeviceCommand2"/></param>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="dataBlocks">данные от устройства</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeModuleDeviceCommand2(byte[] cmnd, out UInt16 packetNumber, out ModuleOperationBlock2[] dataBlocks)
		{
			packetNumber = 0;
			dataBlocks = null;
			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.ModuleDeviceCommand2))
			{
				return false;
			}
			// 6 = header plus packet number. A reply with no blocks is accepted and yields an
			// empty array.
			if (cmnd.Length < 6)
			{
				return false;
			}
			int offset = 4;
			try
			{
				packetNumber = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
				System.Collections.Generic.List<ModuleOperationBlock2> blocks = null;
				blocks = new System.Collections.Generic.List<ModuleOperationBlock2>();
				ModuleOperationBlock2 block;

				UInt16 len = 0;
				while (offset < cmnd.Length)
				{
					// Unlike DecodeModuleSynchronizeDescription2, a truncated block here fails the
					// whole reply.
					if (offset + sizeof(UInt16) + sizeof(byte) > cmnd.Length)
					{
						// ответ неверный
						return false;
					}
					block = new ModuleOperationBlock2();
					block.ModuleType = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
					len = TK16LDataUtils.DataToByte(cmnd, offset); offset += sizeof(byte);
					if (offset + len + sizeof(UInt16) > cmnd.Length)
					{
						// ответ неверный
						return false;
					}
					block.DeviceID = TK16LDataUtils.GetArray(cmnd, offset, len); offset += len;

					len = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
					if (offset + len > cmnd.Length)
					{
						// ответ неверный
						return false;
					}
					block.Command = TK16LDataUtils.GetArray(cmnd, offset, len); offset += len;

					blocks.Add(block);
				}
				dataBlocks = blocks.ToArray();

			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		///  Реализация команды запроса описаний прибора с ядра попорционально. Те, если объем передаваемого описания большой (> 60000 байт), то есть необходимость посылать данную команду до тех пор, пока не будет корректно передано все описание.
		///  Ответом на команду является <see cref="CommandReceive.ModuleRequestDescription"/>
		/// </summary>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="moduleType">тип модуля</param>
		/// <param name="beginPosition">запрос с какой позиции необходимо получить часть описания</param>
		/// <param name="maxSizePortion">макисмальный размер пакета</param>
		/// <returns>тело команды для ядра</returns>
		public byte[] CommandModuleRequestDescription(UInt16 packetNumber, UInt16 moduleType, UInt32 beginPosition, UInt16 maxSizePortion)
		{
			// Both 0 and any value above 60000 become 60000, so the kernel is never asked for a
			// larger portion; for example, 65000 is sent as 60000.
			if (maxSizePortion == 0 || maxSizePortion > 60000)
			{
				maxSizePortion = 60000;
			}
			int offset = 0;
			TK16LDataUtils.UInt16ToData(packetNumber, ref _buffer, offset); offset += sizeof(UInt16);
			TK16LDataUtils.UInt16ToData(moduleType, ref _buffer, offset); offset += sizeof(UInt16);
			TK16LDataUtils.UInt32ToData(beginPosition, ref _buffer, offset); offset += sizeof(UInt32);
			TK16LDataUtils.UInt16ToData(maxSizePortion, ref _buffer, offset); offset += sizeof(UInt16);
			return GetCommandData(CommandTransmit.ModuleRequestDescription, _buffer, offset);
		}

		/// <summary>
		/// Реализация декодирования ответа ядра на команду <see cref="CommandModuleRequestDescription"/>. Ответом на эту команду является <see cref="CommandReceive.ModuleRequestDescription"/>
		/// Если вернулось true, то функция корректно распознала входящий массив <paramref name="cmnd"/>.
		/// При этом внешним переменным присваиваются значения из принятой команды.
		/// Если принятый массив не распознан, возвращается false.
		/// </summary>
		/// <param name="cmnd">массив байтов, полученный в качестве результата пересылки команды ядру.Должна быть команда <see cref="CommandReceive.ModuleRequestDescription"/></param>
		/// <param name="packetNumber">номер пакета</param>
		/// <param name="moduleType">тип модуля</param>
		/// <param name="errorCode">код ошибки</param>
		/// <param name="sizeDescription">размер описания</param>
		/// <param name="beginPosition">запрошенная с какой позиции необходимо получить описание</param>
		/// <param name="description">описание</param>
		/// <returns>true если все нормально, иначе false</returns>
		public bool DecodeModuleRequestDescription(byte[] cmnd, out UInt16 packetNumber, out UInt16 moduleType,
			out ErrorCode errorCode, out UInt32 sizeDescription, out UInt32 beginPosition, out byte[] description)
		{
			packetNumber = 0;
			moduleType = 0;
			errorCode = ErrorCode.OK;
			sizeDescription = 0;
			beginPosition = 0;
			description = null;

			if (!IsValidSize(ref cmnd))
			{
				return false;
			}
			if (!IsValidCommand(cmnd, CommandReceive.ModuleRequestDescription))
			{
				return false;
			}
			if (cmnd.Length < 9)
			{
				return false;
			}
			int offset = 4;
			try
			{
				packetNumber = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
				moduleType = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
				errorCode = (ErrorCode)TK16LDataUtils.DataToByte(cmnd, offset);
				if (errorCode != ErrorCode.OK)
				{
					// в случае ошибки другие данные передаваться не будут, соответственно мы прерываем читку
					return true;
				}
				// 19 = 9 + total size (4) + begin position (4) + portion length (2). The early
				// return above lets shorter error replies through with only packetNumber,
				// moduleType and errorCode set.
				if (cmnd.Length < 19)
				{
					return false;
				}
				// The error byte is skipped only now, after the early return, so the offset lines
				// up with the fields that follow.
				offset += sizeof(byte);
				sizeDescription = TK16LDataUtils.DataToUInt32(cmnd, offset); offset += sizeof(UInt32);
				beginPosition = TK16LDataUtils.DataToUInt32(cmnd, offset); offset += sizeof(UInt32);
				UInt16 length = TK16LDataUtils.DataToUInt16(cmnd, offset); offset += sizeof(UInt16);
				if (offset + length > cmnd.Length)
				{
					// ответ неверный
					return false;
				}
				// A zero-length portion leaves description null even on success. length counts the
				// compressed bytes. If DecompressData throws, the exception is caught below and
				// the method returns false.
				if (length > 0)
				{
					byte[] buf = TK16LDataUtils.GetArray(cmnd, offset, length);
					description = DecompressData(buf);
				}
				offset += length;
			}
			catch
			{
				return false;
			}
			return true;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Распаковывает сжатый массив байтов.
		/// </summary>
		/// <param name="data">массив байтов, сжатый методом ZLib</param>
		/// <returns>распакованные данные</returns>
		private static byte[] DecompressData(byte[] data)
		{
			byte[] result;
			MemoryStream ms = new MemoryStream();
			ZOutputStream os = new ZOutputStream(ms);
			try
			{
				const int LEN = 2000;
				int par = 0;
				// Input is fed in slices of at most LEN bytes, so 4500 bytes go in as 2000, 2000
				// and 500. par still advances by LEN after the last short slice, which simply ends
				// the loop.
				while (par < data.Length)
				{
					int temp = LEN;
					if (par + LEN > data.Length)
					{
						temp = data.Length - par;
					}
					os.Write(data, par, temp);
					par += LEN;
				}
				// ms is read only after Complete() has finished the stream.
				os.Complete();
				result = ms.ToArray();
			}
			finally
			{
				// Both streams are closed even when Write throws, and the exception still reaches
				// the caller.
				os.Close();
				ms.Close();
			}
			return result;
		}

		#region GetCommandData

		private const int BufferSize = 256;
		/// <summary>
		/// This is the shared scratch area for the body of every Command method. Each call writes
		/// from offset 0, and GetCommandData copies out only the first length bytes.
		/// </summary>
		private byte[] _buffer = new byte[BufferSize];

		/// <summary>
		/// This must agree with the kernel. It decides whether outgoing frames get a CRC and also
		/// whether incoming frames are expected to end with one. It is read on every call, so a
		/// change takes effect from the next frame built or checked.
		/// </summary>
		public bool PowerCrc;
		private byte[] _powerCryptoKey;
		public byte[] PowerCryptoKey
		{
			get { return _powerCryptoKey; }
			set
			{
				// The array is stored as given, and the cipher is initialised from it only at
				// assignment. Changing the array's contents later does not re-initialise the
				// cipher. Assigning null turns encryption and decryption off without resetting
				// _crypto.
				_powerCryptoKey = value;
				if (_powerCryptoKey != null)
				{
					_crypto.Init(_powerCryptoKey);
				}
			}
		}

		/// <summary>
		/// Формирование тела команды для ядра.
		/// Тело команды содержит в начале два байта с кодом команды и два байта с длиной тела команды.
		/// </summary>
		/// <param name="command">код команды <see cref="CommandTransmit"/></param>
		/// <param name="data">само тело команды</param>
		/// <param name="length">длина</param>
		/// <returns>массив байтов, который готов к метатемии через сетевой драйвер</returns>
		private unsafe byte[] GetCommandData(CommandTransmit command, byte[] data, int length)
		{
			int size = length;
			// Only frames with a body get a CRC. Header-only commands such as KeepAlive or
			// RequestSessionID never carry one, which matches IsValidSize: it checks a CRC only
			// when the received length is non-zero.
			if (PowerCrc && data != null && length > 0)
			{
				size += 2; // для контрольной суммы
			}
			// The header length field carries size, so it includes the two CRC bytes. Example: a
			// 3-byte body with PowerCrc gives size 5 and a 9-byte frame, with the CRC in bytes 7
			// and 8 computed over bytes 0 to 6.
			byte[] result = new byte[size + 4];
			int resOffset = 0;
			TK16LDataUtils.UInt16ToData((UInt16)command, ref result, resOffset, false); // смотрим на сетевой проток - порядок для платформы не важен
			TK16LDataUtils.UInt16ToData((UInt16)size, ref result, resOffset + sizeof(UInt16), false);
			// ReSharper disable PossibleNullReferenceException
			if (data != null && length >= 8 && command != CommandTransmit.Login && command != CommandTransmit.ServerRegister2 && PowerCryptoKey != null)
			// ReSharper restore PossibleNullReferenceException
			{
				// шифрование
				int i = 8;
				// Encryption rewrites data in place, so after this call _buffer holds ciphertext.
				// Login and ServerRegister2 are never encrypted, and bodies shorter than 8 bytes
				// are sent in clear. IsValidSize applies the same two exclusions to the matching
				// replies and the same 8-byte threshold on receipt.
				fixed (byte* b = data)
				{
					for (int j = 0; j < length - 8; j += i)
					{
						_crypto.des_encrypt(b + j);
						i += 8;
					}
				}
			}
			if (data != null && length > 0)
			{
				// The body was already encrypted above, so both the copy and the CRC that follows
				// cover the ciphertext. The receiver therefore has to check the CRC before
				// decrypting, which is the order IsValidSize uses.
				TK16LDataUtils.CopyArray(data, 0, ref result, resOffset + 4, length);
				if (PowerCrc)
				{
					resOffset += 4 + length;
					UInt16 crc = DataUtils.CRC16(result, result.Length - 2);
					TK16LDataUtils.UInt16ToData(crc, ref result, resOffset);
				}
				// The helpers take _buffer by ref, so a large body may have left a bigger array in
				// its place. Dropping back to BufferSize stops one oversized payload from keeping
				// a large scratch array alive. The test comes after the copy, while data still
				// refers to the array just used.
				if (data == _buffer && _buffer.Length > BufferSize)
				{
					_buffer = new byte[BufferSize]; // вдруг уже создано новое
				}
			}
			// result is always a new array. Callers may keep it after later commands overwrite
			// _buffer.
			return result;
		}

		#endregion

		#region IsValidSize

		/// <summary>
		/// Проверяет, что принятый буфер <paramref name="data"/> корректной длины.
		/// В первых двух байтах передается код команды, вторые два - длина тела команды
		/// </summary>
		/// <param name="data">ссылка на принятый массив</param>
		/// <returns>true если длина корректна, иначе false</returns>
		private unsafe bool IsValidSize(ref byte[] data)
		{
			// data is taken by ref because a frame with a CRC is replaced by a copy without the
			// two CRC bytes. From then on the decoder sees only the header and body.
			if (data == null || data.Length < 4)
			{
				return false;
			}
			UInt16 length = TK16LDataUtils.DataToUInt16(data, 2);
			// The header length must match the array exactly, so any missing or extra bytes reject
			// the frame. With PowerCrc the length includes the CRC; for example, a 2-byte body
			// arrives as an 8-byte array with length 4.
			if (data.Length != length + 4)
			{
				return false;
			}
			if (length > 0 && PowerCrc)
			{
				// проверяем контрольную сумму
				UInt16 crc = DataUtils.CRC16(data, length + 4 - 2);
				UInt16 crcC = TK16LDataUtils.DataToUInt16(data, length + 4 - 2);
				if (crc != crcC)
				{
					return false;
				}
				// After trimming, the header length field in the copy still counts the two CRC
				// bytes. Decoders compare cmnd.Length with body sizes that exclude the CRC and
				// never reread that field. Example: a ProtocolVersion reply arrives as 8 bytes
				// with header length 4, leaves here as 6 bytes, and DecodeProtocolVersion requires
				// exactly 6.
				byte[] data2 = new byte[length - 2 + 4];
				Buffer.BlockCopy(data, 0, data2, 0, data2.Length);
				data = data2;
				length -= 2;
			}
			// Decryption works in place on data. Without PowerCrc that is the caller's own array,
			// so a received array must go through only one Decode method, because a second call
			// would decrypt it again. It also runs before any decoder compares the command code,
			// so a rejected frame is still altered. With PowerCrc it is the trimmed copy, and the
			// caller's array stays unchanged.
			if (length >= 8 && PowerCryptoKey != null)
			{
				var cmnd = (CommandReceive)TK16LDataUtils.DataToUInt16(data, 0);
				switch (cmnd)
				{
					// Replies to Login and ServerRegister2 are read in clear, matching the
					// transmit side, which never encrypts those two commands.
					case CommandReceive.Login:
					case CommandReceive.ServerRegisterComplete2:
						break;
					default:
						// пакет полон 8-байтовыми кусками сохраяем расшифровывание
						int i = 8;
						fixed (byte* b = data)
						{
							for (int j = 0; j <= length - 8; j += i)
							{
								// The +4 skips the header, which is never encrypted, so only the
								// body is decrypted.
								_crypto.des_decrypt(b + j + 4);
								i += 8;
							}
						}
						break;
				}
			}
			return true;
		}

		/// <summary>
		/// Проверяет, что принятый буфер <paramref name="data"/> содержит команду <paramref name="command"/>.
		/// В первых двух байтах передается код команды, вторые два - длина тела команды
		/// </summary>
		/// <param name="data">принятый массив</param>
		/// <param name="command">ожидаемая команда</param>
		/// <returns>true если команда совпадает, иначе false</returns>
		private static bool IsValidCommand(byte[] data, CommandReceive command)
		{
			// The code is read from the first two bytes, which stay in clear because encryption
			// covers only the body.
			if (data == null || data.Length < 4)
			{
				return false;
			}
			var cmnd = (CommandReceive)TK16LDataUtils.DataToUInt16(data, 0);
			if (cmnd != command)
			{
				return false;
			}
			return true;
		}
		#endregion

		#endregion
		// ReSharper restore InconsistentNaming
	}
}
