/*
 * Reads which device modules are installed on a remote controller and rebuilds the Modules branch
 * of the configuration tree to match. ModulesParams is the parameter object for that tree item.
 * Its Show hands itself to the single shared ModulesControl, which is placed into the owner
 * control and bound through Init to those parameters, the update callback and the controller
 * looked up for them. Pressing the read button does three things over the controller's protocol:
 * it reads the StartUpFolder registry value, browses that folder and passes the listing to
 * ShowModules, which replaces the item's children with one parameter object per recognised module
 * family. Init must run before the button is used, because the click handler talks to the
 * controller Init stores.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;

using RemoteAdmin;
using RemoteAdmin.Protocol;

using Quarerio.Common.Shared;

using ClientTK16L.Modules.Energy;
using ClientTK16L.Modules.Discovery;
using ClientTK16L.Modules.PIKA16;
using ClientTK16L.Modules.PLC;
using ClientTK16L.Modules.TMDA;
using Common=ClientTK16L.Common;

namespace ClientTK16L
{
	/// <summary>
	/// Parameter object for the Modules tree item. Apart from the change flag it holds no settings
	/// of its own.
	/// </summary>
	[Serializable]
	[Data]
	[ExcludeObfuscation]
	public class ModulesParams : IParams
	{
		private bool _isParamsChange = false;

		/// <summary>
		/// Copies this into a local because a class instance's this cannot be passed by ref.
		/// </summary>
		public void Show(Control ownerControl, IUpdateParams updateParams)
		{
			ModulesParams modulesParams = this;
			ModulesControl.ShowData(ownerControl, ref modulesParams, updateParams);
		}

		#region IParams Members

		public string Name
		{
			get { return "Модули"; }
		}

		public string Tooltip
		{
			get { return "Модули"; }
		}

		/// <summary>
		/// The table is kept out of XML: the getter always returns null and the setter discards
		/// what it is given.
		/// </summary>
		[XmlIgnore]
		public DataTable Data
		{
			get { return null; }
			set { }
		}

		public bool IsParamsChange
		{
			get { return _isParamsChange; }
			set
			{
				_isParamsChange = value;
			}
		}
		#endregion
	}

	public partial class ModulesControl : UserControl
	{
		private ControllerBase _controller;
		/// <summary>
		/// One instance shared by every ModulesParams.Show call. Each call re-parents and rebinds
		/// it, so the view always reflects the parameters bound last.
		/// </summary>
		private static readonly ModulesControl _modulesControl = new ModulesControl();
		private ModulesParams _modulesParams = new ModulesParams();
		private IUpdateParams _updateParams;

		public ModulesControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Returns without effect when the owner or the parameters are null. Otherwise it clears
		/// the owner's children so the shared control becomes its only child, docks it to fill, and
		/// then binds it.
		/// </summary>
		public static void ShowData(Control ownerControl, ref ModulesParams modulesParams, IUpdateParams updateParams)
		{
			if (ownerControl == null || modulesParams == null) return;
			ownerControl.Controls.Clear();
			ownerControl.Controls.Add(_modulesControl);
			_modulesControl.Dock = DockStyle.Fill;
			_modulesControl.Init(ref modulesParams, updateParams);
		}

		/// <summary>
		/// Rebinds the control without moving it to another parent.
		/// </summary>
		public void ShowData(ref ModulesParams modulesParams, IUpdateParams updateParams)
		{
			Init(ref modulesParams, updateParams);
		}


		/// <summary>
		/// Each step stops at the first failure: a failed registry read or browse shows an error
		/// and returns before the tree is touched. Any exception thrown along the way is reported
		/// through ShowException instead of escaping the click handler.
		/// </summary>
		private void btnRead_Click(object sender, EventArgs e)
		{
			try
			{
				Common.Log(String.Format("Чтение списка модулей, LineInfoRemoteAdmin={0}, AnswerTimeout={1}",                 
				                    			_controller.LineInfoRemoteAdmin, _controller.AnswerTimeout));
				Common.Log("Чтение каталога приложений");
				RegistryValueType valueType;
				object obj;
				if(
				    !_controller.ProcessProtocol.ReadRegistryKey(
				        "Чтение списка модулей", RegistryRoot.HKEY_LOCAL_MACHINE, @"Software\NPF QUARERIO\TK16L",
				        		"StartUpFolder", false, out valueType, out obj))
				{
					Common.ShowError("Ошибка чтения списка модулей");
					return;
				}
				// The registry value is used as the folder path passed to Browse.
				string path = Convert.ToString(obj);
				Common.Log(String.Format("Чтение каталога приложений - OK, ValueType={0}, Value={1}",                     
				                         SettingsAttribute.EnumToStr(valueType), obj));

				string xmlReturn;
				if(!_controller.ProcessProtocol.Browse(path, false, 1024, true, false, out xmlReturn))
				{
					Common.ShowError("Ошибка чтения списка модулей");
					return;
				}

				string[] modules = ShowModules(xmlReturn);
				// A fresh read counts as unchanged, so the change flag is cleared and saving is
				// re-enabled only after the tree has been rebuilt.
				SetChangeParams(false);
				Config.SaveEnabled = true;
				Common.Log(String.Format("Чтение списка моделей - OK, Modules=({0})", DataUtils.ArrayToStr(modules)));
				Common.ShowInfo("Чтение списка моделей - OK");
			}
			catch (Exception ex)
			{
				Common.ShowException("Чтение списка моделей", ex);
			}
		}

		/// <summary>
		/// Sets the change state for the Modules item, then asks the callback, when one is bound,
		/// to refresh the UI.
		/// </summary>
		private void SetChangeParams(bool isChange)
		{
			Common.SetChangeParams(isChange, _modulesParams, ItemType.Modules);
			if (_updateParams != null)
				_updateParams.UpdateParams();
		}

		/// <summary>
		/// Looks up the controller's item under the root, then its Modules child. Existing children
		/// are cleared so that repeated reads do not duplicate entries. For each family, any one of
		/// its file names in the listing adds exactly one child. For example, a listing holding
		/// Quarerio.DM.UK.MONO.dll and Quarerio.DM.PLC.dll yields {"UK", "PLC"}. Children are added
		/// in the fixed order Energy, UK, TMDA, PIKA16, RadioPort, ModbusUniversal, PLC, Discovery.
		/// </summary>
		private string[] ShowModules(string xml)
		{
			List<string> found = new List<string>();
			Item item = Common.GetChildItem(Config.Params.RootItem, _controller);
			item = Common.GetChildItem(item, ItemType.Modules);
			// With no Modules item, an empty array is returned and the configuration is not
			// redrawn.
			if (item == null)
				return found.ToArray();
			item.Items.Clear();
			ICollection<string> values = Common.GetFiles(xml);
			if (values.Contains("Quarerio.DM.Energy.dll") || 
				values.Contains("Quarerio.DM.Energy.PKE.dll") ||
				values.Contains("Quarerio.DM.Energy.CF35.dll") ||
				values.Contains("Quarerio.DM.Energy.MONO.dll") ||
				values.Contains("Quarerio.DM.Energy.INCOTEX.M250.dll")||
				values.Contains("Quarerio.DM.Energy.M234.dll"))
			{
				EnergyParams energyParams = new EnergyParams();
				Common.AddItem(item, ItemType.Energy, energyParams);
				found.Add("Energy");
			}
			if (values.Contains("Quarerio.DM.UK.dll")
				|| values.Contains("Quarerio.DM.UK.CF35.dll")
				|| values.Contains("Quarerio.DM.UK.MONO.dll"))
			{
				UKParams ukParams = new UKParams();
				Common.AddItem(item, ItemType.UK, ukParams);
				found.Add("UK");
			}
			if (values.Contains("Quarerio.DM.TMDA.dll") ||
				values.Contains("Quarerio.DM.TMDA.CF35.dll")||
				values.Contains("Quarerio.DM.TMDA.MONO.dll"))
			{
				TMDAParams tmdaParams = new TMDAParams();
				Common.AddItem(item, ItemType.TMDA, tmdaParams);
				found.Add("TMDA");
			}
            if (values.Contains("Quarerio.DM.PIKA16.dll")||
                values.Contains("Quarerio.DM.PIKA16.CF35.dll") ||
                values.Contains("Quarerio.DM.PIKA16.MONO.dll"))
			{
				PIKA16Params pika16Params = new PIKA16Params();
				Common.AddItem(item, ItemType.PIKA16, pika16Params);
				found.Add("PIKA16");
			}
			if (values.Contains("Quarerio.DM.RadioPort.dll") ||
				values.Contains("Quarerio.DM.RadioPort.CF35.dll") ||
				values.Contains("Quarerio.DM.RadioPort.MONO.dll"))
			{
				RadioPortParams radioPortParams = new RadioPortParams();
				Common.AddItem(item, ItemType.RadioPort, radioPortParams);
				found.Add("RadioPort");
			}
			if (values.Contains("Quarerio.DM.ModbusUniversal.dll") || 
				values.Contains("Quarerio.DM.ModbusUniversal.CF35.dll") ||
				values.Contains("Quarerio.DM.ModbusUniversal.MONO.dll"))
			{
                ModbusParams modbusParams = new ModbusParams();
                Common.AddItem(item, ItemType.Modbus, modbusParams);
                // The logged name is ModbusUniversal while the item type is Modbus.
                found.Add("ModbusUniversal");
			}
			if (values.Contains("Quarerio.DM.PLC.dll")||
				values.Contains("Quarerio.DM.PLC.CF35.dll") ||
				values.Contains("Quarerio.DM.PLC.MONO.dll")
				||values.Contains("Quarerio.DM.PLC.INCOTEX.M250.dll"))
			{
				PLCParams plcParams = new PLCParams();
				Common.AddItem(item, ItemType.PLC, plcParams);
				found.Add("PLC");
			}
			if (values.Contains("Quarerio.DM.Discovery.dll")||
				values.Contains("Quarerio.DM.Discovery.CF35.dll") ||
				values.Contains("Quarerio.DM.Discovery.MONO.dll"))
			{
				DiscoveryParams discoveryParams = new DiscoveryParams();
				Common.AddItem(item, ItemType.Discovery, discoveryParams);
				found.Add("Discovery");
			}

			// Redraws the configuration so the rebuilt children become visible.
			Main.This.ShowConfig();
			return found.ToArray();
		}

		/// <summary>
		/// Stores the parameters and callback and resolves the controller from the parameters.
		/// btnRead_Click needs that controller.
		/// </summary>
		private void Init(ref ModulesParams modulesParams, IUpdateParams updateParams)
		{
			_modulesParams = modulesParams;
			_updateParams = updateParams;
			_controller = Common.GetController(_modulesParams);
		}
	}
}
