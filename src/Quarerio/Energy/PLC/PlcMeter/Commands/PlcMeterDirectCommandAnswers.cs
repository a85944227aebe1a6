/*
 * Describes meter answers in Russian: a success flag, or raw reply bytes.
 */
using Quarerio.Energy.PLC.ConsumerData;

namespace Quarerio.Energy.PLC.PlcMeter.Commands
{
	public class PlcMeterDirectCommandAnswerResult : PlcMeterCommandAnswerBase
	{
		public bool Result;
		public override string ToString()
		{
			if (Result)
			{
				return "Выполнена успешно";
			}
			return "Ошибка выполнения";
		}
	}
    public class PlcMeterDirectCommandAnswerDirectCmd : PlcMeterCommandAnswerBase
	{
		public byte[] indata;
		public override string ToString()
		{
			// Null or empty data means no reply. Otherwise the length and hyphenated hex follow,
			// e.g. "01-AB".
			if (indata != null && indata.Length>0)
			{
                return "Получен ответ: [" + indata.Length + "] " + System.BitConverter.ToString(indata);
			}
			return "Счетчик не ответил на запрос";
		}
	}
}
