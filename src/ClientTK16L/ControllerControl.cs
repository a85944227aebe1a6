/*
 * Shows one controller's settings and device information in a panel, and lets the user edit them,
 * read or write the device description, switch the controller to dial-up and export its meters to
 * Excel. The static ShowData reuses one shared instance: it puts it into the owner and calls Init,
 * which binds the parameter object and the controller and then fills the fields in ShowState. Each
 * edit is pushed into the parameter object by a Validated handler, which turns on
 * Config.SaveEnabled only when the value really changed. Read and write both drop any open
 * connection first and reconnect before they talk to the device XML file.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Quarerio.AsnPrj.Config;
using ClientTK16L.Modules.Energy;
using ConfigTK16L;
using Quarerio.Common.Shared;
using static Quarerio.Energy.IO.ENERGY_STRUCTURE;
using Quarerio.Protocols.TK16LEnergy;
using RemoteAdmin.Protocol;
using Quarerio.Common.Shared;

namespace ClientTK16L
{
	/// <summary>
	/// Контрол для отображения данных контроллера
	/// </summary>
	public partial class ControllerControl : UserControl
	{
	    /// <summary>
		/// Отобразить данные на контроле
		/// </summary>
		/// <param name="controllerParams">Параметры контроллера</param>
        /// <param name="updateParams">Интерфейс обновления данных от родителя</param>
		public static void ShowData(Control ownerControl, ref ControllerParams controllerParams, IUpdateParams updateParams)
		{
			// A null owner or null parameters leave the owner's contents untouched.
			if (ownerControl == null || controllerParams == null)
			{
				return;
			}
			// The shared instance is moved into the new owner; clearing first removes whatever the
			// owner showed before.
			ownerControl.Controls.Clear();
		    ownerControl.Controls.Add(_controllerControl);
		    _controllerControl.Dock = DockStyle.Fill;
			// Init runs after the control is attached, so ShowState fills fields that are already
			// in place.
			_controllerControl.Init(ref controllerParams, updateParams);
		}

        /// <summary>
        /// Replaced by the caller's object in Init. Every Validated handler writes into it, so
        /// edits go straight to the caller's configuration.
        /// </summary>
        private ControllerParams _controllerParams = new ControllerParams();
        private IUpdateParams _updateParams;
	    private ControllerBase _controller;
        /// <summary>
        /// One instance serves every ShowData call, so its fields and handlers survive switching
        /// between controllers, and Init must rebind all state each time.
        /// </summary>
        private static readonly ControllerControl _controllerControl = new ControllerControl();

		public ControllerControl()
		{
			InitializeComponent();
		}

        #region Реализация

        /// <summary>
		/// Проверка полей на корректность
		/// </summary>
		public bool IsCorrect()
		{
			// ValidateChildren raises the Validated handlers below, which push the current field
			// values into the parameters before the error provider is checked.
			ValidateChildren();
			return Common.IsCorrect(this, errorProvider);
		}

		private void tbxIPAddress_Validated(object sender, System.EventArgs e)
		{
			// A changed address drops the open connection, so the next connection uses the new address.
			if (_controllerParams.IPAddress != tbxIPAddress.Text)
			{
                Config.SaveEnabled = true;
				if (_controllerParams.Connected )
				{
					_controllerParams.Disconnect();
				}
			}
			_controllerParams.IPAddress = tbxIPAddress.Text;
		}

		private void numPort_Validated(object sender, System.EventArgs e)
		{
			// A port change also drops a live connection, like an address change. The Remote Admin
			// port below does not.
			if (_controllerParams.PortTK16L != (int) numPortTK16L.Value)
			{
                Config.SaveEnabled = true;
				if (_controllerParams.Connected )
				{
					_controllerParams.Disconnect();
				}
			}
			_controllerParams.PortTK16L = (int) numPortTK16L.Value;
		}

        private void numPortRemoteAdmin_Validated(object sender, System.EventArgs e)
        {
            if (_controllerParams.PortRemoteAdmin != (int)numPortRemoteAdmin.Value)
            {
                Config.SaveEnabled = true;
            }
            _controllerParams.PortRemoteAdmin = (int)numPortRemoteAdmin.Value;
        }

        private void numTimeout_Validated(object sender, System.EventArgs e)
        {
            // The field is in seconds and the parameter is in milliseconds. For example 2.5 s
            // gives 2500 ms, and the field maximum of 600 s gives 600000 ms.
            int newModbusTimeout = (int)(numTimeout.Value*1000); 
            if (_controllerParams.AnswerTimeout != newModbusTimeout)
            {
                Config.SaveEnabled = true;
            }
            _controllerParams.AnswerTimeout = newModbusTimeout;
        }

        private void tbxHeader_Validated(object sender, System.EventArgs e)
        {
            if (_controllerParams.Header != tbxHeader.Text)
            {
                Config.SaveEnabled = true;
            }
            _controllerParams.Header = tbxHeader.Text;

            // The tree item for these parameters is found under the root, and its owner re-sorts
            // its children. This runs on every validation, even when the header did not change.
            Item controllerItem = Common.GetChildItem(Config.Params.RootItem, _controllerParams);
            if (controllerItem != null && controllerItem.OwnerItem != null)
            {
                controllerItem.OwnerItem.Sort();
            }
            // The updater is null when the control was opened through the instance ShowData, so
            // the parent is then not notified.
            if (_updateParams != null)
            {
                _updateParams.UpdateConfig();
            }
        }

        private void tbxComment_Validated(object sender, System.EventArgs e)
        {
            if (_controllerParams.Comment != tbxComment.Text)
            {
                Config.SaveEnabled = true;
            }
            _controllerParams.Comment = tbxComment.Text;
        }

		private void Control_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter moves focus forward through tab stops, wrapping at the end. Leaving the
			// control raises its Validated handler, so Enter commits the value.
			if (e.KeyCode == Keys.Enter)
			{
                SelectNextControl((sender as Control),true, true, true, true);
			}
		}

		private void btnReadDeviceInfo_Click(object sender, System.EventArgs e)
		{
		    Common.Log("Считать информацию об устройстве");

            // Dropping the connection first makes Connect start a fresh session. ReadDeviceParams
            // is skipped when Connect fails.
            if (_controller == null) return;
            if (_controller.Connected)
                _controller.Disconnect();
		    bool ok = false;
            if (_controller.Connect(true) &&
                ReadDeviceParams())
                ok = true;

             // ShowState runs whether or not the read succeeded, so the fields show what the read
             // stored, such as an empty serial number after a failure. Only success is logged.
             ShowState();

         
            
            if (ok)
              Common.Log("Считать информацию об устройстве - ОК");

		}

        private void btnWriteDeviceInfo_Click(object sender, System.EventArgs e)
        {
            Common.Log("Установка информации об устройстве");

            // The dialog starts from the shown values. Its last argument is true when the Factory
            // flag is set in the program mode.
            string sn = tbxSerialNumber.Text;
            string header = tbxHeader.Text;
            string comment = tbxComment.Text;
            // Cancelling the dialog returns before any connection is touched.
            if (!ClientTK16L.Controller.SetDeviceInfo.ShowSetParams(ref sn, ref header, ref comment, !((Common.ProgramMode & ProgramMode.Factory) == 0)))
                return;

            if (_controller == null) return;
            if (_controller.Connected)
                _controller.Disconnect();
            bool ok = false;
            if (_controller.Connect(true) &&
                WriteDeviceParams(sn,header, comment) )
                ok = true;

            if (ok)
            {
                Common.Log("Установка информации об устройстве - ОК");
                Common.ShowInfo("Установка информации об устройстве - OK");
            }
            else
            {
                Common.LogError("Ошибка установки информации об устройстве");
                Common.ShowError("Ошибка установки информации об устройстве");
            }

        }

        public void ShowData(ref ControllerParams controllerData)
        {
            // Passes no updater, so header edits made afterwards do not call UpdateConfig.
            Init(ref controllerData, null);
        }

        private void buttonGoDialup_Click(object sender, System.EventArgs e)
        {
            Common.Log("Перевод контроллера в режим dialup");
            string buff;
            // The result is reported to the user either way; buff holds the controller's answer
            // and is only logged.
            bool ok = _controllerParams.GoToDialUp(out buff);
            Common.Log(string.Format("Перевод контроллера {0}[{1}]", ok ? "OK" : "FAIL", buff));
            Common.ShowInfo(ok ?"Успешно. Контроллер доступен в режиме DIALUP по IP 192.168.0.204" : "Ошибка. Попробуйте повторить");
        }

        #region Параметры контроллера

	    /// <summary>
	    /// The device description lives in this file on the controller. Read and write address the
	    /// same three XPaths in it.
	    /// </summary>
	    private const string _pathDeviceXml = "/NANDFlash/device.xml";
        
        private bool WriteDeviceParams(string serialNumber, string header, string comment)
        {
            // Only non-null values are sent, so a null argument leaves that XML value unchanged.
            // An empty string is still written.
            List<XPathValue> xPathValues = new List<XPathValue>();
            if (serialNumber != null)
            {
                XPathValue svValue = new XPathValue { XPath = "DeviceInfoParams/SerialNumber", Value = serialNumber };
                xPathValues.Add(svValue);
            }
            if (header != null)
            {
                XPathValue svValue = new XPathValue { XPath = "DeviceInfoParams/DeviceName", Value = header };
                xPathValues.Add(svValue);
            }
            if (comment != null)
            {
                XPathValue svValue = new XPathValue { XPath = "DeviceInfoParams/DeviceDescription", Value =  comment};
                xPathValues.Add(svValue);
            }

            return _controller.ProcessProtocol.WriteXmlValue(_pathDeviceXml, xPathValues.ToArray(), false);
        }

        private bool ReadDeviceParams()
        {
            string[] readXPath = new[]
                             {
                                 "DeviceInfoParams/SerialNumber",
                                 "DeviceInfoParams/DeviceName",
                                 "DeviceInfoParams/DeviceDescription" 
                             };
            string[] xPathDatas;
            // The answer entries are taken by position, matching the order of readXPath: 0 is the
            // serial number, 1 the device name and 2 the description.
            var isOk = _controller.ProcessProtocol.ReadXmlValue("Чтение параметров устройства", _pathDeviceXml, readXPath, true, out xPathDatas);
            string sn = string.Empty;
            // A failed read or a missing or empty answer entry gives an empty serial number, and
            // keeps the stored header and comment, so a failed read loses neither.
            if (isOk && DataUtils.Length(xPathDatas) >= 1 && DataUtils.Length(xPathDatas[0]) > 0)
            {
                sn = xPathDatas[0];
            }
            _controller.SetSerialNumber(sn);

            string head = _controllerParams.Header;
            if (isOk && DataUtils.Length(xPathDatas) >= 2 && DataUtils.Length(xPathDatas[1]) > 0)
            {
                head = xPathDatas[1];
            }
            // Setting Text does not raise Validated, so the handler is called directly. It stores
            // the header, marks the configuration for saving if it changed, re-sorts the tree and
            // notifies the parent.
            tbxHeader.Text = head;
            tbxHeader_Validated(null, null);

            string comment = _controllerParams.Comment;
            if (isOk && DataUtils.Length(xPathDatas) >= 3 && DataUtils.Length(xPathDatas[2]) > 0)
            {
                comment = xPathDatas[2];
            }
            tbxComment.Text = comment;
            tbxComment_Validated(null, null);

            // Returns the read result even when some answer entries were empty and the stored
            // values were kept.
            return isOk;
        }

        #endregion

        private void ShowState()
        {
            // Assigning Value outside a field's range throws, so stored ports must lie within 0 to
            // 65535 and the timeout within 0 to 600000 ms.
            tbxIPAddress.Text = _controllerParams.IPAddress;
            numPortTK16L.Value = _controllerParams.PortTK16L;
            numPortRemoteAdmin.Value = _controllerParams.PortRemoteAdmin;
            // Milliseconds go back to seconds, for example 2500 becomes 2.5. Setting Text and
            // Value here does not raise Validated, so filling the fields never turns on
            // SaveEnabled.
            numTimeout.Value = ((decimal) _controllerParams.AnswerTimeout)/1000;
            tbxHeader.Text = _controllerParams.Header;
            tbxComment.Text = _controllerParams.Comment;

            // Each caption is greyed out while its value is empty.
            lblProtocolVersion.Enabled = !string.IsNullOrEmpty(_controllerParams.ProtocolVersion);
            tbxProtocolVersion.Text = _controllerParams.ProtocolVersion;

            lblOSVersion.Enabled = !string.IsNullOrEmpty(_controllerParams.VersionBSP);
            tbxOSVersion.Text = _controllerParams.VersionBSP;

            lblProgramVersion.Enabled = !string.IsNullOrEmpty(_controllerParams.ProgramVersion);
            tbxProgramVersion.Text = _controllerParams.ProgramVersion;

            lblSerialNumber.Enabled = !string.IsNullOrEmpty(_controllerParams.SerialNumber);
            tbxSerialNumber.Text = _controllerParams.SerialNumber;

            lblMetrologyVersion.Enabled = !string.IsNullOrEmpty(_controllerParams.MetrologyVersion);
            tbxMetrologyVersion.Text = _controllerParams.MetrologyVersion;

            lblMetrologyMD5.Enabled = !string.IsNullOrEmpty(_controllerParams.MetrologyMD5);
            tbxMetrologyMD5.Text = _controllerParams.MetrologyMD5;

            // включить кнопку DIALUP?
            if (!string.IsNullOrEmpty(_controllerParams.IPAddress) &&
                (_controllerParams.IPAddress.Length == 11 || _controllerParams.IPAddress.Length == 12) &&
                (_controllerParams.IPAddress[0] == '+' || _controllerParams.IPAddress[0] == '8') && // IP адрес - это телефон
                !_controllerParams.IPAddress.Contains(".")
                )
            {
                // The address field holds a phone number here. For example "+" followed by 11
                // digits is 12 characters and shows the button, while any address with a dot hides
                // it.
                buttonGoDialup.Visible = true;
            }
            else
                buttonGoDialup.Visible = false;

            buttonExcel.Enabled = true;
            // Writing the device description is allowed only for the Admin and Support user types.
            // Export becomes available once any state has been shown.
            btnWriteDeviceInfo.Enabled = ClientTK16L.Config.Params.UserType == UserType.Admin || ClientTK16L.Config.Params.UserType == UserType.Support;

        }

        private void Init(ref ControllerParams controllerData, IUpdateParams updateParams)
        {
            // The caller's object is kept, not copied, so edits reach the caller's configuration
            // directly.
            _controllerParams = controllerData;
            _updateParams = updateParams;
            // The controller comes from the parameters, and read and write use it. If the lookup
            // yields null, those buttons return without action.
            _controller = Common.GetController(_controllerParams);
            ShowState();
        }

	    private void buttonExcel_Click(object sender, System.EventArgs e)
	    {
	        try
	        {
	            // Cancelling the dialog returns before anything is built or saved.
	            using (var sd = new SaveFileDialog { Filter = "Excel files|*.xls" })
	            {
	                if (sd.ShowDialog() != DialogResult.OK)
	                    return;

	                // заполняем записи
	                var excel = new ExcelExporter();
	                // Every row repeats the controller's address, header and serial number so rows
	                // can later be merged by address.
	                var record = new ExcelExporter.Record
	                {
	                    IpАдрес = _controllerParams.IPAddress,
	                    Заголовок = _controllerParams.Header,
	                    СерийныйНомер = _controllerParams.SerialNumber
	                };

	                // The meters come from the Energy child of the item selected in the main
	                // window. Without one, or without its energy data, the file is saved with no
	                // meter rows.
	                var item = ClientTK16L.Main.This.FindSelectedItemChildByType(ItemType.Energy);
	                if (item != null)
	                {
                        var eParams = item.ItemParams as EnergyParams;
                        if (eParams != null && eParams.InitEnergy != null)
	                    {
	                        foreach (var ti in eParams.InitEnergy.LIST_TI)
	                        {
	                            foreach (var m in ti.LIST_METERS)
	                            {
	                                // The record fields are set for every meter, but a row is
	                                // added only when the meter's first link entry exists and has
	                                // a channel. Otherwise the next meter overwrites these fields.
	                                record.ПараметрТочкиИзмеренияИдентификатор = ti.PROP_.OTHER.SYSTEM_ID_3136;
	                                record.ПараметрТочкиИзмеренияОписание = ti.PROP_.OTHER.LINE_NAME_3136;
	                                record.КоэффициентТрансформацииТокаВПервичнойСети = ti.PROP_.COEFF.I_PRIMARY_3136.ToString();
	                                record.КоэффициентТрансформацииТокаВВторичнойСети = ti.PROP_.COEFF.I_SECONDARY_3136.ToString();
	                                record.КоэффициентТрансформацииНапряженияВПервичнойСети = ti.PROP_.COEFF.U_PRIMARY_3136.ToString();
	                                record.КоэффициентТрансформацииНапряженияВВторичнойСети = ti.PROP_.COEFF.U_SECONDARY_3136.ToString();

                                    record.ПараметрСчётчикаТипСчётчика = SettingsAttribute.EnumToStr((Quarerio.Energy.Common.enum_Energy_Meter_Type)m.PROP_.OTHER.METER_TYPE_3082);
	                                record.ПараметрСчётчикаСерийныйНомер = m.PROP_.OTHER.METER_FACTORY_NUMBER_3082;
	                                record.ПараметрСчётчикаСвязнойНомер = m.PROP_.LINK_PARAM.METER_LINK_NUMBER_3082;

	                                if (m.LINK_TO_TK.LIST_TK.Count > 0 && m.LINK_TO_TK.LIST_TK[0].PROP_.TK.METER_COMMERCIAL_COMMON_CHANNEL_3168 != null)
	                                {
	                                    // Only the first link entry describes the line.
	                                    record.ОсновнаяЛинияТкТипЛинии = SettingsAttribute.EnumToStr(m.LINK_TO_TK.LIST_TK[0].PROP_.TK.METER_COMMERCIAL_COMMON_CHANNEL_3168.LineType);

	                                    // RS232 kinds give the COM number, RS485 kinds give the RS
	                                    // number, and TCP kinds give the IP and port (a null IP
	                                    // leaves ":" followed by the port). Any other line type
	                                    // leaves the text empty.
	                                    var szЛиния = string.Empty;
	                                    switch (m.LINK_TO_TK.LIST_TK[0].PROP_.TK.METER_COMMERCIAL_COMMON_CHANNEL_3168.LineType)
	                                    {
	                                        case LineType.RS232:
	                                        case LineType.CE832C_RS232:
	                                            szЛиния = m.LINK_TO_TK.LIST_TK[0].PROP_.TK.METER_COMMERCIAL_COMMON_CHANNEL_3168.ComNumber.ToString();
	                                            break;
	                                        case LineType.RS485:
	                                        case LineType.INTPLC:
	                                        case LineType.CE832C_RS485:
	                                            szЛиния = m.LINK_TO_TK.LIST_TK[0].PROP_.TK.METER_COMMERCIAL_COMMON_CHANNEL_3168.RsNumber.ToString();
	                                            break;
                                        case LineType.IP485:
                                        case LineType.TCPIP:
	                                            szЛиния = (m.LINK_TO_TK.LIST_TK[0].PROP_.TK.METER_COMMERCIAL_COMMON_CHANNEL_3168.IP ?? string.Empty) + ":" + m.LINK_TO_TK.LIST_TK[0].PROP_.TK.METER_COMMERCIAL_COMMON_CHANNEL_3168.TcpPort;
	                                            break;
	                                    }
                                        // A phone number is appended, for example "3 тел(...)" for
                                        // COM 3.
                                        if(!string.IsNullOrEmpty(m.LINK_TO_TK.LIST_TK[0].PROP_.TK.TK_PHONENUMBER))
	                                    {
	                                        szЛиния = szЛиния + " тел(" + m.LINK_TO_TK.LIST_TK[0].PROP_.TK.TK_PHONENUMBER + ")";
	                                    }
	                                    record.ОсновнаяЛинияТкОписание = szЛиния;
	                                    excel.AddRecord(record);

	                                    // A fresh record is made after each AddRecord, so later
	                                    // meters never write into the object already passed to it.
	                                    record = new ExcelExporter.Record
	                                    {
	                                        IpАдрес = _controllerParams.IPAddress,
	                                        Заголовок = _controllerParams.Header,
	                                        СерийныйНомер = _controllerParams.SerialNumber
	                                    };
	                                }
	                            }
	                        }
	                    }
	                }

                    // сливаем записи с одинаковым IP
                    excel.MergeRecordsBySameIp();

	                // сохраняем
	                excel.Save(sd.FileName);

	                // показываем 
	                try
	                {
	                    // Opens the saved file with its associated application. Any failure to
	                    // open it is ignored, because the file is already saved.
	                    System.Diagnostics.Process.Start(sd.FileName);
	                }
	                catch
	                {
	                }
	            }
	        }
	        catch (System.Exception exc)
	        {
	            // Any failure while building or saving the file ends the export with this message,
	            // and no file is opened.
	            MessageBox.Show("Ошибка экспорта:"+exc.Message,
					"Ошибка",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
	        }
	    }
        #endregion
    }
}
