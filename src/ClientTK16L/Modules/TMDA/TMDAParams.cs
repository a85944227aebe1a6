/*
 * Describes the TMDA module for the configuration tree and shows its panel through the shared
 * TMDAControl.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Quarerio.DM.TMDA;

namespace ClientTK16L.Modules.TMDA
{
	[Serializable]
	[ExcludeObfuscation]
	[Data]
	public class TMDAParams : IParams
	{
		/// <summary>
		/// Excluded from XML; filled by reads from the controller.
		/// </summary>
		[XmlIgnore]
		public Quarerio.DM.TMDA.DeviceParams[] DevicesParams;

		private bool _isParamsChange;

		public string Name => "ТМДА24";

		public string Tooltip => "Терминальный модуль дискретно-аналоговый";

		[XmlIgnore]
		public DataTable Data
		{
			get
			{
				// Has no table data, and the setter discards values.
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

		public void Show(Control ownerControl, IUpdateParams updateParams)
		{
			// Passes itself through a local so that the ref call cannot replace this instance.
			TMDAParams tmdaParams = this;
			TMDAControl.ShowData(ownerControl, ref tmdaParams, updateParams);
		}
	}
}
