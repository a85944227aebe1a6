/*
 * A settings panel for one electricity meter. ShowData docks one shared instance into a host
 * control, and Init loads a MeterEnergyParams object into the tabs. Each field's Validated handler
 * then writes its value back to that object, marks the configuration dirty when the value changed
 * and calls IUpdateParams. SetState enables or disables controls by line type and checkbox, clears
 * errors on disabled controls and raises CorrectEvent. The command and poll buttons send requests
 * through the controller and start tmTimeout. Replies come back on callbacks that move to the UI
 * thread; the callback or the timer then calls Complete, which restores the buttons and may
 * disconnect.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Quarerio.AsuTp.ClientTK16L;
using Quarerio.Public.Exceptions;
using Quarerio.Public;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.DM.Protocol;
using EditCommandParams = ClientTK16L.Modules.PLC.EditCommandPLCParams;

namespace ClientTK16L.Modules.Energy
{
    /// <summary>
    /// Центр управления счетчика электроэнергии, содержит все элементы управления и логику для работы с ними
    /// </summary>
    public class MeterEnergyControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Экземпляр класса управления счетчика электроэнергии
        /// </summary>
        private static MeterEnergyControl _meterEnergyControl = new MeterEnergyControl();

        /// <summary>
        /// Backing delegate for CorrectEvent; SetCorrect invokes it directly with the result of
        /// Common.IsCorrect whenever any validation state may have changed.
        /// </summary>
        private CorrectEventHandler fc;
        /// <summary>
        /// Controller for the meter, taken from Common.GetController in Init; the command and poll
        /// buttons use it to connect, send and register reply callbacks, so it is null until Init
        /// has run.
        /// </summary>
        private ControllerBase _controller;
        /// <summary>
        /// Optional listener told after every stored edit; each handler checks it for null before
        /// calling UpdateParams.
        /// </summary>
        private IUpdateParams _updateParams;

        /// <summary>
        /// Закладка управляющей команды
        /// </summary>
        private TabPage _pageControlCommand;
        /// <summary>
        /// Закладка прямой команды
        /// </summary>
        private TabPage _pageDirectCommand;
        /// <summary>
        /// Список параметров счетчиков электроэнергии в активной точке учета
        /// </summary>
        private System.Collections.Generic.List<Item> _meterItemList;
        /// <summary>
        /// The meter's own item, passed with _meterItemList to the copy dialog opened by
        /// btApplyToMeters_Click.
        /// </summary>
        private Item _meterItem;
        /// <summary>
        /// Контейнер элементов управления
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Holds the per-control error texts; Common.IsCorrect reads it to decide whether the whole
        /// panel is valid, and ResetErrorDisabled clears entries on disabled controls so hidden
        /// fields cannot block saving.
        /// </summary>
        private ErrorProvider errorProvider;
        private TabControl tabControl;
        private TabPage tabPage1;
        private GroupBox groupBox4;
        private ComboBox cbxStopBits;
        private Label label16;
        private ComboBox cbxParity;
        private Label label15;
        private ComboBox cbxDataBits;
        private Label label17;
        private ComboBox cbxBaudRate;
        private Label label19;
        private GroupBox groupBox3;
        private Label lblTcpPortReserve;
        private TextBox tbxIpAddressReserve;
        private Label lblIpAddressReserve;
        private ComboBox cbxDeviceTypeReserve;
        private Label lblDeviceTypeReserve;
        private Label label13;
        private NumericUpDown numLineNumberReserve;
        private ComboBox cbxLineTypeReserve;
        private Label label14;
        private GroupBox groupBox2;
        private Label lblTcpPortMain;
        private TextBox tbxIpAddressMain;
        private Label lblIpAddressMain;
        private ComboBox cbxDeviceTypeMain;
        private Label lblDeviceTypeMain;
        private Label label6;
        private NumericUpDown numLineNumberMain;
        private ComboBox cbxLineTypeMain;
        private Label label5;
        private GroupBox groupBox1;
        private TextBox tbxPassword;
        private Label label4;
        private TextBox tbxLinkNumber;
        private Label label3;
        private ComboBox cbxMeterType;
        private TextBox tbxSerialNumber;
        private Label label2;
        private Label label1;
        private TabPage tabPage2;
        private GroupBox groupBox6;
        private Label lblPeriodCurrent;
        private NumericUpDown numPeriodCurrent;
        private Label lblModeCurrent;
        private ComboBox cbxModeCurrent;
        private CheckBox chbxSendCurrent;
        private ToolTip toolTip;
        private TabPage tabPage3;
        private GroupBox groupBox5;
        private NumericUpDown numMinDeltaDT;
        private Label lblMinDeltaDT;
        private NumericUpDown numMaxDeltaDT;
        private Label lblMaxDeltaDT;
        private CheckBox chbxCorrectTime;
        private GroupBox gbxReserveLineCurrent;
        private Label lblTcpPortReserveCurrent;
        private TextBox tbxIpAddressReserveCurrent;
        private Label lblIpAddressReserveCurrent;
        private ComboBox cbxDeviceTypeReserveCurrent;
        private Label lblDeviceTypeReserveCurrent;
        private Label label10;
        private NumericUpDown numLineNumberReserveCurrent;
        private ComboBox cbxLineTypeReserveCurrent;
        private Label label11;
        private GroupBox gbxMainLineCurrent;
        private Label lblTcpPortMainCurrent;
        private TextBox tbxIpAddressMainCurrent;
        private Label lblIpAddressMainCurrent;
        private ComboBox cbxDeviceTypeMainCurrent;
        private Label lblDeviceTypeMainCurrent;
        private Label label21;
        private NumericUpDown numLineNumberMainCurrent;
        private ComboBox cbxLineTypeMainCurrent;
        private Label label22;
        private GroupBox groupBox7;
        private DateTimePicker dtpInputDateTime;
        private Label label8;
        private Label label7;
        private DateTimePicker dtpOutputDateTime;
        private GroupBox groupBox8;
        private NumericUpDown numDelayReadLastHalfHour;
        private Label label12;
        private NumericUpDown numDataLivePeriod;
        private Label label9;
        private TabPage pageControlCommand;
        private Panel panel1;
        private Button btnRunCommand;
        private Splitter splitter2;
        private System.Windows.Forms.PropertyGrid propsCommandParams;
        private TabPage pageDirectCommand;
        private Panel panel3;
        private Button btnRunMeterCommand;
        private Splitter splitter3;
        private System.Windows.Forms.PropertyGrid propsMeterCommand;
        private ImageList imageList;
        /// <summary>
        /// Answer watchdog: each send restarts it at AnswerTimeout + 1000 ms, a reply callback
        /// stops it, and if it fires first tmTimeout_Tick reports no answer and calls Complete.
        /// </summary>
        private Timer tmTimeout;
        private NumericUpDown numTcpPortMain;
        private NumericUpDown numTcpPortReserve;
        private NumericUpDown numTcpPortMainCurrent;
        private NumericUpDown numTcpPortReserveCurrent;
        private Label label18;
        /// <summary>
        /// The three read-period combo boxes hold minute values as strings; Init matches them by
        /// string to the stored int, and their Validated handlers parse the selected string back
        /// with int.TryParse.
        /// </summary>
        private ComboBox cbReadPeriodMin;
        private Label label20;
        private NumericUpDown numReadTryCount;
        private ComboBox cbReadEventsPeriod;
        private Label label24;
        private ComboBox cbReadDrumsPeriod;
        private Label label23;
        private Button btApplyToMeters;
        private TextBox tbPhoneNum;
        private Label label25;
        private GroupBox groupBox9;
        private CheckBox chbxReadNmin;
        private NumericUpDown numNminStoreDays;
        private Label label26;
        private Button btnPollNow;
        /// <summary>
        /// Параметры счетчика электроэнергии. Хранит список настроек счетчика 
        /// </summary>
        private MeterEnergyParams _meterEnergyParams = new MeterEnergyParams();

        /// <summary>
        /// Конструктор
        /// </summary>
        public MeterEnergyControl()
        {
            // Builds every control, wires the Validated, KeyDown and change handlers, and sets
            // designer defaults that Init later overwrites.
            InitializeComponent();

            // Keeps the two command pages so SetVisibleTabPage can add them back after they were
            // removed from tabControl for a non-Mercury meter.
            _pageControlCommand = pageControlCommand;
            _pageDirectCommand = pageDirectCommand;
        }
        /// <summary>
        /// Инициализация данных из их класса с настройками
        /// </summary>
        /// <param name="ownerControl">Объект управления родителя</param>
        /// <param name="meterEnergyParams">Класс параметров MeterEnergyParams со всеми настройками</param>
        /// <param name="updateParams">Интерфейс для обновления параметров</param>
        /// <param name="meterItemList">Спискок параметро счетчиков в в активной точке учета  </param>
        /// <param name="meterItem">Объект параметров счетчика</param>
        public static void ShowData(Control ownerControl, ref MeterEnergyParams meterEnergyParams, IUpdateParams updateParams,
            System.Collections.Generic.List<Item> meterItemList, Item meterItem)
        {
            // Returns without changing the host when either the host or the parameter object is
            // missing; a null updateParams, list or item is accepted.
            if (ownerControl == null ||
                meterEnergyParams == null
                )
            {
                return;
            }

            // Clearing the host first removes whatever editor was docked there before; the single
            // static instance is then re-added and re-parented rather than a new control being
            // created.
            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_meterEnergyControl);
            _meterEnergyControl.Dock = DockStyle.Fill;   
            // Init rebinds the shared instance to the new parameter object, so the previous object
            // stops receiving edits from this moment on.
            _meterEnergyControl.Init(ref  meterEnergyParams, updateParams,
                meterItemList, meterItem);
        }
        /// <summary>
        /// Проверка корректности всех параметров
        /// </summary>
        /// <returns></returns>
        public bool IsCorrect()
        {
            // ValidateChildren runs validation on the child controls, so their Validated handlers
            // copy the current screen values into _meterEnergyParams before the error state is
            // checked.
            ValidateChildren();
            // The panel counts as correct only when Common.IsCorrect finds no error set in
            // errorProvider for the controls under this one.
            return Common.IsCorrect(this, errorProvider);
        }

        /// <summary>
        /// Изменение значения в поле ComboBox cbxMeterType
        /// </summary>
        private void cbxMeterType_Validated(object sender, EventArgs e)
        {
            // The combo text is mapped back to the enum through SettingsAttribute.StrToEnum, the
            // inverse of the EnumToStr used when Init selected the item.
            Quarerio.Energy.Common.enum_Energy_Meter_Type iValue = (Quarerio.Energy.Common.enum_Energy_Meter_Type)SettingsAttribute.StrToEnum
                (cbxMeterType.Text, typeof(Quarerio.Energy.Common.enum_Energy_Meter_Type));
            // The change is flagged only when the value really differs and Common.ControlInMain
            // returns true; the new value is stored either way.
            if (_meterEnergyParams.MeterType != iValue && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            // The meter type is stored before SetMeterState and SetState(false) run, since
            // SetState reads it to decide whether the Mercury-only command pages are shown.
            _meterEnergyParams.MeterType = iValue;
            //
            Item item = Common.GetParentItem(_meterEnergyParams, ItemType.MeterEnergy);
            // When Common.SetMeterState reports a change for the parent meter item, the main
            // window's configuration view is redrawn.
            if (Common.SetMeterState(item, _meterEnergyParams))
            {
                Main.This.ShowConfig();
            }
            //
            SetState(false);
             
            // This null check before UpdateParams recurs in every handler below, because ShowData
            // accepts a null listener.
            if (_updateParams != null)
            {
                _updateParams.UpdateParams(); 
            }
        }

        /// <summary>
        /// Изменение значения в поле TextBox tbxSerialNumber
        /// </summary>
        private void tbxSerialNumber_Validated(object sender, EventArgs e)
        {
            // An empty string means "no error"; the same variable is then passed to SetError, so a
            // valid entry also clears an earlier error icon.
            string Error = string.Empty;
            if (tbxSerialNumber.Text == string.Empty) Error = "Введите серийный номер";
            else
            {
                char ch, chLower;
                // Each character is lower-cased and accepted if it is a digit, an underscore or a
                // Latin letter a–z. "AB_12" passes, while "AB-12" stops at '-' and Cyrillic
                // letters fail. Only the first bad character matters because the loop breaks.
                for (int i = 0; i < tbxSerialNumber.Text.Length; i++)
                {
                    ch = tbxSerialNumber.Text[i];
                    chLower = Char.ToLower(ch);
                    if ((!Char.IsDigit(chLower)) &&
                        (chLower != '_') && //допустимые символы..
                        !(chLower >= 'a' && chLower <= 'z'))
                    {
                        Error = "Недопустимый символ в серийном номере";
                        break;
                    }
                }
            }
            // The error is shown and CorrectEvent raised before the early return, so listeners
            // learn about an invalid serial even though nothing is stored.
            errorProvider.SetError(tbxSerialNumber, Error);
            SetCorrect();
            // An invalid serial is never written, so the parameter object keeps its last valid
            // value while the box shows the rejected text.
            if (Error != string.Empty) return;
            //
            if (_meterEnergyParams.SerialNumber != tbxSerialNumber.Text && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            // The serial is stored as text; the command builders later parse it to an int, so a
            // serial containing letters gives MeterSerial 0 there.
            _meterEnergyParams.SerialNumber = tbxSerialNumber.Text;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams(); 
            }
        }



        /// <summary>
        /// Изменение значения в поле TextBox tbxLinkNumber
        /// </summary>
        private void tbxLinkNumber_Validated(object sender, EventArgs e)
        {
            string Error = string.Empty;
            // The link number is only required to be non-empty; its content is not checked
            // further.
            if (tbxLinkNumber.Text == string.Empty) Error = "Введите связной номер";

            errorProvider.SetError(tbxLinkNumber, Error);
            SetCorrect();
            if (Error != string.Empty) return;

            if (_meterEnergyParams.LinkNumber != tbxLinkNumber.Text && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.LinkNumber = tbxLinkNumber.Text;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Изменение значения в поле TextBox tbxPassword
        /// </summary>
        private void tbxPassword_Validated(object sender, EventArgs e)
        {
            // The password has no validation at all, so an empty password is stored as an empty
            // string.
            if (_meterEnergyParams.Password != tbxPassword.Text && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.Password = tbxPassword.Text;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Изменение значения в чек-боксе chbxCorrectTime
        /// </summary>
        private void chbxCorrectTime_Validated(object sender, EventArgs e)
        {
            if (_meterEnergyParams.CorrectTime != chbxCorrectTime.Checked && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.CorrectTime = chbxCorrectTime.Checked;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Изменение значения в поле NumericUpDown numMaxDeltaDT
        /// </summary>
        private void numMaxDeltaDT_Validated(object sender, EventArgs e)
        {
            string Error = string.Empty;
            // The maximum is entered in minutes and the minimum in seconds, so the maximum is
            // scaled by 60 before comparing. For example, max 1 with min 60 passes, while max 1
            // with min 90 fails (60 < 90).
            if (numMaxDeltaDT.Value * 60 < numMinDeltaDT.Value)
            {
                Error = "Максимальный разбег должен быть больше минимального";
            }

            errorProvider.SetError(numMaxDeltaDT, Error);
            SetCorrect();
            if (Error != string.Empty) return;

            // The stored value is compared in minutes, matching what the box shows;
            // Convert.ToInt32 is safe because the box limits the value to 1..65535.
            if (_meterEnergyParams.MaxDeltaDT != numMaxDeltaDT.Value && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.MaxDeltaDT = Convert.ToInt32(numMaxDeltaDT.Value);
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Изменение значения в поле NumericUpDown numMinDeltaDT
        /// </summary>
        private void numMinDeltaDT_Validated(object sender, EventArgs e)
        {
            string Error = string.Empty;
            // Mirror of the check in numMaxDeltaDT_Validated, with the same minutes-to-seconds
            // scaling, so equal limits (min 60 s, max 1 min) are accepted by both.
            if (numMinDeltaDT.Value  > numMaxDeltaDT.Value * 60)
            {
                Error = "Минимальный разбег должен быть меньше максимального";
            }

            errorProvider.SetError(numMinDeltaDT, Error);
            SetCorrect();
            if (Error != string.Empty) return;

            if (_meterEnergyParams.MinDeltaDT != numMinDeltaDT.Value && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.MinDeltaDT = Convert.ToInt32(numMinDeltaDT.Value);
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Изменение значения в поле NumericUpDown numDelayReadLastHalfHour
        /// "Задержка чтения последей получасовки с"
        /// </summary>
        private void numDelayReadLastHalfHour_Validated(object sender, EventArgs e)
        {
            if (_meterEnergyParams.DelayReadLastHalfHour != numDelayReadLastHalfHour.Value &&
                Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            // Stored in seconds as entered; the box limits it to 0..1799, just under half an hour.
            _meterEnergyParams.DelayReadLastHalfHour = Convert.ToInt32(numDelayReadLastHalfHour.Value);
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение значения в поле NumericUpDown numDataLivePeriod
        /// </summary>
        private void numDataLivePeriod_Validated(object sender, EventArgs e)
        {
            if (_meterEnergyParams.DataLivePeriodCommon != numDataLivePeriod.Value &&
                Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.DataLivePeriodCommon = Convert.ToInt32(numDataLivePeriod.Value);
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Изменение значения в поле ComboBox cbxLineTypeMain
        /// </summary>
        private void cbxLineTypeMain_Validated(object sender, EventArgs e)
        {
            // When the line type changes, the line number and port are rewritten with it, because
            // both are kept in type-specific slots of the same LineAddress.
            Quarerio.Protocols.TK16LEnergy.LineType lineType = (Quarerio.Protocols.TK16LEnergy.LineType)SettingsAttribute.StrToEnum
                (cbxLineTypeMain.Text, typeof(Quarerio.Protocols.TK16LEnergy.LineType));
            if (_meterEnergyParams.LineAddressMain.LineType != lineType && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            // The type must be stored first: SetLineNumber picks the slot by LineType, and
            // SetTcpPort reads the number back through GetLineNumber, which also switches on
            // LineType.
            _meterEnergyParams.LineAddressMain.LineType = lineType;
            // The LineAddress is passed by ref so the writes reach the field held by
            // _meterEnergyParams.
            SetLineNumber((byte)numLineNumberMain.Value, ref _meterEnergyParams.LineAddressMain);
            // The port is recomputed from the current device-type text and the freshly stored line
            // number, keeping the dependent port in step with the new line type.
            SetTcpPort(cbxDeviceTypeMain.Text, ref _meterEnergyParams.LineAddressMain);
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение номера линии в поле NumericUpDown numLineNumberMain
        /// </summary>
        private void numLineNumberMain_Validated(object sender, EventArgs e)
        {
            // Compared against GetLineNumber, which reads whichever slot the current line type
            // uses; the byte cast fits because the box keeps NumericUpDown's default maximum of
            // 100.
            if (GetLineNumber(_meterEnergyParams.LineAddressMain) != numLineNumberMain.Value && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            // For IP485 lines SetLineNumber may also rewrite the port, and SetTcpPort then sets
            // the port again from the device type in the combo box.
            SetLineNumber((byte)numLineNumberMain.Value, ref _meterEnergyParams.LineAddressMain);
            SetTcpPort(cbxDeviceTypeMain.Text, ref _meterEnergyParams.LineAddressMain);
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение значения в поле ComboBox cbxDeviceTypeMain
        /// </summary>
        private void cbxDeviceTypeMain_Validated(object sender, EventArgs e)
        {
            // A device-type change only affects the port, which Common.GetTcpPort derives from the
            // line number and the device type.
            DeviceType deviceType = (DeviceType)SettingsAttribute.StrToEnum
                (cbxDeviceTypeMain.Text, typeof(DeviceType));
            ushort tcpPort = Common.GetTcpPort((byte)numLineNumberMain.Value, deviceType);
            if (_meterEnergyParams.LineAddressMain.TcpPort !=  tcpPort
                 && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            // Only the port is written here; the line number stays as it was, so GetLineNumber may
            // later read it differently if the device type it infers from the new port changes.
            _meterEnergyParams.LineAddressMain.TcpPort = tcpPort;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение IP-адреса в поле TextBox tbxIpAddressMain
        /// </summary>
        private void tbxIpAddressMain_Validated(object sender, EventArgs e)
        {
            // CheckIpAddress sets or clears the error and raises CorrectEvent; when it fails, the
            // stored IP keeps its previous value.
            if (!CheckIpAddress(tbxIpAddressMain))
            {
                return;
            }

            if (_meterEnergyParams.LineAddressMain.IP != tbxIpAddressMain.Text && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.LineAddressMain.IP = tbxIpAddressMain.Text;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение порта в поле NumericUpDown numTcpPortMain
        /// </summary>
        private void numTcpPortMain_Validated(object sender, EventArgs e)
        {
            // A manually typed port is only possible for TCPIP lines, because SetState disables
            // this box for every other line type.
            if (_meterEnergyParams.LineAddressMain.TcpPort != numTcpPortMain.Value && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            // The box range 0..65535 matches ushort, so Convert.ToUInt16 cannot overflow here.
            _meterEnergyParams.LineAddressMain.TcpPort = Convert.ToUInt16(numTcpPortMain.Value);
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        #region Резервная линия


        /// <summary>
        /// Измненение значения в поле ComboBox cbxLineTypeReserve
        /// </summary>
        private void cbxLineTypeReserve_Validated(object sender, EventArgs e)
        {
            // Index 0 of this combo is the extra "Нет" entry inserted by FillComboBoxes; the enum
            // still receives whatever StrToEnum returns for that text.
            Quarerio.Protocols.TK16LEnergy.LineType lineType = (Quarerio.Protocols.TK16LEnergy.LineType)SettingsAttribute.StrToEnum
                (cbxLineTypeReserve.Text, typeof(Quarerio.Protocols.TK16LEnergy.LineType));
            // The reserve line counts as used for any entry other than the inserted "Нет" at index
            // 0.
            bool useReserve = true;
            if (cbxLineTypeReserve.SelectedIndex == 0) useReserve = false;

            // A change to either the on/off state or the line type marks the configuration dirty,
            // so switching "Нет" on or off is detected even when the stored line type stays the
            // same.
            if (_meterEnergyParams.UseReserve != useReserve ||
                _meterEnergyParams.LineAddressReserve.LineType != lineType)
            {
                if (Common.ControlInMain(this))
                {
                    Config.SaveEnabled = true;
                    Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
                }
            }
            _meterEnergyParams.LineAddressReserve.LineType = lineType;

            // UseReserve is stored separately from the address, so turning the reserve off keeps
            // its last address, line number and port in the parameter object.
            _meterEnergyParams.UseReserve = useReserve;
            SetLineNumber((byte)numLineNumberReserve.Value, ref _meterEnergyParams.LineAddressReserve);
            SetTcpPort(cbxDeviceTypeReserve.Text, ref _meterEnergyParams.LineAddressReserve);
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение значения в поле NumericUpDown numLineNumberReserve
        /// </summary>
        private void numLineNumberReserve_Validated(object sender, EventArgs e)
        {
            // Same flow as the main line handler, applied to the reserve address and its own
            // line-number box.
            if (GetLineNumber(_meterEnergyParams.LineAddressReserve) != numLineNumberReserve.Value && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            SetLineNumber((byte)numLineNumberReserve.Value, ref _meterEnergyParams.LineAddressReserve);
            SetTcpPort(cbxDeviceTypeReserve.Text, ref _meterEnergyParams.LineAddressReserve);
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение значения в поле ComboBox cbxDeviceTypeReserve
        /// </summary>
        private void cbxDeviceTypeReserve_Validated(object sender, EventArgs e)
        {
            // The port is computed from the reserve line number box, not the main one, so each
            // line keeps its own derived port.
            DeviceType deviceType = (DeviceType)SettingsAttribute.StrToEnum
                (cbxDeviceTypeReserve.Text, typeof(DeviceType));
            ushort tcpPort = Common.GetTcpPort((byte)numLineNumberReserve.Value, deviceType);
            if (_meterEnergyParams.LineAddressReserve.TcpPort != tcpPort
                && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.LineAddressReserve.TcpPort = tcpPort;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение значения в поле TextBox tbxIpAddressReserve
        /// </summary>
        private void tbxIpAddressReserve_Validated(object sender, EventArgs e)
        {
            // When the reserve line type disables this box, CheckIpAddress lets an empty address
            // pass and the empty text is stored.
            if (!CheckIpAddress(tbxIpAddressReserve))
            {
                return;
            }
            if (_meterEnergyParams.LineAddressReserve.IP != tbxIpAddressReserve.Text && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.LineAddressReserve.IP = tbxIpAddressReserve.Text;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение значения в поле NumericUpDown numTcpPortReserve
        /// </summary>
        private void numTcpPortReserve_Validated(object sender, EventArgs e)
        {
            if (_meterEnergyParams.LineAddressReserve.TcpPort != numTcpPortReserve.Value && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.LineAddressReserve.TcpPort = Convert.ToUInt16(numTcpPortReserve.Value);
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }
        #endregion

        #region Настройки порта

        /// <summary>
        /// Измненение значения в поле ComboBox cbxBaudRate
        /// </summary>
        private void cbxBaudRate_Validated(object sender, EventArgs e)
        {
            // The four serial-link handlers share one pattern: map the combo text to its enum,
            // flag a real change, store into LinkParams and notify.
            Quarerio.Protocols.TK16LEnergy.LinkBaudRate iValue = (Quarerio.Protocols.TK16LEnergy.LinkBaudRate)SettingsAttribute.StrToEnum
                (cbxBaudRate.Text, typeof(Quarerio.Protocols.TK16LEnergy.LinkBaudRate));
            if (_meterEnergyParams.LinkParams.BaudRate != iValue && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.LinkParams.BaudRate = iValue;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }
        /// <summary>
        /// Измненение значения в поле ComboBox cbxDataBits
        /// </summary>
        private void cbxDataBits_Validated(object sender, EventArgs e)
        {
            Quarerio.Protocols.TK16LEnergy.LinkDataBits iValue = (Quarerio.Protocols.TK16LEnergy.LinkDataBits)SettingsAttribute.StrToEnum
                (cbxDataBits.Text, typeof(Quarerio.Protocols.TK16LEnergy.LinkDataBits));
            if (_meterEnergyParams.LinkParams.DataBits != iValue && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.LinkParams.DataBits = iValue;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение значения в поле ComboBox cbxParity
        /// </summary>
        private void cbxParity_Validated(object sender, EventArgs e)
        {
            Quarerio.Protocols.TK16LEnergy.LinkParity iValue = (Quarerio.Protocols.TK16LEnergy.LinkParity)SettingsAttribute.StrToEnum
                (cbxParity.Text, typeof(Quarerio.Protocols.TK16LEnergy.LinkParity));
            if (_meterEnergyParams.LinkParams.Parity != iValue && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.LinkParams.Parity = iValue;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение значения в поле ComboBox cbxStopBits
        /// </summary>
        private void cbxStopBits_Validated(object sender, EventArgs e)
        {
            Quarerio.Protocols.TK16LEnergy.LinkStopBits iValue = (Quarerio.Protocols.TK16LEnergy.LinkStopBits)SettingsAttribute.StrToEnum
                (cbxStopBits.Text, typeof(Quarerio.Protocols.TK16LEnergy.LinkStopBits));
            if (_meterEnergyParams.LinkParams.StopBits != iValue && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.LinkParams.StopBits = iValue;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }
        /// <summary>
        /// Измненение значения в поле CheckBox chbxSendCurrent
        /// </summary>
        private void chbxSendCurrent_Validated(object sender, EventArgs e)
        {
            if (_meterEnergyParams.SendCurrent != chbxSendCurrent.Checked && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.SendCurrent = chbxSendCurrent.Checked;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }
        /// <summary>
        /// Измненение значения в поле ComboBox cbxModeCurrent
        /// Режим чтения
        /// </summary>
        private void cbxModeCurrent_Validated(object sender, EventArgs e)
        {
            Quarerio.Protocols.TK16LEnergy.QualityRequestMode iValue = (Quarerio.Protocols.TK16LEnergy.QualityRequestMode)SettingsAttribute.StrToEnum
                (cbxModeCurrent.Text, typeof(Quarerio.Protocols.TK16LEnergy.QualityRequestMode));
            if (_meterEnergyParams.ModeCurrent != iValue && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.ModeCurrent = iValue;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }
        /// <summary>
        /// Измненение значения в поле NumericUpDown numPeriodCurrent
        /// Период чтения
        /// </summary>
        private void numPeriodCurrent_Validated(object sender, EventArgs e)
        {
            // The box shows seconds and the parameter holds milliseconds: 3 in the box becomes
            // 3000; a fractional entry such as 2.5 would become 2500.
            int value = Convert.ToInt32(numPeriodCurrent.Value * 1000); 
            if (_meterEnergyParams.PeriodCurrent != value && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.PeriodCurrent = value;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }
        #endregion

        #region Основная линия мгновенных значений

        /// <summary>
        /// Измненение значения в поле ComboBox cbxLineTypeMainCurrent
        /// </summary>
        private void cbxLineTypeMainCurrent_Validated(object sender, EventArgs e)
        {
            Quarerio.Protocols.TK16LEnergy.LineType lineType = (Quarerio.Protocols.TK16LEnergy.LineType)SettingsAttribute.StrToEnum
                (cbxLineTypeMainCurrent.Text, typeof(Quarerio.Protocols.TK16LEnergy.LineType));
            if (_meterEnergyParams.LineAddressMainCurrent.LineType != lineType && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.LineAddressMainCurrent.LineType = lineType;
            SetLineNumber((byte)numLineNumberMainCurrent.Value, ref _meterEnergyParams.LineAddressMainCurrent);
            SetTcpPort(cbxDeviceTypeMainCurrent.Text, ref _meterEnergyParams.LineAddressMainCurrent);
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение значения в поле NumericUpDown numLineNumberMainCurrent
        /// </summary>
        private void numLineNumberMainCurrent_Validated(object sender, EventArgs e)
        {
            if (GetLineNumber(_meterEnergyParams.LineAddressMainCurrent) != numLineNumberMainCurrent.Value && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            SetLineNumber((byte)numLineNumberMainCurrent.Value, ref _meterEnergyParams.LineAddressMainCurrent);
            SetTcpPort(cbxDeviceTypeMainCurrent.Text, ref _meterEnergyParams.LineAddressMainCurrent);
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение значения в поле ComboBox cbxDeviceTypeMainCurrent
        /// </summary>
        private void cbxDeviceTypeMainCurrent_Validated(object sender, EventArgs e)
        {
            DeviceType deviceType = (DeviceType)SettingsAttribute.StrToEnum
                (cbxDeviceTypeMainCurrent.Text, typeof(DeviceType));
            ushort tcpPort = Common.GetTcpPort((byte)numLineNumberMainCurrent.Value, deviceType);
            if (_meterEnergyParams.LineAddressMainCurrent.TcpPort != tcpPort
                 && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.LineAddressMainCurrent.TcpPort = tcpPort;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение значения в поле TextBox tbxIpAddressMainCurrent
        /// </summary>
        private void tbxIpAddressMainCurrent_Validated(object sender, EventArgs e)
        {
            if (!CheckIpAddress(tbxIpAddressMainCurrent))
            {
                return;
            }

            if (_meterEnergyParams.LineAddressMainCurrent.IP != tbxIpAddressMainCurrent.Text && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.LineAddressMainCurrent.IP = tbxIpAddressMainCurrent.Text;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение значения в поле NumericUpDown numTcpPortMainCurrent
        /// </summary>
        private void numTcpPortMainCurrent_Validated(object sender, EventArgs e)
        {
            if (_meterEnergyParams.LineAddressMainCurrent.TcpPort != numTcpPortMainCurrent.Value && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.LineAddressMainCurrent.TcpPort = Convert.ToUInt16(numTcpPortMainCurrent.Value);
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }
        #endregion

        #region Резервная линия мгновенных значений
        /// <summary>
        /// Измненение значения в поле ComboBox cbxLineTypeReserveCurrent
        /// </summary>
        private void cbxLineTypeReserveCurrent_Validated(object sender, EventArgs e)
        {
            Quarerio.Protocols.TK16LEnergy.LineType lineType = (Quarerio.Protocols.TK16LEnergy.LineType)SettingsAttribute.StrToEnum
                (cbxLineTypeReserveCurrent.Text, typeof(Quarerio.Protocols.TK16LEnergy.LineType));
            bool useReserve = true;
            if (cbxLineTypeReserveCurrent.SelectedIndex == 0) useReserve = false;

            if (_meterEnergyParams.UseReserveCurrent != useReserve ||
                _meterEnergyParams.LineAddressReserveCurrent.LineType != lineType)
            {
                if (Common.ControlInMain(this))
                {
                    Config.SaveEnabled = true;
                    Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
                }
            }
            _meterEnergyParams.LineAddressReserveCurrent.LineType = lineType;

            _meterEnergyParams.UseReserveCurrent = useReserve;
            SetLineNumber((byte)numLineNumberReserveCurrent.Value, ref _meterEnergyParams.LineAddressReserveCurrent);
            SetTcpPort(cbxDeviceTypeReserveCurrent.Text, ref _meterEnergyParams.LineAddressReserveCurrent);
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение значения в поле NumericUpDown numLineNumberReserveCurrent
        /// </summary>
        private void numLineNumberReserveCurrent_Validated(object sender, EventArgs e)
        {
            if (GetLineNumber(_meterEnergyParams.LineAddressReserveCurrent) != numLineNumberReserveCurrent.Value && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            SetLineNumber((byte)numLineNumberReserveCurrent.Value, ref _meterEnergyParams.LineAddressReserveCurrent);
            SetTcpPort(cbxDeviceTypeReserveCurrent.Text, ref _meterEnergyParams.LineAddressReserveCurrent);
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение значения в поле ComboBox cbxDeviceTypeReserveCurrent
        /// </summary>
        private void cbxDeviceTypeReserveCurrent_Validated(object sender, EventArgs e)
        {
            DeviceType deviceType = (DeviceType)SettingsAttribute.StrToEnum
                (cbxDeviceTypeReserveCurrent.Text, typeof(DeviceType));
            ushort tcpPort = Common.GetTcpPort((byte)numLineNumberReserveCurrent.Value, deviceType);
            if (_meterEnergyParams.LineAddressReserveCurrent.TcpPort != tcpPort
                && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.LineAddressReserveCurrent.TcpPort = tcpPort;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение значения в поле TextBox tbxIpAddressReserveCurrent
        /// </summary>
        private void tbxIpAddressReserveCurrent_Validated(object sender, EventArgs e)
        {
            if (!CheckIpAddress(tbxIpAddressReserveCurrent))
            {
                return;
            }
            if (_meterEnergyParams.LineAddressReserveCurrent.IP != tbxIpAddressReserveCurrent.Text && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.LineAddressReserveCurrent.IP = tbxIpAddressReserveCurrent.Text;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение значения в поле NumericUpDown numTcpPortReserveCurrent
        /// </summary>
        private void numTcpPortReserveCurrent_Validated(object sender, EventArgs e)
        {
            if (_meterEnergyParams.LineAddressReserveCurrent.TcpPort != numTcpPortReserveCurrent.Value && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.LineAddressReserveCurrent.TcpPort = Convert.ToUInt16(numTcpPortReserveCurrent.Value);
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        #endregion

        #region Эксплуатация
        /// <summary>
        /// Измненение значения в поле DateTimePicker dtpInputDateTime
        /// Дата/время ввода
        /// </summary>
        private void dtpInputDateTime_Validated(object sender, EventArgs e)
        {
            if (_meterEnergyParams.InputDateTime != dtpInputDateTime.Value && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.InputDateTime = dtpInputDateTime.Value;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Измненение значения в поле DateTimePicker dtpOutputDateTime
        /// Дата/время вывода
        /// </summary>
        private void dtpOutputDateTime_Validated(object sender, EventArgs e)
        {
            if (_meterEnergyParams.OutputDateTime != dtpOutputDateTime.Value && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.OutputDateTime = dtpOutputDateTime.Value;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }
        #endregion

        /// <summary>
        /// Переключение фокуса на следующий компонент управления
        /// </summary>
        private void Control_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter acts like Tab: moving focus forward makes the left control fire Validated,
            // which commits its value, and the arguments step forward over tab stops, into
            // containers, wrapping at the end.
            if (e.KeyCode == Keys.Return)
            {
                SelectNextControl((Control)sender, true,true,true,true );
            }
        }

        /// <summary>
        /// Изменение индекса в поле ComboBox cbxModeCurrent
        ///  Режим чтения
        /// </summary>
        private void cbxModeCurrent_SelectedIndexChanged(object sender, EventArgs e)
        {
            
            // Updates only the tooltip for the chosen read mode; the value itself is stored later
            // by cbxModeCurrent_Validated.
            Quarerio.Protocols.TK16LEnergy.QualityRequestMode iValue = (Quarerio.Protocols.TK16LEnergy.QualityRequestMode)SettingsAttribute.StrToEnum
                (cbxModeCurrent.Text, typeof(Quarerio.Protocols.TK16LEnergy.QualityRequestMode));
            if (iValue == Quarerio.Protocols.TK16LEnergy.QualityRequestMode.RefreshRateOut)
            {
                toolTip.SetToolTip(cbxModeCurrent, "Чтение мгновенных данных без кэширования");
            }
            else
            if (iValue == Quarerio.Protocols.TK16LEnergy.QualityRequestMode.Mode2)
            {
                toolTip.SetToolTip(cbxModeCurrent, "Чтение мгновенных данных  с кэшированием");
            }
            else
            if (iValue == Quarerio.Protocols.TK16LEnergy.QualityRequestMode.Mode3)
            {
                toolTip.SetToolTip(cbxModeCurrent, "");
            }
            else
            if (iValue == Quarerio.Protocols.TK16LEnergy.QualityRequestMode.Mac)
            {
                toolTip.SetToolTip(cbxModeCurrent, "Чтение мгновенных данных для МЭК 101, 104");
            }
            else
            { 
                toolTip.SetToolTip(cbxModeCurrent, "");
            }
        }

        /// <summary>
        /// Обработка изменения параметров
        /// </summary>
        private void ParamsChanged(object sender, EventArgs e)
        {
            // Change events from line type, device type, line number and the checkboxes all land
            // here, so the enabled states and dependent ports follow the selection before the
            // value is committed.
            SetState(true);
        }

        /// <summary>
        /// Событие завершения проверки корректности настроек контроллера в закладке
        /// </summary>
        public event CorrectEventHandler CorrectEvent
        {
            // The Synchronized attribute makes add and remove lock on the instance, so concurrent
            // subscriptions cannot lose a handler from fc.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { fc += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { fc -= value; }
        }

        /// <summary>
        /// Обработка клика по кнопке команды управления счетчика электроэнергии
        /// </summary>
        private void btnRunCommand_Click(object sender, EventArgs e)
        {
            // Nothing is sent and the button state is untouched unless the user confirms with OK.
            if (MessageBox.Show("Выполнить команду ?", "Выполнить", MessageBoxButtons.OKCancel,
                MessageBoxIcon.Question) != DialogResult.OK)
            {
                return;
            }

            // The flag stays false on every early return and on an exception, so the finally block
            // calls Complete and the buttons are restored; on a successful send the reply callback
            // or the timeout calls Complete instead.
            bool success = false;
            try
            {
                Common.Log(
                    string.Format("Выполнение команды, LineInfoTK16L={0}, AnswerTimeout={1}",
                    _controller.LineInfoTK16L,
                    _controller.AnswerTimeout));

                // The button stays disabled until Complete calls SetState with the user type,
                // which re-enables it only for Admin or Support users.
                Common.SetEnabled(btnRunCommand, false);

                // The command store is built before any connection attempt, from the values edited
                // in propsCommandParams.
                Quarerio.Energy.PLC.ConsumerData.ConsumerPowerManagementStore powerManagementStore = GetCommands();
                // An existing connection is reused; when Connect(true) fails, the return still
                // passes through finally, so Complete runs.
                if (!_controller.Connected)
                {
                    if (!_controller.Connect(true))
                    {
                        return;
                    }
                }

                // The reply handler is registered before sending so that a fast reply is not
                // missed; Complete clears it again.
                _controller.OnAddPowerCommandsHnd = OnAddCommands;
                // A false result means the request was not accepted, so no reply is expected and
                // the timer is never started.
                if (!_controller.ClientEnergy.AddPowerCommands(_meterEnergyParams.SerialNumber, powerManagementStore))
                {
                    Common.LogError("Ошибка выполнения команды");
                    return;
                }
                //
                tmTimeout.Enabled = false;
                // Disabling before setting Interval restarts the countdown. With AnswerTimeout
                // 5000 the user is told there is no answer after 6000 ms unless OnAddCommands
                // stops the timer first.
                tmTimeout.Interval = _controller.AnswerTimeout + 1000;
                tmTimeout.Enabled = true;

                success = true;
            }
            catch (Exception exception)
            {
                Common.ShowException("Выполнение команды", exception);
                _controller.Disconnect();
            }
            finally
            {
                // Runs only when the send did not complete, so the UI is not reset while a reply
                // is still pending.
                if (!success) Complete();
            }
        }

        /// <summary>
        /// Обработка клика по кнопке опроса счетчика
        /// </summary>
        private void btnPollNow_Click(object sender, EventArgs e)
        {
            bool success = false;
            try
            {
                //Берем родительскую точку учета к которой относится счетчик
                PointEnergyParams pointParams = (PointEnergyParams)Common.GetParentParams(_meterEnergyParams, ItemType.PointEnergy);
                // The poll needs the ID of the point that owns this meter; without one the method
                // returns, and finally re-enables the button and calls Complete.
                if (pointParams == null)
                {
                    return;//Если не нашли то выходим
                }

                Common.Log(
                    string.Format("Выполнение команды опроса счетчика {2}, LineInfoTK16L={0}, AnswerTimeout={1}",
                    _controller.LineInfoTK16L,
                    _controller.AnswerTimeout,
                    _meterEnergyParams.SerialNumber ));

                // Unlike the command buttons, this one is re-enabled in finally as soon as the
                // request is sent, not when the reply arrives.
                Common.SetEnabled(btnPollNow, false);

                if (!_controller.Connected)
                {
                    if (!_controller.Connect(true))
                    {
                        return;
                    }
                }

                // The poll reply is routed to OnPollMeterNow, which stops the timer and shows the
                // result.
                _controller.OnPollMeterNowHnd = OnPollMeterNow;
                // The poll is addressed by the point ID together with the meter's serial text.
                if (!_controller.ClientEnergy.PollMeter(pointParams.ID, _meterEnergyParams.SerialNumber))
                {
                    Common.LogError("Ошибка выполнения команды");
                    return;
                }
                //
                tmTimeout.Enabled = false;
                tmTimeout.Interval = _controller.AnswerTimeout + 1000;
                tmTimeout.Enabled = true;

                success = true;
            }
            catch (Exception exception)
            {
                Common.ShowException("Выполнение команды", exception);
                _controller.Disconnect();
            }
            finally
            {
                // Runs on every path, so the poll button is usable again even while a reply is
                // pending.
                Common.SetEnabled(btnPollNow, true);
                if (!success) Complete();
            }
        }

        /// <summary>
        /// Обработка клика по кнопке выполнения типа команды прямые
        /// </summary>
        private void btnRunMeterCommand_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Выполнить команду счетчика ?", "Выполнить", MessageBoxButtons.OKCancel,
                MessageBoxIcon.Question) != DialogResult.OK)
            {
                return;
            }

            bool success = false;
            try
            {
                Common.Log(
                    string.Format("Выполнение команды счетчика, LineInfoTK16L={0}, AnswerTimeout={1}",
                    _controller.LineInfoTK16L,
                    _controller.AnswerTimeout));

                Common.SetEnabled(btnRunMeterCommand, false);

                // The direct command is built from propsMeterCommand before connecting; its byte
                // payload comes from the hex text in EditMeterCommandParams.
                Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDirectCommandsStore commands = GetMeterCommands();
                if (!_controller.Connected)
                {
                    if (!_controller.Connect(true))
                    {
                        return;
                    }
                }

                // Direct-command replies go to OnAddMeterCommands; otherwise the flow matches
                // btnRunCommand_Click, including the timer and the Complete rules.
                _controller.OnAddMeterDirectCommandsHnd = OnAddMeterCommands;
                if (!_controller.ClientEnergy.AddMeterDirectCommands(_meterEnergyParams.SerialNumber, commands))
                {
                    Common.LogError("Ошибка выполнения команды счетчика");
                    return;
                }
                //
                tmTimeout.Enabled = false;
                tmTimeout.Interval = _controller.AnswerTimeout + 1000;
                tmTimeout.Enabled = true;

                success = true;
            }
            catch (Exception exception)
            {
                Common.ShowException("Выполнение команды счетчика", exception);
                _controller.Disconnect();
            }
            finally
            {
                if (!success) Complete();
            }
        }

        /// <summary>
        /// Delegate used to re-enter OnPollMeterNow and OnAddCommands on the UI thread through
        /// Invoke.
        /// </summary>
        private delegate void OnAddCommandsHandler(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult);

        /// <summary>
        /// Обработка сообщения об опросе счетчика
        /// </summary>
        private void OnPollMeterNow(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult)
        {
            // The controller may raise the reply on another thread; Invoke re-runs the handler on
            // the UI thread and waits for it, so the timer and the dialogs are only touched there.
            if (InvokeRequired)
            {
                // The parameters are packed into an object array and passed unchanged to the
                // second, UI-thread call.
                Invoke(new OnAddCommandsHandler(OnPollMeterNow),new object[]{exc, errorCode, commandResult});
                return;
            }

            try
            {
                Common.Log(
                    string.Format("Завершение выполнения команды опроса счетчика, Exception={0}, ErrorCode={1}, CommandResult={2}",
                    exc != null ? exc.Message : "",
                    (int)errorCode,
                    (int)commandResult));
                //
                tmTimeout.Enabled = false;
                // Checks run in order: a transport exception first, then a controller error code,
                // then the command result. The first failure shows its message and returns, and
                // finally still calls Complete.
                if (exc != null)
                {
                    Common.ShowException("Выполнение команды", exc);
                    return;
                }

                // ErrorMessage.GetErrorMessage turns the controller error code into the text shown
                // to the user, while the log keeps the numeric code.
                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка выполнения команды, ErrorCode={0}", (int)errorCode));
                    Common.ShowError(string.Format("Ошибка выполнения команды.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }
                // A reply can arrive with no transport error and still report a failed command;
                // CommandResultToMessage supplies the text for that case.
                if (commandResult != CommandResult.OK)
                {
                    Common.ShowError(string.Format("Ошибка выполнения команды.\r\n{0}", CommandResultToMessage(commandResult)));
                    return;
                }
                Common.ShowInfo("Выполнение команды - OK");
            }
            catch (Exception ex)
            {
                Common.ShowException("Выполнение команды", ex);
            }
            finally
            {
                // Complete always runs after a reply, even if showing a message throws, so the
                // buttons and connection are reset once per reply.
                Complete();
            }
        }


        /// <summary>
        /// Обработка сообщения о выполнении команды
        /// </summary>
        private void OnAddCommands(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult)
        {
            // Reply handler for control commands, marshalled to the UI thread the same way as
            // OnPollMeterNow.
            if (InvokeRequired)
            {
                Invoke(new OnAddCommandsHandler(OnAddCommands), new object[] { exc, errorCode, commandResult });
                return;
            }

            try
            {
                Common.Log(
                    string.Format("Завершение выполнения команд, Exception={0}, ErrorCode={1}, CommandResult={2}",
                    exc != null ? exc.Message : "",
                    (int) errorCode,
                    (int) commandResult));
                //
                tmTimeout.Enabled = false;

                // The same three-stage check as the poll reply: exception, error code, command
                // result.
                if (exc != null)
                {
                    Common.ShowException("Выполнение команды", exc);
                    return;
                } 

                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка выполнения команд, ErrorCode={0}", (int) errorCode));
                    Common.ShowError(
                        string.Format("Ошибка выполнения команд.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }

                if (commandResult != CommandResult.OK)
                {
                    Common.ShowError(
                        string.Format("Ошибка выполнения команды.\r\n{0}", CommandResultToMessage(commandResult)));
                    return;
                }

                Common.ShowInfo("Выполнение команды - OK");
            }
            catch (Exception ex)
            {
                Common.ShowException("Выполнение команды", ex);
            }
            finally
            {
                Complete();
            }
        }

        /// <summary>
        /// Separate delegate type for OnAddMeterCommands with the same signature as
        /// OnAddCommandsHandler.
        /// </summary>
        private delegate void OnAddMeterCommandsHandler(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult);

        /// <summary>
        /// Обработка сообщения о выполнении команды
        /// </summary>
        private void OnAddMeterCommands(TMy_Exception exc, ErrorCode errorCode, CommandResult commandResult)
        {
            // Reply handler for direct meter commands; besides the marshalling it differs from
            // OnAddCommands only in its log and error texts.
            if (InvokeRequired)
            {
                Invoke(new OnAddMeterCommandsHandler(OnAddMeterCommands), new object[] { exc, errorCode, commandResult });
                return;
            }

            try
            {
                Common.Log(
                    string.Format("Завершение выполнения команды счетчика, Exception={0}, ErrorCode={1}, CommandResult={2}",
                    exc != null ? exc.Message : "",
                    (int)errorCode,
                    (int)commandResult));
                //
                tmTimeout.Enabled = false;
                if (exc != null)
                {
                    Common.ShowException("Выполнение команды", exc);
                    return;
                }

                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка выполнения команды счетчика, ErrorCode={0}", (int)errorCode));
                    Common.ShowError(string.Format("Ошибка выполнения команды счетчика.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }
                if (commandResult != CommandResult.OK)
                {
                    Common.ShowError(string.Format("Ошибка выполнения команды счетчика.\r\n{0}", CommandResultToMessage(commandResult)));
                    return;
                }
                Common.ShowInfo("Выполнение команды - OK");
            }
            catch (Exception ex)
            {
                Common.ShowException("Выполнение команды", ex);
            }
            finally
            {
                Complete();
            }
        }

        /// <summary>
        /// Сообщение об ошибках выполнения команды
        /// </summary>
        private string CommandResultToMessage(CommandResult commandResult)
        {
            // Only the meter-not-found and not-supported results have their own text.
            if (commandResult == CommandResult.MetetNotExist) return "Счетчик не найден";
            if (commandResult ==CommandResult.NotSupported ) return "Команда не поддерживается";
            // Any other result is shown as its numeric value, for example "Код ошибки: 7" for a
            // result whose value is 7.
            return string.Format("Код ошибки: {0}", (int)commandResult);
        }

        /// <summary>
        /// Истечение времени ожидания ответа контроллера
        /// </summary>
        private void tmTimeout_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so that it fires only once per request; a reply arriving
            // afterwards still runs its handler and calls Complete.
            tmTimeout.Enabled = false;
            Common.ShowError("Нет ответа");
            Complete();
        }

        /// <summary>
        /// Завершения операции
        /// </summary>
        private void Complete()
        {
            // Re-enables the command buttons according to the current user type; this also undoes
            // the disabling done in the click handlers.
            SetState(Config.Params.UserType);
            if (_controller != null)
            {
                // The reply handlers are cleared so a late reply after completion does not reach
                // this panel through them.
                _controller.OnAddPowerCommandsHnd = null;
                _controller.OnAddMeterDirectCommandsHnd = null;
                // The connection is closed only when no other work is running on the client
                // manager, so other requests on the same controller are not cut off.
                if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
                {
                    _controller.Disconnect();
                }
            }
        }

        /// <summary>
        /// Delegate for marshalling the UserType overload of SetState onto the UI thread.
        /// </summary>
        private delegate void SetStateHandler(UserType userType);

        /// <summary>
        /// Установка состояния кнопок команд
        /// </summary>
        private void SetState(UserType userType)
        {
            // SetState can be reached from reply paths, so it re-enters itself on the UI thread
            // through Invoke before touching the buttons.
            if (InvokeRequired)
            {
                Invoke(new SetStateHandler(SetState), new object[] { userType });
                return;
            }

            // Only Admin and Support users may run control or direct commands; for every other
            // user type both buttons stay disabled.
            btnRunCommand.Enabled = userType == UserType.Admin || userType == UserType.Support;
            btnRunMeterCommand.Enabled = userType == UserType.Admin || userType == UserType.Support;
        }

        /// <summary>
        /// Команды управления
        /// </summary>
        private Quarerio.Energy.PLC.ConsumerData.ConsumerPowerManagementStore GetCommands()
        {
            // A new store is built on each call, so commands never carry over between runs.
            Quarerio.Energy.PLC.ConsumerData.ConsumerPowerManagementStore powerManagementStore = new Quarerio.Energy.PLC.ConsumerData.ConsumerPowerManagementStore();
            // TryParse sets MeterSerial to 0 when the serial text is not a plain integer, for
            // example "AB12".
            int.TryParse(_meterEnergyParams.SerialNumber, out powerManagementStore.MeterSerial);

            // Only the power-limit and relay-mode commands add an entry; for any other command
            // type the store is returned with no commands.
            if (_meterEnergyParams.EditCommandParams.Command == EditCommandParams.TypeCommand.SetPowerLimit)
            {
                Quarerio.Energy.PLC.ConsumerData.ConsumerPowerManagementCommandSetPowerLimit command = new Quarerio.Energy.PLC.ConsumerData.ConsumerPowerManagementCommandSetPowerLimit();
                command.ServerId = GetCommandServerID();
                command.LifeTimeDt = _meterEnergyParams.EditCommandParams.LifeDateTime;
                command.PowerLimit = _meterEnergyParams.EditCommandParams.PowerLimit;
                command.LimitMode = _meterEnergyParams.EditCommandParams.LimitMode;
                // The command time is the local clock at the moment the store is built, shortly
                // before it is sent.
                command.CmdDt = DateTime.Now;
                //
                powerManagementStore.CommandsStore.Add(command);
            }
            else if (_meterEnergyParams.EditCommandParams.Command == EditCommandParams.TypeCommand.SetReleMode)
            {
                Quarerio.Energy.PLC.ConsumerData.ConsumerPowerManagementCommandSetReleMode command 
                    = new Quarerio.Energy.PLC.ConsumerData.ConsumerPowerManagementCommandSetReleMode();
                command.ServerId = GetCommandServerID();
                command.LifeTimeDt = _meterEnergyParams.EditCommandParams.LifeDateTime;
                command.ReleMode = _meterEnergyParams.EditCommandParams.ReleMode;
                command.CmdDt = DateTime.Now;
                //
                powerManagementStore.CommandsStore.Add(command);
            }
            // The caller sends this store under the meter's serial text through AddPowerCommands.
            return powerManagementStore;
        }

        /// <summary>
        /// Прямые команды счетчика 
        /// </summary>
        private Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDirectCommandsStore GetMeterCommands()
        {
            // Builds a store holding exactly one direct command from the values in
            // EditMeterCommandParams.
            Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDirectCommandsStore commandsStore = new Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDirectCommandsStore();
            // As in GetCommands, a serial that is not a plain integer leaves MeterSerial at 0.
            int.TryParse(_meterEnergyParams.SerialNumber, out commandsStore.MeterSerial);

            Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDirectCommand command = new Quarerio.Energy.PLC.ConsumerData.ConsumerMeterDirectCommand();
            command.ServerId = GetCommandServerID();
            command.LifeTimeDt = _meterEnergyParams.EditMeterCommandParams.LifeDateTime;
            // The command text is read as hex and converted to the bytes sent to the meter by
            // Quarerio.Common.Shared.DataUtils.StrHexToArray.
            command.outData = Quarerio.Common.Shared.DataUtils.StrHexToArray(_meterEnergyParams.EditMeterCommandParams.Command);
            // The priority is copied from the edited parameters unchanged.
            command.priority = _meterEnergyParams.EditMeterCommandParams.CommandPriority;
            command.CmdDt = DateTime.Now;
            commandsStore.CommandsStore.Add(command);
            return commandsStore;
        }

        /// <summary>
        /// Получить идентификатор команды
        /// </summary>
        private int GetCommandServerID()
        {
            // The ID is Environment.TickCount, the milliseconds since system start as an int,
            // which becomes negative after about 24.9 days of uptime.
            return Environment.TickCount;  
        }

        /// <summary>
        /// Сброс ошибок для неактивных компонентов
        /// </summary>
        /// <param name="owner">Контейнер элементов</param>
        private void ResetErrorDisabled(Control owner)
        {
            // The children are walked from a copy: under Mono SetError adds its error icon as a
            // child of the same parent, so the live collection grows while it is walked.
            Control[] controls = new Control[owner.Controls.Count];
            owner.Controls.CopyTo(controls, 0);
            for (int i = 0; i < controls.Length; i++)
            {
                // Disabled controls lose their error, so a field turned off by the line type or a
                // checkbox no longer counts against Common.IsCorrect.
                if (!controls[i].Enabled)
                {
                    errorProvider.SetError(controls[i],string.Empty);
                }
                // Recursion runs for enabled and disabled controls alike, so every nested group
                // box and tab page is walked.
                ResetErrorDisabled(controls[i]);
            }
        }

        /// <summary>
        /// Проверка корректности введённых данных и выдача события CorrectEvent об этом 
        /// </summary>
        private void SetCorrect()
        {
            // Recomputes validity from errorProvider as a whole, so the event reports the state of
            // the entire panel, not just the control that changed.
            bool bCorrect = Common.IsCorrect(this, errorProvider);
            // Raised only when someone has subscribed to CorrectEvent.
            if (fc != null) fc(this, bCorrect);
        }

        /// <summary>
        ///  Установить TCP-порт по имени типа оборудования
        /// </summary>
        /// <param name="deviceName">Имея типа оборудования</param>
        /// <param name="lineAddress">Адрес линии связи</param>
        private void SetTcpPort(string deviceName, ref Quarerio.Protocols.TK16LEnergy.LineAddress lineAddress)
        {
            // Converts the device-type combo text to an enum and sets the port from it and the
            // line number already stored in lineAddress.
            DeviceType deviceType = (DeviceType)SettingsAttribute.StrToEnum
                (deviceName, typeof(DeviceType));
            // GetLineNumber reads the slot chosen by the current LineType, so SetLineNumber must
            // run before this for a new number to be used.
            lineAddress.TcpPort = Common.GetTcpPort(GetLineNumber(lineAddress), deviceType);
        }

        /// <summary>
        /// Получить номер канала связи из данных об адресе контроллера
        /// </summary>
        /// <param name="lineAddress">Адрес линии связи</param>
        private byte GetLineNumber(Quarerio.Protocols.TK16LEnergy.LineAddress lineAddress)
        {
            // The line number lives in a different place for each line type; types other than the
            // three handled here give 0.
            switch (lineAddress.LineType)
            {
                case Quarerio.Protocols.TK16LEnergy.LineType.RS485:
                    // RS485 keeps its number in RsNumber.
                    return lineAddress.RsNumber;
                case Quarerio.Protocols.TK16LEnergy.LineType.IP485:
                    // For IP485 the device type is inferred from the stored port by
                    // Common.GetDeviceType, and the number is read according to that type.
                    DeviceType deviceType = Common.GetDeviceType(lineAddress.TcpPort);
                    switch (deviceType)
                    {
                        case DeviceType.E422:
                            return Convert.ToByte(lineAddress.TcpPort / 1000);
                        case DeviceType.ERS422:
                            return lineAddress.IP485LineNumber;
                        case DeviceType.TK16L:
                            return Convert.ToByte(lineAddress.TcpPort - 10000);
                    }
                    break;
                case Quarerio.Protocols.TK16LEnergy.LineType.RS232:
                    return lineAddress.ComNumber;
            }
            // An IP485 port whose inferred device type is not one of the three cases also falls
            // through to 0.
            return 0;
        }

        /// <summary>
        /// Установить порт связи
        /// </summary>
        /// <param name="lineNumber">Номер линии связи</param>
        /// <param name="lineAddress">Адрес линии связи</param>
        private void SetLineNumber(byte lineNumber, ref Quarerio.Protocols.TK16LEnergy.LineAddress lineAddress)
        {
            // The counterpart of GetLineNumber: writes the number into the slot the current
            // LineType uses.
            switch (lineAddress.LineType)
            {
                case Quarerio.Protocols.TK16LEnergy.LineType.RS485:
                    lineAddress.RsNumber = lineNumber;
                    break;
                case Quarerio.Protocols.TK16LEnergy.LineType.IP485:
                    // The device type is inferred from the current port before the port is
                    // changed, so the existing port decides how the new number is encoded.
                    DeviceType deviceType = Common.GetDeviceType(lineAddress.TcpPort);
                    // IP485LineNumber is always set for IP485, even for device types whose number
                    // GetLineNumber reads from the port.
                    lineAddress.IP485LineNumber = lineNumber;
                    if (deviceType == DeviceType.E422 || deviceType == DeviceType.TK16L)
                    {
                        // For E422 and TK16L the port itself carries the line number, so it is
                        // recomputed, which keeps GetLineNumber consistent with what was just
                        // stored.
                        lineAddress.TcpPort = Common.GetTcpPort(lineNumber, deviceType);
                    }
                    break;
                case Quarerio.Protocols.TK16LEnergy.LineType.RS232:
                    lineAddress.ComNumber = lineNumber;
                    break;
            }
        }

        /// <summary>
        ///  Установить состояние контроллера исходя из параметров
        /// </summary>
        /// <param name="setTcpPort">В случае когда IP порт зависим, установать его вручную</param>
        private void SetState(bool setTcpPort)
        {
            #region Основная линия
            // Each line group follows one rule set: the device type is editable only for IP485,
            // the IP address for IP485 or TCPIP, and the port only for TCPIP.
            Quarerio.Protocols.TK16LEnergy.LineType lineType = (Quarerio.Protocols.TK16LEnergy.LineType)SettingsAttribute.StrToEnum
                (cbxLineTypeMain.Text, typeof(Quarerio.Protocols.TK16LEnergy.LineType));
            lblDeviceTypeMain.Enabled = lineType == Quarerio.Protocols.TK16LEnergy.LineType.IP485;
            cbxDeviceTypeMain.Enabled = lblDeviceTypeMain.Enabled;
            // The port label follows the IP address state, while the port box follows the stricter
            // TCPIP-only rule.
            lblIpAddressMain.Enabled = lineType == Quarerio.Protocols.TK16LEnergy.LineType.IP485 || lineType == Quarerio.Protocols.TK16LEnergy.LineType.TCPIP;
            tbxIpAddressMain.Enabled = lblIpAddressMain.Enabled;
            lblTcpPortMain.Enabled = lblIpAddressMain.Enabled;
            // For IP485 the port is shown but derived, so the box stays disabled and is filled
            // below when setTcpPort is true.
            numTcpPortMain.Enabled = lineType == Quarerio.Protocols.TK16LEnergy.LineType.TCPIP;
            #endregion

            #region Резервная линия
            lineType = (Quarerio.Protocols.TK16LEnergy.LineType)SettingsAttribute.StrToEnum
                (cbxLineTypeReserve.Text, typeof(Quarerio.Protocols.TK16LEnergy.LineType));
            lblDeviceTypeReserve.Enabled = lineType == Quarerio.Protocols.TK16LEnergy.LineType.IP485;
            cbxDeviceTypeReserve.Enabled = lblDeviceTypeReserve.Enabled;
            lblIpAddressReserve.Enabled = lineType == Quarerio.Protocols.TK16LEnergy.LineType.IP485 || lineType == Quarerio.Protocols.TK16LEnergy.LineType.TCPIP;
            tbxIpAddressReserve.Enabled = lblIpAddressReserve.Enabled;
            lblTcpPortReserve.Enabled = lblIpAddressReserve.Enabled;
            numTcpPortReserve.Enabled = lineType == Quarerio.Protocols.TK16LEnergy.LineType.TCPIP;
            #endregion

            // Derived ports are written into the boxes only when the caller asks. Init passes
            // false, so the ports loaded from the parameter object are not overwritten by computed
            // ones.
            if (setTcpPort)
            {
                // A disabled port box shows the computed port from the line number and device-type
                // boxes; GetTcpPort returns a ushort, so the value stays within the box's 0..65535
                // range.
                if (!numTcpPortMain.Enabled)
                {
                    numTcpPortMain.Value = Common.GetTcpPort((byte)numLineNumberMain.Value,
                        (DeviceType)SettingsAttribute.StrToEnum
                        (cbxDeviceTypeMain.Text, typeof(DeviceType)));
                }
                if (!numTcpPortReserve.Enabled)
                {
                    numTcpPortReserve.Value = Common.GetTcpPort((byte)numLineNumberReserve.Value,
                        (DeviceType)SettingsAttribute.StrToEnum
                        (cbxDeviceTypeReserve.Text, typeof(DeviceType)));
                }
            }

            #region Коррекция времени
            // The min and max drift boxes are only editable while time correction is checked.
            lblMaxDeltaDT.Enabled = chbxCorrectTime.Checked;
            numMaxDeltaDT.Enabled = lblMaxDeltaDT.Enabled;
            lblMinDeltaDT.Enabled = lblMaxDeltaDT.Enabled;
            numMinDeltaDT.Enabled = lblMaxDeltaDT.Enabled;
            #endregion

            #region Мгновенные значения
            // All read-mode, period and current-value line controls follow the send-current
            // checkbox; disabling the two group boxes disables every control inside them as well.
            lblModeCurrent.Enabled = chbxSendCurrent.Checked;
            cbxModeCurrent.Enabled = chbxSendCurrent.Checked;
            lblPeriodCurrent.Enabled = chbxSendCurrent.Checked;
            numPeriodCurrent.Enabled = chbxSendCurrent.Checked;
            //
            gbxMainLineCurrent.Enabled = chbxSendCurrent.Checked;
            gbxReserveLineCurrent.Enabled = chbxSendCurrent.Checked;
            #endregion

            #region Основная линия мгновенные значения
            lineType = (Quarerio.Protocols.TK16LEnergy.LineType)SettingsAttribute.StrToEnum
                (cbxLineTypeMainCurrent.Text, typeof(Quarerio.Protocols.TK16LEnergy.LineType));
            lblDeviceTypeMainCurrent.Enabled = lineType == Quarerio.Protocols.TK16LEnergy.LineType.IP485;
            cbxDeviceTypeMainCurrent.Enabled = lblDeviceTypeMainCurrent.Enabled;
            lblIpAddressMainCurrent.Enabled = lineType == Quarerio.Protocols.TK16LEnergy.LineType.IP485 || lineType == Quarerio.Protocols.TK16LEnergy.LineType.TCPIP;
            tbxIpAddressMainCurrent.Enabled = lblIpAddressMainCurrent.Enabled;
            lblTcpPortMainCurrent.Enabled = lblIpAddressMainCurrent.Enabled;
            numTcpPortMainCurrent.Enabled = lineType == Quarerio.Protocols.TK16LEnergy.LineType.TCPIP;
            #endregion

            #region Резервная линия мгновенных значений
            lineType = (Quarerio.Protocols.TK16LEnergy.LineType)SettingsAttribute.StrToEnum
                (cbxLineTypeReserveCurrent.Text, typeof(Quarerio.Protocols.TK16LEnergy.LineType));
            lblDeviceTypeReserveCurrent.Enabled = lineType == Quarerio.Protocols.TK16LEnergy.LineType.IP485;
            cbxDeviceTypeReserveCurrent.Enabled = lblDeviceTypeReserveCurrent.Enabled;
            lblIpAddressReserveCurrent.Enabled = lineType == Quarerio.Protocols.TK16LEnergy.LineType.IP485 || lineType == Quarerio.Protocols.TK16LEnergy.LineType.TCPIP;
            tbxIpAddressReserveCurrent.Enabled = lblIpAddressReserveCurrent.Enabled;
            lblTcpPortReserveCurrent.Enabled = lblIpAddressReserveCurrent.Enabled;
            numTcpPortReserveCurrent.Enabled = lineType == Quarerio.Protocols.TK16LEnergy.LineType.TCPIP;
            #endregion

            if (setTcpPort)
            {
                if (!numTcpPortMainCurrent.Enabled)
                {
                    numTcpPortMainCurrent.Value = Common.GetTcpPort((byte)numLineNumberMainCurrent.Value,
                        (DeviceType)SettingsAttribute.StrToEnum
                        (cbxDeviceTypeMainCurrent.Text, typeof(DeviceType)));
                }
                if (!numTcpPortReserveCurrent.Enabled)
                {
                    numTcpPortReserveCurrent.Value = Common.GetTcpPort((byte)numLineNumberReserveCurrent.Value,
                        (DeviceType)SettingsAttribute.StrToEnum
                        (cbxDeviceTypeReserveCurrent.Text, typeof(DeviceType)));
                }
            }

            #region Здесь сбрасываем ошибки для всех отключенных компонентов
            // Errors are cleared only after all enabled flags are final, so a field switched off
            // above cannot leave a stale error icon behind.
            ResetErrorDisabled(this);
            // The panel's validity is recomputed and broadcast after the error cleanup, so
            // listeners see the result without the errors of disabled fields.
            SetCorrect();
            #endregion

            // The decision is read from the stored meter type, which is why cbxMeterType_Validated
            // stores the type before calling SetState.
            bool isMercury = _meterEnergyParams.MeterType == Quarerio.Energy.Common.enum_Energy_Meter_Type.Mercury;
            //Настройки доступны только для счетчика"Меркурий"
            SetVisibleTabPage(_pageControlCommand, isMercury);
            // Both pages are removed for other meter types and added back in this order for
            // Mercury, so the control page always comes before the direct page.
            SetVisibleTabPage(_pageDirectCommand, isMercury);
            // A static hook on the collection editor: the panel that called SetState last receives
            // its change notifications.
            ClientTK16L.PropertyGrid.NotifyCollectionEditor.PropertyValueChanged = PropertyValueChanged;

            // The property grids are rebound on every call, so they always show the command
            // parameters of the current object.
            propsCommandParams.SelectedObject = _meterEnergyParams.EditCommandParams;
            propsMeterCommand.SelectedObject = _meterEnergyParams.EditMeterCommandParams;
        }

        /// <summary>
        /// Управление видимостью закладки
        /// </summary>
        /// <param name="tabPage">Закладка</param>
        /// <param name="visible">Видимость</param>
        private void SetVisibleTabPage(TabPage tabPage, bool visible)
        {
            // Hiding removes the page from tabControl; the page object itself stays alive in the
            // fields kept by the constructor.
            if (!visible)
            {
                tabControl.TabPages.Remove(tabPage);
            }
            else
            {
                // IndexOf guards against adding the page a second time when it is already shown.
                if (tabControl.TabPages.IndexOf(tabPage) == -1)
                {
                    // Add appends to the end, so a restored page appears after the pages already
                    // present.
                    tabControl.TabPages.Add(tabPage);
                }
            }
        }

        /// <summary>
        /// Обработка события изменения свойства
        /// </summary>
        private void PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Marks the configuration dirty only when Common.IsValueChanged accepts the change
            // event.
            if (Common.IsValueChanged(e))
            {
                Config.SaveEnabled = true;
            }

            // The grid that raised the event is refreshed so any values depending on the edited
            // one are redrawn.
            if (s == propsCommandParams) propsCommandParams.Refresh();
            if (s == propsMeterCommand) propsMeterCommand.Refresh();
        }

        /// <summary>
        /// Инициализация настроек
        /// </summary>
        /// <param name="meterEnergyParams">Параметры счетчика</param>
        /// <param name="updateParams">Интерфейс обновления</param>
        /// <param name="meterItemList">Список параметров счетчиков</param>
        /// <param name="meterItem">Счетчик</param>
        private void Init(ref MeterEnergyParams meterEnergyParams, IUpdateParams updateParams,
            System.Collections.Generic.List<Item> meterItemList, Item meterItem)
        {
            // All references are stored before any control is filled, because filling raises
            // change events whose handlers read these fields.
            _meterItemList = meterItemList;
            _meterItem = meterItem;

            // From here on every Validated handler writes into the caller's object, so edits apply
            // to it directly.
            _meterEnergyParams = meterEnergyParams;
            _updateParams = updateParams;
            // The controller is looked up per parameter object, so a different meter can use a
            // different controller.
            _controller = Common.GetController(_meterEnergyParams);
         
            // Combo boxes are refilled on every Init, so the IndexOf lookups below search freshly
            // built lists.
            FillComboBoxes();

            // Items are matched by the text EnumToStr produces; a value with no matching entry
            // gives index -1, which leaves the combo empty.
            cbxMeterType.SelectedIndex = cbxMeterType.Items.IndexOf
                (SettingsAttribute.EnumToStr(_meterEnergyParams.MeterType));
            tbxSerialNumber.Text = _meterEnergyParams.SerialNumber;
            tbxLinkNumber.Text = _meterEnergyParams.LinkNumber;
            tbxPassword.Text = _meterEnergyParams.Password;
           
            chbxCorrectTime.Checked = _meterEnergyParams.CorrectTime;
            chbxReadNmin.Checked = _meterEnergyParams.ReadNminProfile;
            // These values are assigned without clamping, so a stored value outside a box's
            // Minimum..Maximum makes NumericUpDown throw ArgumentOutOfRangeException.
            numMaxDeltaDT.Value = _meterEnergyParams.MaxDeltaDT;
            numMinDeltaDT.Value = _meterEnergyParams.MinDeltaDT;
            // Setting the index raises SelectedIndexChanged, whose ParamsChanged handler may
            // overwrite numTcpPortMain with a computed port. The stored port is therefore assigned
            // after all other main-line fields.
            cbxLineTypeMain.SelectedIndex = cbxLineTypeMain.Items.IndexOf(SettingsAttribute.EnumToStr(
                _meterEnergyParams.LineAddressMain.LineType));
            numLineNumberMain.Value = GetLineNumber(_meterEnergyParams.LineAddressMain);
            cbxDeviceTypeMain.SelectedIndex = cbxDeviceTypeMain.Items.IndexOf(SettingsAttribute.EnumToStr(
                Common.GetDeviceType(_meterEnergyParams.LineAddressMain.TcpPort)));
            tbxIpAddressMain.Text = _meterEnergyParams.LineAddressMain.IP;
            // The stored port is put back last, overriding any port that SetState(true) computed
            // while the fields above were filled.
            numTcpPortMain.Value = _meterEnergyParams.LineAddressMain.TcpPort;
            // Index 0 is the "Нет" entry, so the reserve starts as off and is only switched to its
            // stored type when UseReserve is set.
            cbxLineTypeReserve.SelectedIndex = 0;
            // With UseReserve set but a line type that matches no entry, IndexOf gives -1 and the
            // combo shows no selection.
            if (_meterEnergyParams.UseReserve )
            {
                cbxLineTypeReserve.SelectedIndex = cbxLineTypeReserve.Items.IndexOf(SettingsAttribute.EnumToStr(
                    _meterEnergyParams.LineAddressReserve.LineType));                
            }
            numLineNumberReserve.Value = GetLineNumber(_meterEnergyParams.LineAddressReserve);
            cbxDeviceTypeReserve.SelectedIndex = cbxDeviceTypeReserve.Items.IndexOf(SettingsAttribute.EnumToStr(
                Common.GetDeviceType(_meterEnergyParams.LineAddressReserve.TcpPort)));
            tbxIpAddressReserve.Text = _meterEnergyParams.LineAddressReserve.IP;
            numTcpPortReserve.Value = _meterEnergyParams.LineAddressReserve.TcpPort;
            cbxBaudRate.SelectedIndex = cbxBaudRate.Items.IndexOf(SettingsAttribute.EnumToStr(
                _meterEnergyParams.LinkParams.BaudRate));
            cbxDataBits.SelectedIndex = cbxDataBits.Items.IndexOf(SettingsAttribute.EnumToStr(
                _meterEnergyParams.LinkParams.DataBits));
            cbxParity.SelectedIndex = cbxParity.Items.IndexOf(SettingsAttribute.EnumToStr(
                _meterEnergyParams.LinkParams.Parity));
            cbxStopBits.SelectedIndex = cbxStopBits.Items.IndexOf(SettingsAttribute.EnumToStr(
                _meterEnergyParams.LinkParams.StopBits));
            chbxSendCurrent.Checked = _meterEnergyParams.SendCurrent;
            cbxModeCurrent.SelectedIndex = cbxModeCurrent.Items.IndexOf(SettingsAttribute.EnumToStr(
                _meterEnergyParams.ModeCurrent));
            // Integer division converts milliseconds back to the seconds shown, dropping any
            // remainder: 3500 ms shows as 3.
            numPeriodCurrent.Value = _meterEnergyParams.PeriodCurrent / 1000; 
            cbxLineTypeMainCurrent.SelectedIndex = cbxLineTypeMainCurrent.Items.IndexOf(SettingsAttribute.EnumToStr(
                _meterEnergyParams.LineAddressMainCurrent.LineType));
            numLineNumberMainCurrent.Value = GetLineNumber(_meterEnergyParams.LineAddressMainCurrent);
            cbxDeviceTypeMainCurrent.SelectedIndex = cbxDeviceTypeMainCurrent.Items.IndexOf(SettingsAttribute.EnumToStr(
                Common.GetDeviceType(_meterEnergyParams.LineAddressMainCurrent.TcpPort)));
            tbxIpAddressMainCurrent.Text = _meterEnergyParams.LineAddressMainCurrent.IP;
            numTcpPortMainCurrent.Value = _meterEnergyParams.LineAddressMainCurrent.TcpPort;
            cbxLineTypeReserveCurrent.SelectedIndex = 0;
            if (_meterEnergyParams.UseReserveCurrent)
            {
                cbxLineTypeReserveCurrent.SelectedIndex = cbxLineTypeReserveCurrent.Items.IndexOf(SettingsAttribute.EnumToStr(
                    _meterEnergyParams.LineAddressReserveCurrent.LineType));
            }
            numLineNumberReserveCurrent.Value = GetLineNumber(_meterEnergyParams.LineAddressReserveCurrent);
            cbxDeviceTypeReserveCurrent.SelectedIndex = cbxDeviceTypeReserveCurrent.Items.IndexOf(SettingsAttribute.EnumToStr(
                Common.GetDeviceType(_meterEnergyParams.LineAddressReserveCurrent.TcpPort)));
            tbxIpAddressReserveCurrent.Text = _meterEnergyParams.LineAddressReserveCurrent.IP;
            numTcpPortReserveCurrent.Value = _meterEnergyParams.LineAddressReserveCurrent.TcpPort;
            dtpInputDateTime.Value = _meterEnergyParams.InputDateTime;
            dtpOutputDateTime.Value = _meterEnergyParams.OutputDateTime;
            numDelayReadLastHalfHour.Value = _meterEnergyParams.DelayReadLastHalfHour;
            numDataLivePeriod.Value = _meterEnergyParams.DataLivePeriodCommon;
            numNminStoreDays.Value = _meterEnergyParams.DataLiveNminProfile;

            // If the stored read period matches none of the entries, the first one ("30") stays
            // selected.
            cbReadPeriodMin.SelectedIndex = 0;
            for (int i = 0; i < cbReadPeriodMin.Items.Count; i++)
            {
                if (cbReadPeriodMin.Items[i].ToString() == _meterEnergyParams.ReadDataPeriodMin.ToString())
                {
                    cbReadPeriodMin.SelectedIndex = i;
                    break;
                }
            }

            // Index 5 of this list is "720", used when the stored value matches no entry.
            cbReadDrumsPeriod.SelectedIndex = 5;//Вставляем некое значение по умолчанию
            for (int i = 0; i < cbReadDrumsPeriod.Items.Count; i++)
            {
                if (cbReadDrumsPeriod.Items[i].ToString() == _meterEnergyParams.ReadDrumsPeriodMin.ToString())
                {
                    cbReadDrumsPeriod.SelectedIndex = i;
                    break;
                }
            }

            // This list has extra short periods, so the same index 5 selects "180" here.
            cbReadEventsPeriod.SelectedIndex = 5;//Вставляем некое значение по умолчанию
            for (int i = 0; i < cbReadEventsPeriod.Items.Count; i++)
            {
                if (cbReadEventsPeriod.Items[i].ToString() == _meterEnergyParams.ReadEventsPeriodMin.ToString())
                {
                    cbReadEventsPeriod.SelectedIndex = i;
                    break;
                }
            }

            // The try count is clamped to the box range (0..30) before being assigned, since
            // NumericUpDown throws on an out-of-range Value: a stored 45 shows as 30.
            if (meterEnergyParams.ReadDataTryCount > numReadTryCount.Maximum)
            {
                numReadTryCount.Value = numReadTryCount.Maximum;
            }
            else if (meterEnergyParams.ReadDataTryCount < numReadTryCount.Minimum)
            {
                numReadTryCount.Value = numReadTryCount.Minimum;
            }
            else
            {
                numReadTryCount.Value = meterEnergyParams.ReadDataTryCount;
            }
            
            tbPhoneNum.Text = meterEnergyParams.PhoneNumber;
            
            //
            SetState(false);
            // The UserType overload runs last and sets the command buttons for the logged-in role,
            // independent of the meter's state.
            SetState(Config.Params.UserType);
           
        }

        /// <summary>
        /// Заполнение выпадающих списков
        /// </summary>
        private void FillComboBoxes()
        {
            // Common.FillValues fills each combo with the text forms of the given enum type; the
            // reserve lists get an extra first entry afterwards.
            Common.FillValues(cbxMeterType, typeof(Quarerio.Energy.Common.enum_Energy_Meter_Type ));
            Common.FillValues(cbxLineTypeMain, typeof(Quarerio.Protocols.TK16LEnergy.LineType));
            Common.FillValues(cbxDeviceTypeMain, typeof(DeviceType));
            Common.FillValues(cbxLineTypeReserve, typeof(Quarerio.Protocols.TK16LEnergy.LineType));
            // The inserted "Нет" entry shifts every reserve line type down by one index, which is
            // why the reserve handlers treat index 0 as "no reserve line".
            cbxLineTypeReserve.Items.Insert(0, "Нет");
            // Selecting index 0 here raises ParamsChanged, which runs SetState(true) before Init
            // has filled the remaining fields.
            cbxLineTypeReserve.SelectedIndex = 0;
            Common.FillValues(cbxDeviceTypeReserve, typeof(DeviceType));
            Common.FillValues(cbxBaudRate, typeof(Quarerio.Protocols.TK16LEnergy.LinkBaudRate));
            Common.FillValues(cbxDataBits, typeof(Quarerio.Protocols.TK16LEnergy.LinkDataBits));
            Common.FillValues(cbxParity, typeof(Quarerio.Protocols.TK16LEnergy.LinkParity));
            Common.FillValues(cbxStopBits, typeof(Quarerio.Protocols.TK16LEnergy.LinkStopBits));
            Common.FillValues(cbxModeCurrent, typeof(Quarerio.Protocols.TK16LEnergy.QualityRequestMode));
            Common.FillValues(cbxLineTypeMainCurrent, typeof(Quarerio.Protocols.TK16LEnergy.LineType));
            Common.FillValues(cbxDeviceTypeMainCurrent, typeof(DeviceType));
            Common.FillValues(cbxLineTypeReserveCurrent, typeof(Quarerio.Protocols.TK16LEnergy.LineType));
            cbxLineTypeReserveCurrent.Items.Insert(0, "Нет");
            cbxLineTypeReserveCurrent.SelectedIndex = 0;
            Common.FillValues(cbxDeviceTypeReserveCurrent, typeof(DeviceType));
        }

        /// <summary>
        /// Проверка корректность IP -адреса
        /// </summary>
        /// <param name="textBox">Текстовый элемент с IP-адресом</param>
        private bool CheckIpAddress(TextBox textBox)
        {
            string Error = string.Empty;
            // Only emptiness is checked, and only for an enabled box: a disabled empty box passes,
            // and the text is never parsed as an address.
            if (textBox.Enabled && textBox.Text == string.Empty) Error = "Введите IP адрес";

            errorProvider.SetError(textBox, Error);
            SetCorrect();
            // Returns true exactly when no error was set, which lets the callers store the
            // address.
            return (Error == string.Empty);
        }

        /// <summary>
        /// Установка значения поля ReadPeriodMin
        /// Период опроса счетчика, м
        /// </summary>
        private void cbReadPeriodMin_Validated(object sender, EventArgs e)
        {
            int value;
            // The list holds only numeric strings, so the parse succeeds for any selected item; if
            // nothing is selected, SelectedItem is null and ToString throws
            // NullReferenceException.
            int.TryParse(cbReadPeriodMin.SelectedItem.ToString(), out value);
            if (_meterEnergyParams.ReadDataPeriodMin != value && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.ReadDataPeriodMin = value;
            
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Установка значения поля ReadDataTryCount
        /// </summary>
        private void numReadTryCount_Validated(object sender, EventArgs e)
        {
            // The box keeps the value between 0 and 30 and shows no decimals, so the cast to int
            // keeps it whole.
            int value = (int)numReadTryCount.Value;
            if (_meterEnergyParams.ReadDataTryCount != value && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.ReadDataTryCount = value;
            
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Установка значения поля ReadDrumsPeriodMin
        /// Период сбора показаний, м
        /// </summary>
        private void cbReadDrumsPeriod_Validated(object sender, EventArgs e)
        {
            int value;
            // Same parse-and-store pattern as cbReadPeriodMin_Validated, for the
            // readings-collection period.
            int.TryParse(cbReadDrumsPeriod.SelectedItem.ToString(), out value);
            if (_meterEnergyParams.ReadDrumsPeriodMin != value && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.ReadDrumsPeriodMin = value;

            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Установка значения поля ReadEventsPeriodMin
        /// Период сбора журнала событий, м
        /// </summary>
        private void cbReadEventsPeriod_Validated(object sender, EventArgs e)
        {
            int value;
            // Same pattern again, for the event-log collection period, whose list adds shorter
            // periods such as 5 and 15 minutes.
            int.TryParse(cbReadEventsPeriod.SelectedItem.ToString(), out value);
            if (_meterEnergyParams.ReadEventsPeriodMin != value && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.ReadEventsPeriodMin = value;

            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Обработка клика по кнопке применить ко всем счетчикам
        /// </summary>
        private void btApplyToMeters_Click(object sender, EventArgs e)
        { 
                // The copy dialog needs other meters to copy to, so it is not shown when the list
                // is null or empty.
                if (_meterItemList == null || _meterItemList.Count <= 0)
                {
                    return;
                }
         
            // The dialog receives the meter list and the current meter; the settings are copied
            // inside SelectMeterCopyEnergyParams, not here.
            SelectMeterCopyEnergyParams selectMeter = new SelectMeterCopyEnergyParams(_meterItemList,_meterItem);
            // Shown modally over the parent form, so this panel cannot be edited while it is open.
            selectMeter.ShowDialog(ParentForm);
        }

        /// <summary>
        /// Измнение телефонного номера
        /// </summary>
        private void tbPhoneNum_Validated(object sender, EventArgs e)
        {
            // The phone number is stored as typed, with no format check.
            if (_meterEnergyParams.PhoneNumber != tbPhoneNum.Text && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.PhoneNumber = tbPhoneNum.Text;
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Использовать хранение расширенного профиля
        /// </summary>
        private void chbxReadNmin_CheckedChanged(object sender, EventArgs e)
        {
            // Refreshes the enabled states and dependent ports when the profile checkbox changes;
            // the flag itself is stored by chbxReadNmin_Validated.
            SetState(true);
        }

        /// <summary>
        /// Переключение фокуса
        /// </summary>
        private void chbxReadNmin_KeyDown(object sender, KeyEventArgs e)
        {
            // Same Enter-to-next-control behaviour as Control_KeyDown, wired only to this
            // checkbox.
            if (e.KeyCode == Keys.Return)
            {
                SelectNextControl((Control)sender, true, true, true, true);
            }
        }

        /// <summary>
        /// Stores whether the extended profile is read, following the same change-flag and notify
        /// pattern as the other checkboxes.
        /// </summary>
        private void chbxReadNmin_Validated(object sender, EventArgs e)
        {
            if (_meterEnergyParams.ReadNminProfile != chbxReadNmin.Checked && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.ReadNminProfile = chbxReadNmin.Checked;

            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Stores the number of days the extended profile data is kept; the box limits it to
        /// 1..180, so Convert.ToInt32 cannot overflow.
        /// </summary>
        private void numNminStoreDays_Validated(object sender, EventArgs e)
        {
            if (_meterEnergyParams.DataLiveNminProfile != numNminStoreDays.Value && Common.ControlInMain(this))
            {
                Config.SaveEnabled = true;
                Common.SetChangeParams(true, _meterEnergyParams, ItemType.Energy);
            }
            _meterEnergyParams.DataLiveNminProfile = Convert.ToInt32(numNminStoreDays.Value);
            if (_updateParams != null)
            {
                _updateParams.UpdateParams();
            }
        }

        /// <summary>
        /// Освобождает все используемые ресурсы.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the components container that owns the error provider, tooltip, image list
            // and timeout timer created in InitializeComponent.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // The base class then disposes the child controls.
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MeterEnergyControl));
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.btnPollNow = new System.Windows.Forms.Button();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.cbxStopBits = new System.Windows.Forms.ComboBox();
            this.label16 = new System.Windows.Forms.Label();
            this.cbxParity = new System.Windows.Forms.ComboBox();
            this.label15 = new System.Windows.Forms.Label();
            this.cbxDataBits = new System.Windows.Forms.ComboBox();
            this.label17 = new System.Windows.Forms.Label();
            this.cbxBaudRate = new System.Windows.Forms.ComboBox();
            this.label19 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.numTcpPortReserve = new System.Windows.Forms.NumericUpDown();
            this.lblTcpPortReserve = new System.Windows.Forms.Label();
            this.tbxIpAddressReserve = new System.Windows.Forms.TextBox();
            this.lblIpAddressReserve = new System.Windows.Forms.Label();
            this.cbxDeviceTypeReserve = new System.Windows.Forms.ComboBox();
            this.lblDeviceTypeReserve = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.numLineNumberReserve = new System.Windows.Forms.NumericUpDown();
            this.cbxLineTypeReserve = new System.Windows.Forms.ComboBox();
            this.label14 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.numTcpPortMain = new System.Windows.Forms.NumericUpDown();
            this.lblTcpPortMain = new System.Windows.Forms.Label();
            this.tbxIpAddressMain = new System.Windows.Forms.TextBox();
            this.lblIpAddressMain = new System.Windows.Forms.Label();
            this.cbxDeviceTypeMain = new System.Windows.Forms.ComboBox();
            this.lblDeviceTypeMain = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.numLineNumberMain = new System.Windows.Forms.NumericUpDown();
            this.cbxLineTypeMain = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tbxPassword = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tbxLinkNumber = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cbxMeterType = new System.Windows.Forms.ComboBox();
            this.tbxSerialNumber = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.gbxReserveLineCurrent = new System.Windows.Forms.GroupBox();
            this.numTcpPortReserveCurrent = new System.Windows.Forms.NumericUpDown();
            this.lblTcpPortReserveCurrent = new System.Windows.Forms.Label();
            this.tbxIpAddressReserveCurrent = new System.Windows.Forms.TextBox();
            this.lblIpAddressReserveCurrent = new System.Windows.Forms.Label();
            this.cbxDeviceTypeReserveCurrent = new System.Windows.Forms.ComboBox();
            this.lblDeviceTypeReserveCurrent = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.numLineNumberReserveCurrent = new System.Windows.Forms.NumericUpDown();
            this.cbxLineTypeReserveCurrent = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.gbxMainLineCurrent = new System.Windows.Forms.GroupBox();
            this.numTcpPortMainCurrent = new System.Windows.Forms.NumericUpDown();
            this.lblTcpPortMainCurrent = new System.Windows.Forms.Label();
            this.tbxIpAddressMainCurrent = new System.Windows.Forms.TextBox();
            this.lblIpAddressMainCurrent = new System.Windows.Forms.Label();
            this.cbxDeviceTypeMainCurrent = new System.Windows.Forms.ComboBox();
            this.lblDeviceTypeMainCurrent = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.numLineNumberMainCurrent = new System.Windows.Forms.NumericUpDown();
            this.cbxLineTypeMainCurrent = new System.Windows.Forms.ComboBox();
            this.label22 = new System.Windows.Forms.Label();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.lblPeriodCurrent = new System.Windows.Forms.Label();
            this.numPeriodCurrent = new System.Windows.Forms.NumericUpDown();
            this.lblModeCurrent = new System.Windows.Forms.Label();
            this.cbxModeCurrent = new System.Windows.Forms.ComboBox();
            this.chbxSendCurrent = new System.Windows.Forms.CheckBox();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.numNminStoreDays = new System.Windows.Forms.NumericUpDown();
            this.label26 = new System.Windows.Forms.Label();
            this.chbxReadNmin = new System.Windows.Forms.CheckBox();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.tbPhoneNum = new System.Windows.Forms.TextBox();
            this.label25 = new System.Windows.Forms.Label();
            this.btApplyToMeters = new System.Windows.Forms.Button();
            this.cbReadEventsPeriod = new System.Windows.Forms.ComboBox();
            this.label24 = new System.Windows.Forms.Label();
            this.cbReadDrumsPeriod = new System.Windows.Forms.ComboBox();
            this.label23 = new System.Windows.Forms.Label();
            this.numReadTryCount = new System.Windows.Forms.NumericUpDown();
            this.label20 = new System.Windows.Forms.Label();
            this.cbReadPeriodMin = new System.Windows.Forms.ComboBox();
            this.label18 = new System.Windows.Forms.Label();
            this.numDataLivePeriod = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.numDelayReadLastHalfHour = new System.Windows.Forms.NumericUpDown();
            this.label12 = new System.Windows.Forms.Label();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.dtpOutputDateTime = new System.Windows.Forms.DateTimePicker();
            this.dtpInputDateTime = new System.Windows.Forms.DateTimePicker();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.numMinDeltaDT = new System.Windows.Forms.NumericUpDown();
            this.lblMinDeltaDT = new System.Windows.Forms.Label();
            this.numMaxDeltaDT = new System.Windows.Forms.NumericUpDown();
            this.lblMaxDeltaDT = new System.Windows.Forms.Label();
            this.chbxCorrectTime = new System.Windows.Forms.CheckBox();
            this.pageControlCommand = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnRunCommand = new System.Windows.Forms.Button();
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.propsCommandParams = new System.Windows.Forms.PropertyGrid();
            this.pageDirectCommand = new System.Windows.Forms.TabPage();
            this.panel3 = new System.Windows.Forms.Panel();
            this.btnRunMeterCommand = new System.Windows.Forms.Button();
            this.splitter3 = new System.Windows.Forms.Splitter();
            this.propsMeterCommand = new System.Windows.Forms.PropertyGrid();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tmTimeout = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numTcpPortReserve)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLineNumberReserve)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numTcpPortMain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLineNumberMain)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.gbxReserveLineCurrent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numTcpPortReserveCurrent)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLineNumberReserveCurrent)).BeginInit();
            this.gbxMainLineCurrent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numTcpPortMainCurrent)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLineNumberMainCurrent)).BeginInit();
            this.groupBox6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPeriodCurrent)).BeginInit();
            this.tabPage3.SuspendLayout();
            this.groupBox9.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numNminStoreDays)).BeginInit();
            this.groupBox8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numReadTryCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDataLivePeriod)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDelayReadLastHalfHour)).BeginInit();
            this.groupBox7.SuspendLayout();
            this.groupBox5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMinDeltaDT)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxDeltaDT)).BeginInit();
            this.pageControlCommand.SuspendLayout();
            this.panel1.SuspendLayout();
            this.pageDirectCommand.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Controls.Add(this.tabPage2);
            this.tabControl.Controls.Add(this.tabPage3);
            this.tabControl.Controls.Add(this.pageControlCommand);
            this.tabControl.Controls.Add(this.pageDirectCommand);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Margin = new System.Windows.Forms.Padding(6);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(1156, 613);
            this.tabControl.TabIndex = 25;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.btnPollNow);
            this.tabPage1.Controls.Add(this.groupBox4);
            this.tabPage1.Controls.Add(this.groupBox3);
            this.tabPage1.Controls.Add(this.groupBox2);
            this.tabPage1.Controls.Add(this.groupBox1);
            this.tabPage1.Location = new System.Drawing.Point(8, 39);
            this.tabPage1.Margin = new System.Windows.Forms.Padding(6);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(6);
            this.tabPage1.Size = new System.Drawing.Size(1140, 566);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Основные параметры";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // btnPollNow
            // 
            this.btnPollNow.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnPollNow.ImageIndex = 3;
            this.btnPollNow.ImageList = this.imageList;
            this.btnPollNow.Location = new System.Drawing.Point(10, 485);
            this.btnPollNow.Name = "btnPollNow";
            this.btnPollNow.Size = new System.Drawing.Size(243, 44);
            this.btnPollNow.TabIndex = 28;
            this.btnPollNow.Text = "Опросить сейчас";
            this.btnPollNow.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnPollNow.UseVisualStyleBackColor = true;
            this.btnPollNow.Click += new System.EventHandler(this.btnPollNow_Click);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Magenta;
            this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
            this.imageList.Images.SetKeyName(1, "pencil_16.bmp");
            this.imageList.Images.SetKeyName(2, "desktop_enhancements.png");
            this.imageList.Images.SetKeyName(3, "front.ico");
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.cbxStopBits);
            this.groupBox4.Controls.Add(this.label16);
            this.groupBox4.Controls.Add(this.cbxParity);
            this.groupBox4.Controls.Add(this.label15);
            this.groupBox4.Controls.Add(this.cbxDataBits);
            this.groupBox4.Controls.Add(this.label17);
            this.groupBox4.Controls.Add(this.cbxBaudRate);
            this.groupBox4.Controls.Add(this.label19);
            this.groupBox4.Location = new System.Drawing.Point(838, 12);
            this.groupBox4.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox4.Size = new System.Drawing.Size(264, 433);
            this.groupBox4.TabIndex = 27;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Параметры связи";
            // 
            // cbxStopBits
            // 
            this.cbxStopBits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxStopBits.FormattingEnabled = true;
            this.cbxStopBits.Location = new System.Drawing.Point(34, 327);
            this.cbxStopBits.Margin = new System.Windows.Forms.Padding(6);
            this.cbxStopBits.Name = "cbxStopBits";
            this.cbxStopBits.Size = new System.Drawing.Size(176, 33);
            this.cbxStopBits.TabIndex = 15;
            this.cbxStopBits.Validated += new System.EventHandler(this.cbxStopBits_Validated);
            this.cbxStopBits.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(28, 298);
            this.label16.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(116, 25);
            this.label16.TabIndex = 41;
            this.label16.Text = "Стоп биты";
            // 
            // cbxParity
            // 
            this.cbxParity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxParity.FormattingEnabled = true;
            this.cbxParity.Location = new System.Drawing.Point(34, 244);
            this.cbxParity.Margin = new System.Windows.Forms.Padding(6);
            this.cbxParity.Name = "cbxParity";
            this.cbxParity.Size = new System.Drawing.Size(176, 33);
            this.cbxParity.TabIndex = 14;
            this.cbxParity.Validated += new System.EventHandler(this.cbxParity_Validated);
            this.cbxParity.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(28, 215);
            this.label15.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(95, 25);
            this.label15.TabIndex = 39;
            this.label15.Text = "Паритет";
            // 
            // cbxDataBits
            // 
            this.cbxDataBits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxDataBits.FormattingEnabled = true;
            this.cbxDataBits.Location = new System.Drawing.Point(34, 162);
            this.cbxDataBits.Margin = new System.Windows.Forms.Padding(6);
            this.cbxDataBits.Name = "cbxDataBits";
            this.cbxDataBits.Size = new System.Drawing.Size(176, 33);
            this.cbxDataBits.TabIndex = 13;
            this.cbxDataBits.Validated += new System.EventHandler(this.cbxDataBits_Validated);
            this.cbxDataBits.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(28, 133);
            this.label17.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(143, 25);
            this.label17.TabIndex = 37;
            this.label17.Text = "Биты данных";
            // 
            // cbxBaudRate
            // 
            this.cbxBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxBaudRate.FormattingEnabled = true;
            this.cbxBaudRate.Location = new System.Drawing.Point(34, 77);
            this.cbxBaudRate.Margin = new System.Windows.Forms.Padding(6);
            this.cbxBaudRate.Name = "cbxBaudRate";
            this.cbxBaudRate.Size = new System.Drawing.Size(176, 33);
            this.cbxBaudRate.TabIndex = 12;
            this.cbxBaudRate.Validated += new System.EventHandler(this.cbxBaudRate_Validated);
            this.cbxBaudRate.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(28, 46);
            this.label19.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(106, 25);
            this.label19.TabIndex = 33;
            this.label19.Text = "Скорость";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.numTcpPortReserve);
            this.groupBox3.Controls.Add(this.lblTcpPortReserve);
            this.groupBox3.Controls.Add(this.tbxIpAddressReserve);
            this.groupBox3.Controls.Add(this.lblIpAddressReserve);
            this.groupBox3.Controls.Add(this.cbxDeviceTypeReserve);
            this.groupBox3.Controls.Add(this.lblDeviceTypeReserve);
            this.groupBox3.Controls.Add(this.label13);
            this.groupBox3.Controls.Add(this.numLineNumberReserve);
            this.groupBox3.Controls.Add(this.cbxLineTypeReserve);
            this.groupBox3.Controls.Add(this.label14);
            this.groupBox3.Location = new System.Drawing.Point(562, 12);
            this.groupBox3.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox3.Size = new System.Drawing.Size(264, 488);
            this.groupBox3.TabIndex = 26;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Резервная линия TK";
            // 
            // numTcpPortReserve
            // 
            this.numTcpPortReserve.Location = new System.Drawing.Point(34, 421);
            this.numTcpPortReserve.Margin = new System.Windows.Forms.Padding(6);
            this.numTcpPortReserve.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numTcpPortReserve.Name = "numTcpPortReserve";
            this.numTcpPortReserve.Size = new System.Drawing.Size(180, 31);
            this.numTcpPortReserve.TabIndex = 42;
            this.numTcpPortReserve.Validated += new System.EventHandler(this.numTcpPortReserve_Validated);
            // 
            // lblTcpPortReserve
            // 
            this.lblTcpPortReserve.AutoSize = true;
            this.lblTcpPortReserve.Location = new System.Drawing.Point(28, 390);
            this.lblTcpPortReserve.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblTcpPortReserve.Name = "lblTcpPortReserve";
            this.lblTcpPortReserve.Size = new System.Drawing.Size(106, 25);
            this.lblTcpPortReserve.TabIndex = 41;
            this.lblTcpPortReserve.Text = "TCP порт";
            // 
            // tbxIpAddressReserve
            // 
            this.tbxIpAddressReserve.Location = new System.Drawing.Point(34, 329);
            this.tbxIpAddressReserve.Margin = new System.Windows.Forms.Padding(6);
            this.tbxIpAddressReserve.Name = "tbxIpAddressReserve";
            this.tbxIpAddressReserve.Size = new System.Drawing.Size(176, 31);
            this.tbxIpAddressReserve.TabIndex = 11;
            this.tbxIpAddressReserve.Text = "192.168.0.123";
            this.tbxIpAddressReserve.Validated += new System.EventHandler(this.tbxIpAddressReserve_Validated);
            this.tbxIpAddressReserve.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // lblIpAddressReserve
            // 
            this.lblIpAddressReserve.AutoSize = true;
            this.lblIpAddressReserve.Location = new System.Drawing.Point(28, 298);
            this.lblIpAddressReserve.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblIpAddressReserve.Name = "lblIpAddressReserve";
            this.lblIpAddressReserve.Size = new System.Drawing.Size(96, 25);
            this.lblIpAddressReserve.TabIndex = 39;
            this.lblIpAddressReserve.Text = "IP адрес";
            // 
            // cbxDeviceTypeReserve
            // 
            this.cbxDeviceTypeReserve.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxDeviceTypeReserve.FormattingEnabled = true;
            this.cbxDeviceTypeReserve.Location = new System.Drawing.Point(34, 244);
            this.cbxDeviceTypeReserve.Margin = new System.Windows.Forms.Padding(6);
            this.cbxDeviceTypeReserve.Name = "cbxDeviceTypeReserve";
            this.cbxDeviceTypeReserve.Size = new System.Drawing.Size(176, 33);
            this.cbxDeviceTypeReserve.TabIndex = 10;
            this.cbxDeviceTypeReserve.SelectedIndexChanged += new System.EventHandler(this.ParamsChanged);
            this.cbxDeviceTypeReserve.Validated += new System.EventHandler(this.cbxDeviceTypeReserve_Validated);
            this.cbxDeviceTypeReserve.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // lblDeviceTypeReserve
            // 
            this.lblDeviceTypeReserve.AutoSize = true;
            this.lblDeviceTypeReserve.Location = new System.Drawing.Point(28, 215);
            this.lblDeviceTypeReserve.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblDeviceTypeReserve.Name = "lblDeviceTypeReserve";
            this.lblDeviceTypeReserve.Size = new System.Drawing.Size(167, 25);
            this.lblDeviceTypeReserve.TabIndex = 37;
            this.lblDeviceTypeReserve.Text = "Тип устройства";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(28, 133);
            this.label13.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(144, 25);
            this.label13.TabIndex = 36;
            this.label13.Text = "Номер линии";
            // 
            // numLineNumberReserve
            // 
            this.numLineNumberReserve.Location = new System.Drawing.Point(34, 163);
            this.numLineNumberReserve.Margin = new System.Windows.Forms.Padding(6);
            this.numLineNumberReserve.Name = "numLineNumberReserve";
            this.numLineNumberReserve.Size = new System.Drawing.Size(180, 31);
            this.numLineNumberReserve.TabIndex = 9;
            this.numLineNumberReserve.ValueChanged += new System.EventHandler(this.ParamsChanged);
            this.numLineNumberReserve.Validated += new System.EventHandler(this.numLineNumberReserve_Validated);
            this.numLineNumberReserve.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // cbxLineTypeReserve
            // 
            this.cbxLineTypeReserve.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxLineTypeReserve.FormattingEnabled = true;
            this.cbxLineTypeReserve.Location = new System.Drawing.Point(34, 77);
            this.cbxLineTypeReserve.Margin = new System.Windows.Forms.Padding(6);
            this.cbxLineTypeReserve.Name = "cbxLineTypeReserve";
            this.cbxLineTypeReserve.Size = new System.Drawing.Size(176, 33);
            this.cbxLineTypeReserve.TabIndex = 8;
            this.cbxLineTypeReserve.SelectedIndexChanged += new System.EventHandler(this.ParamsChanged);
            this.cbxLineTypeReserve.Validated += new System.EventHandler(this.cbxLineTypeReserve_Validated);
            this.cbxLineTypeReserve.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(28, 46);
            this.label14.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(115, 25);
            this.label14.TabIndex = 33;
            this.label14.Text = "Тип линии";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.numTcpPortMain);
            this.groupBox2.Controls.Add(this.lblTcpPortMain);
            this.groupBox2.Controls.Add(this.tbxIpAddressMain);
            this.groupBox2.Controls.Add(this.lblIpAddressMain);
            this.groupBox2.Controls.Add(this.cbxDeviceTypeMain);
            this.groupBox2.Controls.Add(this.lblDeviceTypeMain);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.numLineNumberMain);
            this.groupBox2.Controls.Add(this.cbxLineTypeMain);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Location = new System.Drawing.Point(286, 12);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox2.Size = new System.Drawing.Size(264, 488);
            this.groupBox2.TabIndex = 25;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Основная линия TK";
            // 
            // numTcpPortMain
            // 
            this.numTcpPortMain.Location = new System.Drawing.Point(34, 421);
            this.numTcpPortMain.Margin = new System.Windows.Forms.Padding(6);
            this.numTcpPortMain.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numTcpPortMain.Name = "numTcpPortMain";
            this.numTcpPortMain.Size = new System.Drawing.Size(180, 31);
            this.numTcpPortMain.TabIndex = 32;
            this.numTcpPortMain.Validated += new System.EventHandler(this.numTcpPortMain_Validated);
            // 
            // lblTcpPortMain
            // 
            this.lblTcpPortMain.AutoSize = true;
            this.lblTcpPortMain.Location = new System.Drawing.Point(28, 390);
            this.lblTcpPortMain.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblTcpPortMain.Name = "lblTcpPortMain";
            this.lblTcpPortMain.Size = new System.Drawing.Size(106, 25);
            this.lblTcpPortMain.TabIndex = 31;
            this.lblTcpPortMain.Text = "TCP порт";
            // 
            // tbxIpAddressMain
            // 
            this.tbxIpAddressMain.Location = new System.Drawing.Point(34, 329);
            this.tbxIpAddressMain.Margin = new System.Windows.Forms.Padding(6);
            this.tbxIpAddressMain.Name = "tbxIpAddressMain";
            this.tbxIpAddressMain.Size = new System.Drawing.Size(176, 31);
            this.tbxIpAddressMain.TabIndex = 7;
            this.tbxIpAddressMain.Text = "192.168.0.123";
            this.tbxIpAddressMain.Validated += new System.EventHandler(this.tbxIpAddressMain_Validated);
            this.tbxIpAddressMain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // lblIpAddressMain
            // 
            this.lblIpAddressMain.AutoSize = true;
            this.lblIpAddressMain.Location = new System.Drawing.Point(28, 298);
            this.lblIpAddressMain.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblIpAddressMain.Name = "lblIpAddressMain";
            this.lblIpAddressMain.Size = new System.Drawing.Size(96, 25);
            this.lblIpAddressMain.TabIndex = 29;
            this.lblIpAddressMain.Text = "IP адрес";
            // 
            // cbxDeviceTypeMain
            // 
            this.cbxDeviceTypeMain.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxDeviceTypeMain.FormattingEnabled = true;
            this.cbxDeviceTypeMain.Location = new System.Drawing.Point(34, 244);
            this.cbxDeviceTypeMain.Margin = new System.Windows.Forms.Padding(6);
            this.cbxDeviceTypeMain.Name = "cbxDeviceTypeMain";
            this.cbxDeviceTypeMain.Size = new System.Drawing.Size(176, 33);
            this.cbxDeviceTypeMain.TabIndex = 6;
            this.cbxDeviceTypeMain.SelectedIndexChanged += new System.EventHandler(this.ParamsChanged);
            this.cbxDeviceTypeMain.Validated += new System.EventHandler(this.cbxDeviceTypeMain_Validated);
            this.cbxDeviceTypeMain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // lblDeviceTypeMain
            // 
            this.lblDeviceTypeMain.AutoSize = true;
            this.lblDeviceTypeMain.Location = new System.Drawing.Point(28, 215);
            this.lblDeviceTypeMain.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblDeviceTypeMain.Name = "lblDeviceTypeMain";
            this.lblDeviceTypeMain.Size = new System.Drawing.Size(167, 25);
            this.lblDeviceTypeMain.TabIndex = 27;
            this.lblDeviceTypeMain.Text = "Тип устройства";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(28, 133);
            this.label6.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(144, 25);
            this.label6.TabIndex = 26;
            this.label6.Text = "Номер линии";
            // 
            // numLineNumberMain
            // 
            this.numLineNumberMain.Location = new System.Drawing.Point(34, 163);
            this.numLineNumberMain.Margin = new System.Windows.Forms.Padding(6);
            this.numLineNumberMain.Name = "numLineNumberMain";
            this.numLineNumberMain.Size = new System.Drawing.Size(180, 31);
            this.numLineNumberMain.TabIndex = 5;
            this.numLineNumberMain.ValueChanged += new System.EventHandler(this.ParamsChanged);
            this.numLineNumberMain.Validated += new System.EventHandler(this.numLineNumberMain_Validated);
            this.numLineNumberMain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // cbxLineTypeMain
            // 
            this.cbxLineTypeMain.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxLineTypeMain.FormattingEnabled = true;
            this.cbxLineTypeMain.Location = new System.Drawing.Point(34, 75);
            this.cbxLineTypeMain.Margin = new System.Windows.Forms.Padding(6);
            this.cbxLineTypeMain.Name = "cbxLineTypeMain";
            this.cbxLineTypeMain.Size = new System.Drawing.Size(176, 33);
            this.cbxLineTypeMain.TabIndex = 4;
            this.cbxLineTypeMain.SelectedIndexChanged += new System.EventHandler(this.ParamsChanged);
            this.cbxLineTypeMain.Validated += new System.EventHandler(this.cbxLineTypeMain_Validated);
            this.cbxLineTypeMain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(28, 44);
            this.label5.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(115, 25);
            this.label5.TabIndex = 23;
            this.label5.Text = "Тип линии";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tbxPassword);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.tbxLinkNumber);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.cbxMeterType);
            this.groupBox1.Controls.Add(this.tbxSerialNumber);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(10, 12);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox1.Size = new System.Drawing.Size(264, 433);
            this.groupBox1.TabIndex = 24;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Параметры счетчика";
            // 
            // tbxPassword
            // 
            this.tbxPassword.Location = new System.Drawing.Point(38, 329);
            this.tbxPassword.Margin = new System.Windows.Forms.Padding(6);
            this.tbxPassword.Name = "tbxPassword";
            this.tbxPassword.PasswordChar = '*';
            this.tbxPassword.Size = new System.Drawing.Size(176, 31);
            this.tbxPassword.TabIndex = 3;
            this.tbxPassword.Validated += new System.EventHandler(this.tbxPassword_Validated);
            this.tbxPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(32, 298);
            this.label4.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(86, 25);
            this.label4.TabIndex = 25;
            this.label4.Text = "Пароль";
            // 
            // tbxLinkNumber
            // 
            this.tbxLinkNumber.Location = new System.Drawing.Point(38, 246);
            this.tbxLinkNumber.Margin = new System.Windows.Forms.Padding(6);
            this.tbxLinkNumber.Name = "tbxLinkNumber";
            this.tbxLinkNumber.Size = new System.Drawing.Size(176, 31);
            this.tbxLinkNumber.TabIndex = 2;
            this.tbxLinkNumber.Validated += new System.EventHandler(this.tbxLinkNumber_Validated);
            this.tbxLinkNumber.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(32, 215);
            this.label3.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(165, 25);
            this.label3.TabIndex = 23;
            this.label3.Text = "Связной номер";
            // 
            // cbxMeterType
            // 
            this.cbxMeterType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxMeterType.FormattingEnabled = true;
            this.cbxMeterType.Location = new System.Drawing.Point(38, 77);
            this.cbxMeterType.Margin = new System.Windows.Forms.Padding(6);
            this.cbxMeterType.Name = "cbxMeterType";
            this.cbxMeterType.Size = new System.Drawing.Size(176, 33);
            this.cbxMeterType.TabIndex = 0;
            this.cbxMeterType.SelectedIndexChanged += new System.EventHandler(this.ParamsChanged);
            this.cbxMeterType.Validated += new System.EventHandler(this.cbxMeterType_Validated);
            this.cbxMeterType.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // tbxSerialNumber
            // 
            this.tbxSerialNumber.Location = new System.Drawing.Point(38, 163);
            this.tbxSerialNumber.Margin = new System.Windows.Forms.Padding(6);
            this.tbxSerialNumber.Name = "tbxSerialNumber";
            this.tbxSerialNumber.Size = new System.Drawing.Size(176, 31);
            this.tbxSerialNumber.TabIndex = 1;
            this.tbxSerialNumber.Validated += new System.EventHandler(this.tbxSerialNumber_Validated);
            this.tbxSerialNumber.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(32, 133);
            this.label2.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(183, 25);
            this.label2.TabIndex = 20;
            this.label2.Text = "Серийный номер";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(32, 46);
            this.label1.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(145, 25);
            this.label1.TabIndex = 19;
            this.label1.Text = "Тип счетчика";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.gbxReserveLineCurrent);
            this.tabPage2.Controls.Add(this.gbxMainLineCurrent);
            this.tabPage2.Controls.Add(this.groupBox6);
            this.tabPage2.Location = new System.Drawing.Point(8, 39);
            this.tabPage2.Margin = new System.Windows.Forms.Padding(6);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(6);
            this.tabPage2.Size = new System.Drawing.Size(1140, 566);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Мгновенные значения";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // gbxReserveLineCurrent
            // 
            this.gbxReserveLineCurrent.Controls.Add(this.numTcpPortReserveCurrent);
            this.gbxReserveLineCurrent.Controls.Add(this.lblTcpPortReserveCurrent);
            this.gbxReserveLineCurrent.Controls.Add(this.tbxIpAddressReserveCurrent);
            this.gbxReserveLineCurrent.Controls.Add(this.lblIpAddressReserveCurrent);
            this.gbxReserveLineCurrent.Controls.Add(this.cbxDeviceTypeReserveCurrent);
            this.gbxReserveLineCurrent.Controls.Add(this.lblDeviceTypeReserveCurrent);
            this.gbxReserveLineCurrent.Controls.Add(this.label10);
            this.gbxReserveLineCurrent.Controls.Add(this.numLineNumberReserveCurrent);
            this.gbxReserveLineCurrent.Controls.Add(this.cbxLineTypeReserveCurrent);
            this.gbxReserveLineCurrent.Controls.Add(this.label11);
            this.gbxReserveLineCurrent.Location = new System.Drawing.Point(550, 12);
            this.gbxReserveLineCurrent.Margin = new System.Windows.Forms.Padding(6);
            this.gbxReserveLineCurrent.Name = "gbxReserveLineCurrent";
            this.gbxReserveLineCurrent.Padding = new System.Windows.Forms.Padding(6);
            this.gbxReserveLineCurrent.Size = new System.Drawing.Size(264, 488);
            this.gbxReserveLineCurrent.TabIndex = 30;
            this.gbxReserveLineCurrent.TabStop = false;
            this.gbxReserveLineCurrent.Text = "Резервная линия";
            // 
            // numTcpPortReserveCurrent
            // 
            this.numTcpPortReserveCurrent.Location = new System.Drawing.Point(34, 421);
            this.numTcpPortReserveCurrent.Margin = new System.Windows.Forms.Padding(6);
            this.numTcpPortReserveCurrent.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numTcpPortReserveCurrent.Name = "numTcpPortReserveCurrent";
            this.numTcpPortReserveCurrent.Size = new System.Drawing.Size(180, 31);
            this.numTcpPortReserveCurrent.TabIndex = 42;
            this.numTcpPortReserveCurrent.Validated += new System.EventHandler(this.numTcpPortReserveCurrent_Validated);
            // 
            // lblTcpPortReserveCurrent
            // 
            this.lblTcpPortReserveCurrent.AutoSize = true;
            this.lblTcpPortReserveCurrent.Location = new System.Drawing.Point(28, 390);
            this.lblTcpPortReserveCurrent.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblTcpPortReserveCurrent.Name = "lblTcpPortReserveCurrent";
            this.lblTcpPortReserveCurrent.Size = new System.Drawing.Size(106, 25);
            this.lblTcpPortReserveCurrent.TabIndex = 41;
            this.lblTcpPortReserveCurrent.Text = "TCP порт";
            // 
            // tbxIpAddressReserveCurrent
            // 
            this.tbxIpAddressReserveCurrent.Location = new System.Drawing.Point(34, 329);
            this.tbxIpAddressReserveCurrent.Margin = new System.Windows.Forms.Padding(6);
            this.tbxIpAddressReserveCurrent.Name = "tbxIpAddressReserveCurrent";
            this.tbxIpAddressReserveCurrent.Size = new System.Drawing.Size(176, 31);
            this.tbxIpAddressReserveCurrent.TabIndex = 29;
            this.tbxIpAddressReserveCurrent.Text = "192.168.0.123";
            this.tbxIpAddressReserveCurrent.Validated += new System.EventHandler(this.tbxIpAddressReserveCurrent_Validated);
            this.tbxIpAddressReserveCurrent.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // lblIpAddressReserveCurrent
            // 
            this.lblIpAddressReserveCurrent.AutoSize = true;
            this.lblIpAddressReserveCurrent.Location = new System.Drawing.Point(28, 298);
            this.lblIpAddressReserveCurrent.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblIpAddressReserveCurrent.Name = "lblIpAddressReserveCurrent";
            this.lblIpAddressReserveCurrent.Size = new System.Drawing.Size(96, 25);
            this.lblIpAddressReserveCurrent.TabIndex = 39;
            this.lblIpAddressReserveCurrent.Text = "IP адрес";
            // 
            // cbxDeviceTypeReserveCurrent
            // 
            this.cbxDeviceTypeReserveCurrent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxDeviceTypeReserveCurrent.FormattingEnabled = true;
            this.cbxDeviceTypeReserveCurrent.Location = new System.Drawing.Point(34, 244);
            this.cbxDeviceTypeReserveCurrent.Margin = new System.Windows.Forms.Padding(6);
            this.cbxDeviceTypeReserveCurrent.Name = "cbxDeviceTypeReserveCurrent";
            this.cbxDeviceTypeReserveCurrent.Size = new System.Drawing.Size(176, 33);
            this.cbxDeviceTypeReserveCurrent.TabIndex = 28;
            this.cbxDeviceTypeReserveCurrent.SelectedIndexChanged += new System.EventHandler(this.ParamsChanged);
            this.cbxDeviceTypeReserveCurrent.Validated += new System.EventHandler(this.cbxDeviceTypeReserveCurrent_Validated);
            this.cbxDeviceTypeReserveCurrent.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // lblDeviceTypeReserveCurrent
            // 
            this.lblDeviceTypeReserveCurrent.AutoSize = true;
            this.lblDeviceTypeReserveCurrent.Location = new System.Drawing.Point(28, 215);
            this.lblDeviceTypeReserveCurrent.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblDeviceTypeReserveCurrent.Name = "lblDeviceTypeReserveCurrent";
            this.lblDeviceTypeReserveCurrent.Size = new System.Drawing.Size(167, 25);
            this.lblDeviceTypeReserveCurrent.TabIndex = 37;
            this.lblDeviceTypeReserveCurrent.Text = "Тип устройства";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(28, 133);
            this.label10.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(144, 25);
            this.label10.TabIndex = 36;
            this.label10.Text = "Номер линии";
            // 
            // numLineNumberReserveCurrent
            // 
            this.numLineNumberReserveCurrent.Location = new System.Drawing.Point(34, 163);
            this.numLineNumberReserveCurrent.Margin = new System.Windows.Forms.Padding(6);
            this.numLineNumberReserveCurrent.Name = "numLineNumberReserveCurrent";
            this.numLineNumberReserveCurrent.Size = new System.Drawing.Size(180, 31);
            this.numLineNumberReserveCurrent.TabIndex = 27;
            this.numLineNumberReserveCurrent.Validated += new System.EventHandler(this.numLineNumberReserveCurrent_Validated);
            this.numLineNumberReserveCurrent.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // cbxLineTypeReserveCurrent
            // 
            this.cbxLineTypeReserveCurrent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxLineTypeReserveCurrent.FormattingEnabled = true;
            this.cbxLineTypeReserveCurrent.Location = new System.Drawing.Point(34, 77);
            this.cbxLineTypeReserveCurrent.Margin = new System.Windows.Forms.Padding(6);
            this.cbxLineTypeReserveCurrent.Name = "cbxLineTypeReserveCurrent";
            this.cbxLineTypeReserveCurrent.Size = new System.Drawing.Size(176, 33);
            this.cbxLineTypeReserveCurrent.TabIndex = 26;
            this.cbxLineTypeReserveCurrent.SelectedIndexChanged += new System.EventHandler(this.ParamsChanged);
            this.cbxLineTypeReserveCurrent.Validated += new System.EventHandler(this.cbxLineTypeReserveCurrent_Validated);
            this.cbxLineTypeReserveCurrent.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(28, 46);
            this.label11.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(115, 25);
            this.label11.TabIndex = 33;
            this.label11.Text = "Тип линии";
            // 
            // gbxMainLineCurrent
            // 
            this.gbxMainLineCurrent.Controls.Add(this.numTcpPortMainCurrent);
            this.gbxMainLineCurrent.Controls.Add(this.lblTcpPortMainCurrent);
            this.gbxMainLineCurrent.Controls.Add(this.tbxIpAddressMainCurrent);
            this.gbxMainLineCurrent.Controls.Add(this.lblIpAddressMainCurrent);
            this.gbxMainLineCurrent.Controls.Add(this.cbxDeviceTypeMainCurrent);
            this.gbxMainLineCurrent.Controls.Add(this.lblDeviceTypeMainCurrent);
            this.gbxMainLineCurrent.Controls.Add(this.label21);
            this.gbxMainLineCurrent.Controls.Add(this.numLineNumberMainCurrent);
            this.gbxMainLineCurrent.Controls.Add(this.cbxLineTypeMainCurrent);
            this.gbxMainLineCurrent.Controls.Add(this.label22);
            this.gbxMainLineCurrent.Location = new System.Drawing.Point(274, 12);
            this.gbxMainLineCurrent.Margin = new System.Windows.Forms.Padding(6);
            this.gbxMainLineCurrent.Name = "gbxMainLineCurrent";
            this.gbxMainLineCurrent.Padding = new System.Windows.Forms.Padding(6);
            this.gbxMainLineCurrent.Size = new System.Drawing.Size(264, 488);
            this.gbxMainLineCurrent.TabIndex = 29;
            this.gbxMainLineCurrent.TabStop = false;
            this.gbxMainLineCurrent.Text = "Основная линия";
            // 
            // numTcpPortMainCurrent
            // 
            this.numTcpPortMainCurrent.Location = new System.Drawing.Point(34, 421);
            this.numTcpPortMainCurrent.Margin = new System.Windows.Forms.Padding(6);
            this.numTcpPortMainCurrent.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numTcpPortMainCurrent.Name = "numTcpPortMainCurrent";
            this.numTcpPortMainCurrent.Size = new System.Drawing.Size(180, 31);
            this.numTcpPortMainCurrent.TabIndex = 33;
            this.numTcpPortMainCurrent.Validated += new System.EventHandler(this.numTcpPortMainCurrent_Validated);
            // 
            // lblTcpPortMainCurrent
            // 
            this.lblTcpPortMainCurrent.AutoSize = true;
            this.lblTcpPortMainCurrent.Location = new System.Drawing.Point(28, 390);
            this.lblTcpPortMainCurrent.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblTcpPortMainCurrent.Name = "lblTcpPortMainCurrent";
            this.lblTcpPortMainCurrent.Size = new System.Drawing.Size(106, 25);
            this.lblTcpPortMainCurrent.TabIndex = 31;
            this.lblTcpPortMainCurrent.Text = "TCP порт";
            // 
            // tbxIpAddressMainCurrent
            // 
            this.tbxIpAddressMainCurrent.Location = new System.Drawing.Point(34, 329);
            this.tbxIpAddressMainCurrent.Margin = new System.Windows.Forms.Padding(6);
            this.tbxIpAddressMainCurrent.Name = "tbxIpAddressMainCurrent";
            this.tbxIpAddressMainCurrent.Size = new System.Drawing.Size(176, 31);
            this.tbxIpAddressMainCurrent.TabIndex = 25;
            this.tbxIpAddressMainCurrent.Text = "192.168.0.123";
            this.tbxIpAddressMainCurrent.Validated += new System.EventHandler(this.tbxIpAddressMainCurrent_Validated);
            this.tbxIpAddressMainCurrent.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // lblIpAddressMainCurrent
            // 
            this.lblIpAddressMainCurrent.AutoSize = true;
            this.lblIpAddressMainCurrent.Location = new System.Drawing.Point(28, 298);
            this.lblIpAddressMainCurrent.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblIpAddressMainCurrent.Name = "lblIpAddressMainCurrent";
            this.lblIpAddressMainCurrent.Size = new System.Drawing.Size(96, 25);
            this.lblIpAddressMainCurrent.TabIndex = 29;
            this.lblIpAddressMainCurrent.Text = "IP адрес";
            // 
            // cbxDeviceTypeMainCurrent
            // 
            this.cbxDeviceTypeMainCurrent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxDeviceTypeMainCurrent.FormattingEnabled = true;
            this.cbxDeviceTypeMainCurrent.Location = new System.Drawing.Point(34, 244);
            this.cbxDeviceTypeMainCurrent.Margin = new System.Windows.Forms.Padding(6);
            this.cbxDeviceTypeMainCurrent.Name = "cbxDeviceTypeMainCurrent";
            this.cbxDeviceTypeMainCurrent.Size = new System.Drawing.Size(176, 33);
            this.cbxDeviceTypeMainCurrent.TabIndex = 24;
            this.cbxDeviceTypeMainCurrent.SelectedIndexChanged += new System.EventHandler(this.ParamsChanged);
            this.cbxDeviceTypeMainCurrent.Validated += new System.EventHandler(this.cbxDeviceTypeMainCurrent_Validated);
            this.cbxDeviceTypeMainCurrent.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // lblDeviceTypeMainCurrent
            // 
            this.lblDeviceTypeMainCurrent.AutoSize = true;
            this.lblDeviceTypeMainCurrent.Location = new System.Drawing.Point(28, 215);
            this.lblDeviceTypeMainCurrent.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblDeviceTypeMainCurrent.Name = "lblDeviceTypeMainCurrent";
            this.lblDeviceTypeMainCurrent.Size = new System.Drawing.Size(167, 25);
            this.lblDeviceTypeMainCurrent.TabIndex = 27;
            this.lblDeviceTypeMainCurrent.Text = "Тип устройства";
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(28, 133);
            this.label21.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(144, 25);
            this.label21.TabIndex = 26;
            this.label21.Text = "Номер линии";
            // 
            // numLineNumberMainCurrent
            // 
            this.numLineNumberMainCurrent.Location = new System.Drawing.Point(34, 163);
            this.numLineNumberMainCurrent.Margin = new System.Windows.Forms.Padding(6);
            this.numLineNumberMainCurrent.Name = "numLineNumberMainCurrent";
            this.numLineNumberMainCurrent.Size = new System.Drawing.Size(180, 31);
            this.numLineNumberMainCurrent.TabIndex = 23;
            this.numLineNumberMainCurrent.ValueChanged += new System.EventHandler(this.ParamsChanged);
            this.numLineNumberMainCurrent.Validated += new System.EventHandler(this.numLineNumberMainCurrent_Validated);
            this.numLineNumberMainCurrent.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // cbxLineTypeMainCurrent
            // 
            this.cbxLineTypeMainCurrent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxLineTypeMainCurrent.FormattingEnabled = true;
            this.cbxLineTypeMainCurrent.Location = new System.Drawing.Point(34, 75);
            this.cbxLineTypeMainCurrent.Margin = new System.Windows.Forms.Padding(6);
            this.cbxLineTypeMainCurrent.Name = "cbxLineTypeMainCurrent";
            this.cbxLineTypeMainCurrent.Size = new System.Drawing.Size(176, 33);
            this.cbxLineTypeMainCurrent.TabIndex = 22;
            this.cbxLineTypeMainCurrent.SelectedIndexChanged += new System.EventHandler(this.ParamsChanged);
            this.cbxLineTypeMainCurrent.Validated += new System.EventHandler(this.cbxLineTypeMainCurrent_Validated);
            this.cbxLineTypeMainCurrent.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(28, 44);
            this.label22.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(115, 25);
            this.label22.TabIndex = 23;
            this.label22.Text = "Тип линии";
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.lblPeriodCurrent);
            this.groupBox6.Controls.Add(this.numPeriodCurrent);
            this.groupBox6.Controls.Add(this.lblModeCurrent);
            this.groupBox6.Controls.Add(this.cbxModeCurrent);
            this.groupBox6.Controls.Add(this.chbxSendCurrent);
            this.groupBox6.Location = new System.Drawing.Point(10, 12);
            this.groupBox6.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox6.Size = new System.Drawing.Size(252, 433);
            this.groupBox6.TabIndex = 26;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Режим";
            // 
            // lblPeriodCurrent
            // 
            this.lblPeriodCurrent.AutoSize = true;
            this.lblPeriodCurrent.Location = new System.Drawing.Point(24, 215);
            this.lblPeriodCurrent.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblPeriodCurrent.Name = "lblPeriodCurrent";
            this.lblPeriodCurrent.Size = new System.Drawing.Size(184, 25);
            this.lblPeriodCurrent.TabIndex = 43;
            this.lblPeriodCurrent.Text = "Период чтения, с";
            // 
            // numPeriodCurrent
            // 
            this.numPeriodCurrent.Location = new System.Drawing.Point(30, 248);
            this.numPeriodCurrent.Margin = new System.Windows.Forms.Padding(6);
            this.numPeriodCurrent.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.numPeriodCurrent.Name = "numPeriodCurrent";
            this.numPeriodCurrent.Size = new System.Drawing.Size(190, 31);
            this.numPeriodCurrent.TabIndex = 21;
            this.numPeriodCurrent.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.numPeriodCurrent.Validated += new System.EventHandler(this.numPeriodCurrent_Validated);
            this.numPeriodCurrent.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // lblModeCurrent
            // 
            this.lblModeCurrent.AutoSize = true;
            this.lblModeCurrent.Location = new System.Drawing.Point(24, 135);
            this.lblModeCurrent.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblModeCurrent.Name = "lblModeCurrent";
            this.lblModeCurrent.Size = new System.Drawing.Size(154, 25);
            this.lblModeCurrent.TabIndex = 41;
            this.lblModeCurrent.Text = "Режим чтения";
            // 
            // cbxModeCurrent
            // 
            this.cbxModeCurrent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxModeCurrent.FormattingEnabled = true;
            this.cbxModeCurrent.Location = new System.Drawing.Point(30, 165);
            this.cbxModeCurrent.Margin = new System.Windows.Forms.Padding(6);
            this.cbxModeCurrent.Name = "cbxModeCurrent";
            this.cbxModeCurrent.Size = new System.Drawing.Size(186, 33);
            this.cbxModeCurrent.TabIndex = 20;
            this.cbxModeCurrent.SelectedIndexChanged += new System.EventHandler(this.cbxModeCurrent_SelectedIndexChanged);
            this.cbxModeCurrent.Validated += new System.EventHandler(this.cbxModeCurrent_Validated);
            this.cbxModeCurrent.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // chbxSendCurrent
            // 
            this.chbxSendCurrent.AutoSize = true;
            this.chbxSendCurrent.Location = new System.Drawing.Point(30, 42);
            this.chbxSendCurrent.Margin = new System.Windows.Forms.Padding(6);
            this.chbxSendCurrent.Name = "chbxSendCurrent";
            this.chbxSendCurrent.Size = new System.Drawing.Size(171, 79);
            this.chbxSendCurrent.TabIndex = 19;
            this.chbxSendCurrent.Text = "Передавать\r\nмгновенные \r\nзначения";
            this.chbxSendCurrent.UseVisualStyleBackColor = true;
            this.chbxSendCurrent.Validated += new System.EventHandler(this.chbxSendCurrent_Validated);
            this.chbxSendCurrent.CheckedChanged += new System.EventHandler(this.ParamsChanged);
            this.chbxSendCurrent.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.groupBox9);
            this.tabPage3.Controls.Add(this.groupBox8);
            this.tabPage3.Controls.Add(this.groupBox7);
            this.tabPage3.Controls.Add(this.groupBox5);
            this.tabPage3.Location = new System.Drawing.Point(8, 39);
            this.tabPage3.Margin = new System.Windows.Forms.Padding(6);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(6);
            this.tabPage3.Size = new System.Drawing.Size(1140, 566);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Дополнительные параметры";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.numNminStoreDays);
            this.groupBox9.Controls.Add(this.label26);
            this.groupBox9.Controls.Add(this.chbxReadNmin);
            this.groupBox9.Location = new System.Drawing.Point(10, 390);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Size = new System.Drawing.Size(592, 176);
            this.groupBox9.TabIndex = 29;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "Расширенные параметры";
            // 
            // numNminStoreDays
            // 
            this.numNminStoreDays.Location = new System.Drawing.Point(431, 82);
            this.numNminStoreDays.Margin = new System.Windows.Forms.Padding(6);
            this.numNminStoreDays.Maximum = new decimal(new int[] {
            180,
            0,
            0,
            0});
            this.numNminStoreDays.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numNminStoreDays.Name = "numNminStoreDays";
            this.numNminStoreDays.Size = new System.Drawing.Size(152, 31);
            this.numNminStoreDays.TabIndex = 32;
            this.numNminStoreDays.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numNminStoreDays.Validated += new System.EventHandler(this.numNminStoreDays_Validated);
            this.numNminStoreDays.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label26
            // 
            this.label26.Location = new System.Drawing.Point(25, 84);
            this.label26.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(394, 50);
            this.label26.TabIndex = 33;
            this.label26.Text = "Глубина хранения данных тех. профиля, сут.";
            // 
            // chbxReadNmin
            // 
            this.chbxReadNmin.AutoSize = true;
            this.chbxReadNmin.Location = new System.Drawing.Point(29, 41);
            this.chbxReadNmin.Name = "chbxReadNmin";
            this.chbxReadNmin.Size = new System.Drawing.Size(290, 29);
            this.chbxReadNmin.TabIndex = 0;
            this.chbxReadNmin.Text = "Считывать тех. профиль";
            this.chbxReadNmin.UseVisualStyleBackColor = true;
            this.chbxReadNmin.Validated += new System.EventHandler(this.chbxReadNmin_Validated);
            this.chbxReadNmin.CheckedChanged += new System.EventHandler(this.chbxReadNmin_CheckedChanged);
            this.chbxReadNmin.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.tbPhoneNum);
            this.groupBox8.Controls.Add(this.label25);
            this.groupBox8.Controls.Add(this.btApplyToMeters);
            this.groupBox8.Controls.Add(this.cbReadEventsPeriod);
            this.groupBox8.Controls.Add(this.label24);
            this.groupBox8.Controls.Add(this.cbReadDrumsPeriod);
            this.groupBox8.Controls.Add(this.label23);
            this.groupBox8.Controls.Add(this.numReadTryCount);
            this.groupBox8.Controls.Add(this.label20);
            this.groupBox8.Controls.Add(this.cbReadPeriodMin);
            this.groupBox8.Controls.Add(this.label18);
            this.groupBox8.Controls.Add(this.numDataLivePeriod);
            this.groupBox8.Controls.Add(this.label9);
            this.groupBox8.Controls.Add(this.numDelayReadLastHalfHour);
            this.groupBox8.Controls.Add(this.label12);
            this.groupBox8.Location = new System.Drawing.Point(614, 12);
            this.groupBox8.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox8.Size = new System.Drawing.Size(534, 554);
            this.groupBox8.TabIndex = 28;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "Параметры опроса";
            // 
            // tbPhoneNum
            // 
            this.tbPhoneNum.Location = new System.Drawing.Point(366, 438);
            this.tbPhoneNum.Margin = new System.Windows.Forms.Padding(6);
            this.tbPhoneNum.Name = "tbPhoneNum";
            this.tbPhoneNum.Size = new System.Drawing.Size(148, 31);
            this.tbPhoneNum.TabIndex = 43;
            this.tbPhoneNum.Text = "80000000000";
            this.tbPhoneNum.Validated += new System.EventHandler(this.tbPhoneNum_Validated);
            // 
            // label25
            // 
            this.label25.Location = new System.Drawing.Point(28, 438);
            this.label25.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(316, 40);
            this.label25.TabIndex = 42;
            this.label25.Text = "Набрать номер телефона:";
            this.label25.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btApplyToMeters
            // 
            this.btApplyToMeters.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btApplyToMeters.ImageIndex = 2;
            this.btApplyToMeters.ImageList = this.imageList;
            this.btApplyToMeters.Location = new System.Drawing.Point(174, 492);
            this.btApplyToMeters.Margin = new System.Windows.Forms.Padding(6);
            this.btApplyToMeters.Name = "btApplyToMeters";
            this.btApplyToMeters.Size = new System.Drawing.Size(320, 44);
            this.btApplyToMeters.TabIndex = 41;
            this.btApplyToMeters.Text = "Применить к счетчикам";
            this.btApplyToMeters.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btApplyToMeters.UseVisualStyleBackColor = true;
            this.btApplyToMeters.Click += new System.EventHandler(this.btApplyToMeters_Click);
            // 
            // cbReadEventsPeriod
            // 
            this.cbReadEventsPeriod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbReadEventsPeriod.FormattingEnabled = true;
            this.cbReadEventsPeriod.Items.AddRange(new object[] {
            "5",
            "15",
            "30",
            "60",
            "120",
            "180",
            "360",
            "720",
            "1440"});
            this.cbReadEventsPeriod.Location = new System.Drawing.Point(366, 381);
            this.cbReadEventsPeriod.Margin = new System.Windows.Forms.Padding(6);
            this.cbReadEventsPeriod.Name = "cbReadEventsPeriod";
            this.cbReadEventsPeriod.Size = new System.Drawing.Size(148, 33);
            this.cbReadEventsPeriod.TabIndex = 40;
            this.cbReadEventsPeriod.Validated += new System.EventHandler(this.cbReadEventsPeriod_Validated);
            // 
            // label24
            // 
            this.label24.Location = new System.Drawing.Point(28, 381);
            this.label24.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(316, 40);
            this.label24.TabIndex = 39;
            this.label24.Text = "Период сбора журнала, м";
            this.label24.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cbReadDrumsPeriod
            // 
            this.cbReadDrumsPeriod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbReadDrumsPeriod.FormattingEnabled = true;
            this.cbReadDrumsPeriod.Items.AddRange(new object[] {
            "30",
            "60",
            "120",
            "180",
            "360",
            "720",
            "1440"});
            this.cbReadDrumsPeriod.Location = new System.Drawing.Point(366, 313);
            this.cbReadDrumsPeriod.Margin = new System.Windows.Forms.Padding(6);
            this.cbReadDrumsPeriod.Name = "cbReadDrumsPeriod";
            this.cbReadDrumsPeriod.Size = new System.Drawing.Size(148, 33);
            this.cbReadDrumsPeriod.TabIndex = 38;
            this.cbReadDrumsPeriod.Validated += new System.EventHandler(this.cbReadDrumsPeriod_Validated);
            // 
            // label23
            // 
            this.label23.Location = new System.Drawing.Point(28, 313);
            this.label23.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(316, 40);
            this.label23.TabIndex = 37;
            this.label23.Text = "Период сбора показаний, м";
            this.label23.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // numReadTryCount
            // 
            this.numReadTryCount.Location = new System.Drawing.Point(366, 244);
            this.numReadTryCount.Margin = new System.Windows.Forms.Padding(6);
            this.numReadTryCount.Maximum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.numReadTryCount.Name = "numReadTryCount";
            this.numReadTryCount.Size = new System.Drawing.Size(152, 31);
            this.numReadTryCount.TabIndex = 36;
            this.numReadTryCount.Validated += new System.EventHandler(this.numReadTryCount_Validated);
            this.numReadTryCount.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label20
            // 
            this.label20.Location = new System.Drawing.Point(28, 235);
            this.label20.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(316, 62);
            this.label20.TabIndex = 35;
            this.label20.Text = "Число попыток опроса счетчика. 0 - без огр.";
            this.label20.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cbReadPeriodMin
            // 
            this.cbReadPeriodMin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbReadPeriodMin.FormattingEnabled = true;
            this.cbReadPeriodMin.Items.AddRange(new object[] {
            "30",
            "60",
            "120",
            "180",
            "360",
            "720",
            "1440"});
            this.cbReadPeriodMin.Location = new System.Drawing.Point(366, 177);
            this.cbReadPeriodMin.Margin = new System.Windows.Forms.Padding(6);
            this.cbReadPeriodMin.Name = "cbReadPeriodMin";
            this.cbReadPeriodMin.Size = new System.Drawing.Size(148, 33);
            this.cbReadPeriodMin.TabIndex = 34;
            this.cbReadPeriodMin.Validated += new System.EventHandler(this.cbReadPeriodMin_Validated);
            this.cbReadPeriodMin.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(28, 179);
            this.label18.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(287, 25);
            this.label18.TabIndex = 33;
            this.label18.Text = "Период опроса счетчика, м";
            // 
            // numDataLivePeriod
            // 
            this.numDataLivePeriod.Location = new System.Drawing.Point(366, 110);
            this.numDataLivePeriod.Margin = new System.Windows.Forms.Padding(6);
            this.numDataLivePeriod.Maximum = new decimal(new int[] {
            366,
            0,
            0,
            0});
            this.numDataLivePeriod.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numDataLivePeriod.Name = "numDataLivePeriod";
            this.numDataLivePeriod.Size = new System.Drawing.Size(152, 31);
            this.numDataLivePeriod.TabIndex = 30;
            this.numDataLivePeriod.Value = new decimal(new int[] {
            35,
            0,
            0,
            0});
            this.numDataLivePeriod.Validated += new System.EventHandler(this.numDataLivePeriod_Validated);
            this.numDataLivePeriod.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(28, 110);
            this.label9.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(272, 50);
            this.label9.TabIndex = 31;
            this.label9.Text = "Глубина хранения данных, сут.";
            // 
            // numDelayReadLastHalfHour
            // 
            this.numDelayReadLastHalfHour.Location = new System.Drawing.Point(366, 42);
            this.numDelayReadLastHalfHour.Margin = new System.Windows.Forms.Padding(6);
            this.numDelayReadLastHalfHour.Maximum = new decimal(new int[] {
            1799,
            0,
            0,
            0});
            this.numDelayReadLastHalfHour.Name = "numDelayReadLastHalfHour";
            this.numDelayReadLastHalfHour.Size = new System.Drawing.Size(152, 31);
            this.numDelayReadLastHalfHour.TabIndex = 17;
            this.numDelayReadLastHalfHour.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.numDelayReadLastHalfHour.Validated += new System.EventHandler(this.numDelayReadLastHalfHour_Validated);
            this.numDelayReadLastHalfHour.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(28, 37);
            this.label12.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(298, 50);
            this.label12.TabIndex = 29;
            this.label12.Text = "Задержка чтения последней\r\nполучасовки, с";
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.dtpOutputDateTime);
            this.groupBox7.Controls.Add(this.dtpInputDateTime);
            this.groupBox7.Controls.Add(this.label8);
            this.groupBox7.Controls.Add(this.label7);
            this.groupBox7.Location = new System.Drawing.Point(288, 12);
            this.groupBox7.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox7.Size = new System.Drawing.Size(314, 360);
            this.groupBox7.TabIndex = 27;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "Эксплуатация";
            // 
            // dtpOutputDateTime
            // 
            this.dtpOutputDateTime.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            this.dtpOutputDateTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpOutputDateTime.Location = new System.Drawing.Point(28, 165);
            this.dtpOutputDateTime.Margin = new System.Windows.Forms.Padding(6);
            this.dtpOutputDateTime.Name = "dtpOutputDateTime";
            this.dtpOutputDateTime.Size = new System.Drawing.Size(256, 31);
            this.dtpOutputDateTime.TabIndex = 3;
            this.dtpOutputDateTime.Value = new System.DateTime(2009, 11, 19, 16, 32, 0, 0);
            this.dtpOutputDateTime.Validated += new System.EventHandler(this.dtpOutputDateTime_Validated);
            this.dtpOutputDateTime.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // dtpInputDateTime
            // 
            this.dtpInputDateTime.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            this.dtpInputDateTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpInputDateTime.Location = new System.Drawing.Point(28, 85);
            this.dtpInputDateTime.Margin = new System.Windows.Forms.Padding(6);
            this.dtpInputDateTime.Name = "dtpInputDateTime";
            this.dtpInputDateTime.Size = new System.Drawing.Size(256, 31);
            this.dtpInputDateTime.TabIndex = 2;
            this.dtpInputDateTime.Value = new System.DateTime(2009, 11, 19, 16, 32, 0, 0);
            this.dtpInputDateTime.Validated += new System.EventHandler(this.dtpInputDateTime_Validated);
            this.dtpInputDateTime.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(22, 135);
            this.label8.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(208, 25);
            this.label8.TabIndex = 1;
            this.label8.Text = "Дата/время вывода";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(22, 54);
            this.label7.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(193, 25);
            this.label7.TabIndex = 0;
            this.label7.Text = "Дата/время ввода";
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.numMinDeltaDT);
            this.groupBox5.Controls.Add(this.lblMinDeltaDT);
            this.groupBox5.Controls.Add(this.numMaxDeltaDT);
            this.groupBox5.Controls.Add(this.lblMaxDeltaDT);
            this.groupBox5.Controls.Add(this.chbxCorrectTime);
            this.groupBox5.Location = new System.Drawing.Point(10, 12);
            this.groupBox5.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox5.Size = new System.Drawing.Size(266, 360);
            this.groupBox5.TabIndex = 26;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Коррекция времени";
            // 
            // numMinDeltaDT
            // 
            this.numMinDeltaDT.Location = new System.Drawing.Point(30, 248);
            this.numMinDeltaDT.Margin = new System.Windows.Forms.Padding(6);
            this.numMinDeltaDT.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numMinDeltaDT.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numMinDeltaDT.Name = "numMinDeltaDT";
            this.numMinDeltaDT.Size = new System.Drawing.Size(180, 31);
            this.numMinDeltaDT.TabIndex = 18;
            this.numMinDeltaDT.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.numMinDeltaDT.Validated += new System.EventHandler(this.numMinDeltaDT_Validated);
            this.numMinDeltaDT.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // lblMinDeltaDT
            // 
            this.lblMinDeltaDT.AutoSize = true;
            this.lblMinDeltaDT.Location = new System.Drawing.Point(24, 217);
            this.lblMinDeltaDT.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblMinDeltaDT.Name = "lblMinDeltaDT";
            this.lblMinDeltaDT.Size = new System.Drawing.Size(183, 25);
            this.lblMinDeltaDT.TabIndex = 31;
            this.lblMinDeltaDT.Text = "Миним. разбег, с";
            // 
            // numMaxDeltaDT
            // 
            this.numMaxDeltaDT.Location = new System.Drawing.Point(30, 165);
            this.numMaxDeltaDT.Margin = new System.Windows.Forms.Padding(6);
            this.numMaxDeltaDT.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numMaxDeltaDT.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numMaxDeltaDT.Name = "numMaxDeltaDT";
            this.numMaxDeltaDT.Size = new System.Drawing.Size(180, 31);
            this.numMaxDeltaDT.TabIndex = 17;
            this.numMaxDeltaDT.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numMaxDeltaDT.Validated += new System.EventHandler(this.numMaxDeltaDT_Validated);
            this.numMaxDeltaDT.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // lblMaxDeltaDT
            // 
            this.lblMaxDeltaDT.AutoSize = true;
            this.lblMaxDeltaDT.Location = new System.Drawing.Point(24, 135);
            this.lblMaxDeltaDT.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblMaxDeltaDT.Name = "lblMaxDeltaDT";
            this.lblMaxDeltaDT.Size = new System.Drawing.Size(221, 25);
            this.lblMaxDeltaDT.TabIndex = 29;
            this.lblMaxDeltaDT.Text = "Максим. разбег, мин";
            // 
            // chbxCorrectTime
            // 
            this.chbxCorrectTime.AutoSize = true;
            this.chbxCorrectTime.Location = new System.Drawing.Point(30, 42);
            this.chbxCorrectTime.Margin = new System.Windows.Forms.Padding(6);
            this.chbxCorrectTime.Name = "chbxCorrectTime";
            this.chbxCorrectTime.Size = new System.Drawing.Size(207, 54);
            this.chbxCorrectTime.TabIndex = 16;
            this.chbxCorrectTime.Text = "Корректировать\r\nвремя";
            this.chbxCorrectTime.UseVisualStyleBackColor = true;
            this.chbxCorrectTime.Validated += new System.EventHandler(this.chbxCorrectTime_Validated);
            this.chbxCorrectTime.CheckedChanged += new System.EventHandler(this.ParamsChanged);
            this.chbxCorrectTime.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Control_KeyDown);
            // 
            // pageControlCommand
            // 
            this.pageControlCommand.Controls.Add(this.panel1);
            this.pageControlCommand.Controls.Add(this.splitter2);
            this.pageControlCommand.Controls.Add(this.propsCommandParams);
            this.pageControlCommand.Location = new System.Drawing.Point(8, 39);
            this.pageControlCommand.Margin = new System.Windows.Forms.Padding(6);
            this.pageControlCommand.Name = "pageControlCommand";
            this.pageControlCommand.Padding = new System.Windows.Forms.Padding(6);
            this.pageControlCommand.Size = new System.Drawing.Size(1140, 566);
            this.pageControlCommand.TabIndex = 3;
            this.pageControlCommand.Text = "Команда управления";
            this.pageControlCommand.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnRunCommand);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(700, 6);
            this.panel1.Margin = new System.Windows.Forms.Padding(6);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(434, 554);
            this.panel1.TabIndex = 29;
            // 
            // btnRunCommand
            // 
            this.btnRunCommand.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRunCommand.ImageIndex = 1;
            this.btnRunCommand.ImageList = this.imageList;
            this.btnRunCommand.Location = new System.Drawing.Point(58, 54);
            this.btnRunCommand.Margin = new System.Windows.Forms.Padding(6);
            this.btnRunCommand.Name = "btnRunCommand";
            this.btnRunCommand.Size = new System.Drawing.Size(176, 44);
            this.btnRunCommand.TabIndex = 9;
            this.btnRunCommand.Text = "Выполнить";
            this.btnRunCommand.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnRunCommand.UseVisualStyleBackColor = true;
            this.btnRunCommand.Click += new System.EventHandler(this.btnRunCommand_Click);
            // 
            // splitter2
            // 
            this.splitter2.Location = new System.Drawing.Point(694, 6);
            this.splitter2.Margin = new System.Windows.Forms.Padding(6);
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new System.Drawing.Size(6, 554);
            this.splitter2.TabIndex = 28;
            this.splitter2.TabStop = false;
            // 
            // propsCommandParams
            // 
            this.propsCommandParams.Dock = System.Windows.Forms.DockStyle.Left;
            this.propsCommandParams.HelpBackColor = System.Drawing.SystemColors.Info;
            this.propsCommandParams.Location = new System.Drawing.Point(6, 6);
            this.propsCommandParams.Margin = new System.Windows.Forms.Padding(6);
            this.propsCommandParams.Name = "propsCommandParams";
            this.propsCommandParams.Size = new System.Drawing.Size(688, 554);
            this.propsCommandParams.TabIndex = 27;
            this.propsCommandParams.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.PropertyValueChanged);
            // 
            // pageDirectCommand
            // 
            this.pageDirectCommand.Controls.Add(this.panel3);
            this.pageDirectCommand.Controls.Add(this.splitter3);
            this.pageDirectCommand.Controls.Add(this.propsMeterCommand);
            this.pageDirectCommand.Location = new System.Drawing.Point(8, 39);
            this.pageDirectCommand.Margin = new System.Windows.Forms.Padding(6);
            this.pageDirectCommand.Name = "pageDirectCommand";
            this.pageDirectCommand.Padding = new System.Windows.Forms.Padding(6);
            this.pageDirectCommand.Size = new System.Drawing.Size(1140, 566);
            this.pageDirectCommand.TabIndex = 4;
            this.pageDirectCommand.Text = "Команда счетчика";
            this.pageDirectCommand.UseVisualStyleBackColor = true;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.btnRunMeterCommand);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(700, 6);
            this.panel3.Margin = new System.Windows.Forms.Padding(6);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(434, 554);
            this.panel3.TabIndex = 32;
            // 
            // btnRunMeterCommand
            // 
            this.btnRunMeterCommand.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRunMeterCommand.ImageIndex = 1;
            this.btnRunMeterCommand.ImageList = this.imageList;
            this.btnRunMeterCommand.Location = new System.Drawing.Point(58, 54);
            this.btnRunMeterCommand.Margin = new System.Windows.Forms.Padding(6);
            this.btnRunMeterCommand.Name = "btnRunMeterCommand";
            this.btnRunMeterCommand.Size = new System.Drawing.Size(176, 44);
            this.btnRunMeterCommand.TabIndex = 9;
            this.btnRunMeterCommand.Text = "Выполнить";
            this.btnRunMeterCommand.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnRunMeterCommand.UseVisualStyleBackColor = true;
            this.btnRunMeterCommand.Click += new System.EventHandler(this.btnRunMeterCommand_Click);
            // 
            // splitter3
            // 
            this.splitter3.Location = new System.Drawing.Point(694, 6);
            this.splitter3.Margin = new System.Windows.Forms.Padding(6);
            this.splitter3.Name = "splitter3";
            this.splitter3.Size = new System.Drawing.Size(6, 554);
            this.splitter3.TabIndex = 31;
            this.splitter3.TabStop = false;
            // 
            // propsMeterCommand
            // 
            this.propsMeterCommand.Dock = System.Windows.Forms.DockStyle.Left;
            this.propsMeterCommand.HelpBackColor = System.Drawing.SystemColors.Info;
            this.propsMeterCommand.Location = new System.Drawing.Point(6, 6);
            this.propsMeterCommand.Margin = new System.Windows.Forms.Padding(6);
            this.propsMeterCommand.Name = "propsMeterCommand";
            this.propsMeterCommand.Size = new System.Drawing.Size(688, 554);
            this.propsMeterCommand.TabIndex = 30;
            this.propsMeterCommand.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.PropertyValueChanged);
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 5000;
            this.toolTip.InitialDelay = 500;
            this.toolTip.ReshowDelay = 5000;
            // 
            // tmTimeout
            // 
            this.tmTimeout.Interval = 1000;
            this.tmTimeout.Tick += new System.EventHandler(this.tmTimeout_Tick);
            // 
            // MeterEnergyControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.tabControl);
            this.Margin = new System.Windows.Forms.Padding(6);
            this.Name = "MeterEnergyControl";
            this.Size = new System.Drawing.Size(1156, 613);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numTcpPortReserve)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLineNumberReserve)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numTcpPortMain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLineNumberMain)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.gbxReserveLineCurrent.ResumeLayout(false);
            this.gbxReserveLineCurrent.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numTcpPortReserveCurrent)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLineNumberReserveCurrent)).EndInit();
            this.gbxMainLineCurrent.ResumeLayout(false);
            this.gbxMainLineCurrent.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numTcpPortMainCurrent)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLineNumberMainCurrent)).EndInit();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPeriodCurrent)).EndInit();
            this.tabPage3.ResumeLayout(false);
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numNminStoreDays)).EndInit();
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numReadTryCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDataLivePeriod)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDelayReadLastHalfHour)).EndInit();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMinDeltaDT)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxDeltaDT)).EndInit();
            this.pageControlCommand.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.pageDirectCommand.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
