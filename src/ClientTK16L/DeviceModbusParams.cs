/*
 * Holds one Modbus device's configuration for XML storage, plus its last read poll state, which is
 * kept only in memory. As an IParams item it gives a name and tooltip built from the device ID,
 * and Show hands itself to DeviceModbusControl for display and editing.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Quarerio.DM.ModbusUniversal;
using System.Windows.Forms;
using DeviceParams = Quarerio.DM.ModbusUniversal.DeviceParams;

namespace ClientTK16L
{
	[Serializable]
	[DataAttribute]
	[ExcludeObfuscation]
	public class DeviceModbusParams : IParams
	{
		#region fields
		/// <summary>
		/// Separator between hex bytes when command and mask bytes are turned into text and back.
		/// </summary>
		public const char HexDivider = ' ';
		[XmlElement(Namespace = "Quarerio.DM.ModbusUniversal")]
		public DeviceParams DeviceParams = new DeviceParams();
		/// <summary>
		/// Runtime results of the last state read; they are not written to XML and start empty.
		/// </summary>
		[XmlIgnore]
		public DateTime? DateTime = null;
		[XmlIgnore]
		public StateModbus[] StateModbus = new StateModbus[0];

		#endregion

		private bool _isParamsChange;

		#region Overriding IParams

		/// <summary>
		/// Passes this instance by reference, so edits made in the control change this object.
		/// </summary>
		public void Show(Control ownerControl, IUpdateParams updateParams)
		{
			DeviceModbusParams deviceModbusParams = this;
			DeviceModbusControl.ShowData(ownerControl, ref deviceModbusParams, updateParams);
		}

		public string Name
		{
			get { return string.Format("Modbus ({0})", DeviceParams.DeviceID); }
		}

		public string Tooltip
		{
			get { return string.Format("Modbus. Идентификатор {0}", DeviceParams.DeviceID); }
		}

		/// <summary>
		/// Not used by this item: reads return null and writes are ignored.
		/// </summary>
		[XmlIgnore]
		public DataTable Data { get { return null; } set { } }

		public bool IsParamsChange
		{
			get
			{
				return _isParamsChange;
			}
			set
			{
				_isParamsChange = value;
			}
		}

		#endregion
	}
}
