/*
 * Holds one device's configuration and its last read state, and hands itself to the shared
 * DeviceRPControl for display. XML serialization keeps only DeviceParams, so the read time and
 * state exist only in memory.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;

using Quarerio.Common.Shared;
using Quarerio.DM.RadioPort;

namespace ClientTK16L
{
	[Serializable]
	[ExcludeObfuscation]
	[Data]
	public class DeviceRPParams : IParams
	{
		private bool _isParamsChange;

		[XmlElement(Namespace = "Quarerio.DM.RadioPort")]
		public DeviceParams DeviceParams = new DeviceParams();

		[XmlIgnore]
		public System.DateTime? DateTime = null;

		[XmlIgnore]
		public StateRP StateRP = new StateRP();

		public DeviceRPParams()
		{
			// Starts in the None state so the value lists show disabled until a successful read.
			StateRP.StateDeviceRP = StateDeviceRP.None;
		}

		public void Show(Control ownerControl, IUpdateParams updateParams)
		{
			// A local copy is needed because this cannot be passed by ref.
			DeviceRPParams deviceRPParams = this;
			DeviceRPControl.ShowData(ownerControl, ref deviceRPParams, updateParams);
		}

		public string Name
		{
			get
			{
				return string.Format("РП-422 ({0}:{1})", DeviceParams.IpAddress, DeviceParams.TcpPort);
			}
		}

		public string Tooltip
		{
			get
			{
				return string.Format("Радиопорт. IP адрес {0}:{1}", DeviceParams.IpAddress, DeviceParams.TcpPort);
			}
		}

		[XmlIgnore]
		public DataTable Data
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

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
	}
}
