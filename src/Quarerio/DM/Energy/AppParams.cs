/*
 * Exposes the energy module's settings as typed properties stored in an XML document. Each
 * property formats its key into an XPath that selects the value attribute of a matching param
 * element under configuration/appSettings. It then reads or writes that value through an XPathXml,
 * passing a fixed default on reads and converting the result to the property's type. Because the
 * constructor stores the XPathXml in a static field, every instance reads and writes through the
 * one passed most recently.
 */
using System;
using Quarerio.Common.Shared;
using SI = System.Int32;

namespace Quarerio.DM.Energy {
	[Serializable]
	[Settings("Настройки энергетики", ReadAccess=UserType.Admin | UserType.Support, WriteAccess=UserType.Admin)]
    [ExcludeObfuscation]
    public class AppParams {

		const string _xpath = @"configuration/appSettings/param[@key=""{0}""]/@value";
		/// <summary>
		/// Static, so it is shared by all instances and replaced by each constructor call.
		/// </summary>
		static XPathXml _xpathXml;
		
		public AppParams(XPathXml xpathXml) {
			_xpathXml = xpathXml;
		}

		internal object GetValue(string name, Type type, object defaultValue) {
			return _xpathXml.GetValue(String.Format(_xpath, name), type, defaultValue);
		}

		internal void SetValue(string name, object value) {
			 _xpathXml.SetValue(String.Format(_xpath, name), value, false);
		}
		
		/// <summary>
		/// Вывод трассировочной информации
		/// </summary>
		[Settings("Вывод трассировочной информации")]
		public Boolean Trace {
			get { 
				return Convert.ToBoolean(GetValue("Trace", typeof(Boolean), false)); 
			}
			set {
				SetValue("Trace", value);
			}
		}

		/// <summary>
		/// The getter's default of 35 sits at the top of the declared 1..35 range.
		/// </summary>
		[Settings("Пауза опроса сч. с начала суток, мин", MinValue=1, MaxValue=35)]
		public SI PollNewDayPauseM {
			get { 
				return Convert.ToInt32(GetValue("PollNewDayPauseM", typeof(SI), 35)); 
			}
			set {
				SetValue("PollNewDayPauseM", value);
			}
		}		


		/// <summary>
		/// Порог фиксации отсутствия подачи Напряжения счетчика учета электроэнергии
		/// </summary>
		[Settings("Порог отсутвия напряжения по фазам, В", MinValue=5, MaxValue=1000)]
		public SI VoltageDropLevelV {
			get { 
				return Convert.ToInt32(GetValue("VoltageDropLevelV", typeof(SI), 20)); 
			}
			set {
				SetValue("VoltageDropLevelV", value);
			}
		}

		[Settings("Макс. коррекция часов сч. в сутки, с", MinValue=0, MaxValue=100000)]
		public SI MaxClockCorrectionS {
			get { 
				return Convert.ToInt32(GetValue("MaxClockCorrectionS", typeof(SI), 0)); 
			}
			set {
				SetValue("MaxClockCorrectionS", value);
			}
		}

		public SI TariffsSetCommandId {
			get { 
				return Convert.ToInt32(GetValue("TariffsSetCommandId", typeof(SI), 1)); 
			}
			set {
				SetValue("TariffsSetCommandId", value);
			}
		}
	}
}
