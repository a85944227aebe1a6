/*
 * Shows a meter's consumer load-management journal, read over PLC, in a grid. ShowData places one
 * shared control instance in an owner control, and Init binds it to a params object and that
 * object's controller. btnRead_Click clears the table, connects, finds the parent device and meter
 * params, registers OnReadPowerStore as the callback, sends the request and starts a timeout
 * timer. The callback fills the shared DataTable through ShowPowerStorePLC. Complete then
 * re-enables the buttons, unregisters the callback and may disconnect; it runs after the callback,
 * after a timeout tick with a controller, or after a read that fails before the request is sent.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM;
using Quarerio.Energy.PLC.DM.Protocol;

namespace ClientTK16L.Modules.PLC
{
    public partial class PowerStorePLCControl : UserControl
    {
        /// <summary>
        /// Every static ShowData call reuses this one instance, so the date pickers, controller and
        /// bound params carry over from one shown item to the next.
        /// </summary>
        private static PowerStorePLCControl _powerStorePLCControl = new PowerStorePLCControl();
        private ControllerBase _controller;
        private PowerStorePLCParams _powerStorePLCParams = new PowerStorePLCParams();

        public PowerStorePLCControl()
        {
            InitializeComponent();
            dtpDateStart.Value = DateTime.Now;
            dtpDateEnd.Value = DateTime.Now;
        }

        public static void ShowData(Control ownerControl, ref PowerStorePLCParams powerStorePLCParams)
        {
            if (ownerControl == null || powerStorePLCParams == null)
                return;

            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_powerStorePLCControl);
            _powerStorePLCControl.Dock = DockStyle.Fill;
            _powerStorePLCControl.Init(ref powerStorePLCParams);
        }

        public void ShowData(ref PowerStorePLCParams powerStorePLCParams)
        {
            Init(ref powerStorePLCParams);
        }

        private void btnRead_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;
            
            // Once the request is out, the finally block must not call Complete, because that
            // would re-enable the buttons and unregister the callback before the reply arrives;
            // completion is then left to the callback or the timeout.
            bool async = false;

            try
            {
                Common.Log(string.Format("Чтение журнала нагрузки PLC, LineInfoTK16L={0}, AnswerTimeout={1}", _controller.LineInfoTK16L, 
                    _controller.AnswerTimeout));

                Common.SetEnabled(btnRead, false);
                Common.SetEnabled(btnExport, false);

                // Removing both rows and columns leaves the grid empty while waiting, and
                // ShowPowerStorePLC numbers its rows from the cleared table.
                _powerStorePLCParams.Data.Clear();
                _powerStorePLCParams.Data.Columns.Clear();
                Common.SetDataSource(this, _powerStorePLCParams, _powerStorePLCParams.Data, dataGridView);

                // Connects only when not already connected; a failed connect returns with async
                // still false, so the finally block calls Complete.
                if (!_controller.Connected && !_controller.Connect(true))
                    return;

                DevicePLCParams devicePLC = (DevicePLCParams)Common.GetParentParams(_powerStorePLCParams, ItemType.DevicePLC);
                if (devicePLC == null)
                    return;
                MeterPLCParams meterPLC = (MeterPLCParams)Common.GetParentParams(_powerStorePLCParams, ItemType.MeterPLC);
                if (meterPLC == null)
                    return;

                // The handler is set before the request is sent so an early reply still reaches
                // it; Complete sets it back to null.
                _controller.OnReadConsumerPowerPLCHnd = OnReadPowerStore;

                DateTime dateStart = dtpDateStart.Value;
                DateTime dateEnd = dtpDateEnd.Value;

                // Both bounds are passed by reference and may be adjusted here; the adjusted
                // values are the ones logged and sent.
                Common.SetDateRange(ref dateStart, ref dateEnd);

                MeterCommandParams[] CommandsList = new MeterCommandParams[1];
                CommandsList[0].MeterID = meterPLC.DeviceParams.Serial;
                CommandsList[0].StartDT = dateStart;
                CommandsList[0].EndDT = dateEnd;
                CommandsList[0].CommandIDList = null;

                Common.Log(string.Format("Чтение журнала нагрузки PLC, DeviceID={0}, SerialNumber={1}, DateStart={2}, DateEnd={3}",
                    devicePLC.DeviceParams.Id, meterPLC.DeviceParams.Serial, dateStart, dateEnd));

                // A false return means no reply will come, so the method logs, returns, and lets
                // the finally block call Complete.
                if (!_controller.ClientPLC.ReadConsumerPower(devicePLC.DeviceParams.Id.ToString(), true, 0, CommandsList))
                {
                    Common.LogError("Ошибка чтения журнала нагрузки PLC");
                    return;
                }
                
                // Arms the timeout only after the request was accepted.
                SetTimeout();
                async = true;
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение журнала нагрузки PLC", ex);
            }
            finally
            {
                if (!async)
                {
                    Complete();
                }
            }
        }
        
        private void btnExport_Click(object sender, EventArgs e)
        {
            HtmlTableExporter.MakeReport(_powerStorePLCParams, _powerStorePLCParams.Tooltip, dataGridView, dtpDateStart.Value, dtpDateEnd.Value);
        }

        /// <summary>
        /// Delegate type used to marshal the callback onto the UI thread through Invoke.
        /// </summary>
        private delegate void OnReadPowerStoreHandler(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerPowerManagementStore[] meterPowerList);
        private void OnReadPowerStore(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerPowerManagementStore[] meterPowerList)
        {
            // The reply may arrive on another thread. Invoke re-runs this method on the UI thread
            // and waits for it, and the return stops the original call from processing the data a
            // second time.
            if (InvokeRequired)
            {
                OnReadPowerStoreHandler d = OnReadPowerStore;
                Invoke(d, new object[] { exc, errorCode, overflow, meterPowerList });
                return;
            }

            try
            {
                Common.Log(string.Format("Завершение чтения журнала нагрузки PLC, Exception={0}, ErrorCode={1}, Overflow={2}, MeterPowerStoreList=({3})",
                    exc != null ? exc.Message : "", (int)errorCode, overflow, Quarerio.Energy.PLC.DM.Common.MeterPowerListToStr(meterPowerList)));

                // Stopping the timer first keeps a late tick from reporting "Нет ответа" after a
                // reply has arrived.
                tmTimeout.Enabled = false;

                if (exc != null)
                {
                    Common.ShowException("Чтение журнала нагрузки PLC", exc);
                    return;
                }

                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка чтения журнала нагрузки PLC, ErrorCode={0}", (int)errorCode));
                    Common.ShowError(string.Format("Ошибка чтения журнала нагрузки PLC.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }

                // Only the first entry is shown. With an empty list, meterPower stays null and
                // ShowPowerStorePLC takes its no-data branch.
                ConsumerPowerManagementStore meterPower = null;
                if (DataUtils.Length(meterPowerList) > 0)
                {
                    meterPower = meterPowerList[0];
                }

                MeterPLCParams meterPLC = (MeterPLCParams)Common.GetParentParams(_powerStorePLCParams, ItemType.MeterPLC);
                // A journal whose serial differs from the currently selected meter is discarded
                // with a warning; the finally block still calls Complete.
                if (meterPLC != null && meterPower != null && meterPLC.DeviceParams.Serial != meterPower.MeterSerial)
                {
                    Common.LogWarning(string.Format("Получен журнал нагрузки другого счетчика, Current={0}, Read={1}", meterPLC.DeviceParams.Serial, meterPower.MeterSerial));
                    return;
                }

                ShowPowerStorePLC(meterPower);

                Common.Log("Чтение журнала нагрузки PLC - ОК");
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение журнала нагрузки", ex);
            }
            finally
            {
                Complete();
            }
        }

        private void tmTimeout_Tick(object sender, EventArgs e)
        {
            // Disabled first so the tick fires once per request.
            this.tmTimeout.Enabled = false;

            // With no controller the tick only stops the timer.
            if (_controller == null)
                return;

            Common.ShowError("Нет ответа");
            Complete();
        }

        private void SetTimeout()
        {
            // Turning the timer off and back on restarts the countdown, so a new request gets the
            // full interval.
            this.tmTimeout.Enabled = false;

            this.tmTimeout.Interval = 1000;
            // Interval is in milliseconds. AnswerTimeout 5000 gives 6000, one second of margin
            // beyond the controller's own answer timeout.
            if (_controller != null)
                this.tmTimeout.Interval = _controller.AnswerTimeout + 1000;

            this.tmTimeout.Enabled = true;
        }

        private void ShowPowerStorePLC(ConsumerPowerManagementStore powerStoreData)
        {
            DataTable dataTable = _powerStorePLCParams.Data;

            // No data: existing rows are kept, and SetDataNotExist is applied only to an empty
            // table before rebinding.
            if (powerStoreData == null || powerStoreData.CommandsStore == null || powerStoreData.CommandsStore.Count == 0)
            {
                if (dataTable.Rows.Count == 0)
                    Common.SetDataNotExist(ref dataTable);

                Common.SetDataSource(this, _powerStorePLCParams, dataTable, dataGridView);

                return;
            }

            string name = "colNumber";
            DataColumn column = new DataColumn(name, typeof(int));
            column.Caption = "№";
            // Columns.Add throws on a duplicate name, so each column is added only when absent.
            if (dataTable.Columns.IndexOf(name) == -1)
                dataTable.Columns.Add(column);

            name = "colDate";
            column = new DataColumn(name, typeof(string));
            column.Caption = "Дата";
            if (dataTable.Columns.IndexOf(name) == -1)
                dataTable.Columns.Add(column);

            name = "colEvent";
            column = new DataColumn(name, typeof(string));
            column.Caption = "Событие";
            if (dataTable.Columns.IndexOf(name) == -1)
                dataTable.Columns.Add(column);

            name = "colState";
            column = new DataColumn(name, typeof(string));
            column.Caption = "Состояние";
            if (dataTable.Columns.IndexOf(name) == -1)
                dataTable.Columns.Add(column);

            name = "colDateDone";
            column = new DataColumn(name, typeof(string));
            column.Caption = "Дата выполнения";
            if (dataTable.Columns.IndexOf(name) == -1)
                dataTable.Columns.Add(column);

            name = "colIdent";
            column = new DataColumn(name, typeof(string));
            column.Caption = "Идентификатор";
            if (dataTable.Columns.IndexOf(name) == -1)
                dataTable.Columns.Add(column);

            name = "colInfo";
            column = new DataColumn(name, typeof(string));
            column.Caption = "Информация";
            if (dataTable.Columns.IndexOf(name) == -1)
                dataTable.Columns.Add(column);

            for (int i = 0; i < powerStoreData.CommandsStore.Count; i++)
            {
                DataRow row = dataTable.NewRow();
                // Numbering continues from the rows already present; after the clear in
                // btnRead_Click, three commands get numbers 1, 2 and 3.
                row["colNumber"] = dataTable.Rows.Count + 1;

                row["colDate"] = string.Format("{0:dd.MM.yyyy HH:mm:ss}", powerStoreData.CommandsStore[i].CmdDt);
                row["colEvent"] = SettingsAttribute.EnumToStr(powerStoreData.CommandsStore[i].CmdType);

                row["colState"] = SettingsAttribute.EnumToStr(powerStoreData.CommandsStore[i].Status);

                // The completion date stays empty while a command is InQuery or InProcess, and is
                // filled for every other status.
                row["colDateDone"] = "";
                if (powerStoreData.CommandsStore[i].Status != EConsumerMeterCommandStatus.InQuery &&
                    powerStoreData.CommandsStore[i].Status != EConsumerMeterCommandStatus.InProcess)
                {
                    row["colDateDone"] = string.Format("{0:dd.MM.yyyy HH:mm:ss}", powerStoreData.CommandsStore[i].DoneDt);
                }

                // Shown as uppercase hexadecimal, for example 255 becomes "FF".
                row["colIdent"] = powerStoreData.CommandsStore[i].ServerId.ToString("X");
                row["colInfo"] = powerStoreData.CommandsStore[i].GetInfo();

                dataTable.Rows.Add(row);
            }

            // Rebinding after the rows are added makes the grid show the new columns and rows.
            Common.SetDataSource(this, _powerStorePLCParams, dataTable, dataGridView);
        }

        private void Complete()
        {
            Common.SetEnabled(btnRead, true);
            Common.SetEnabled(btnExport, true);

            if (_controller != null)
            {
                _controller.OnReadConsumerPowerPLCHnd = null;

                // Disconnects only if still connected and nothing else is running on the client
                // manager, so other ongoing work is not cut off.
                if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
                    _controller.Disconnect();
            }
        }

        /// <summary>
        /// Every later read, export and callback goes through the params and controller stored
        /// here, so ShowData must run before the buttons are used.
        /// </summary>
        private void Init(ref PowerStorePLCParams powerStorePLCParams)
        {
            _powerStorePLCParams = powerStorePLCParams;
            _controller = Common.GetController(_powerStorePLCParams);

            Common.SetDataSource(this, _powerStorePLCParams, _powerStorePLCParams.Data, dataGridView);
        }
    }


    /// <summary>
    /// Holds the journal table that the control fills and the export reads; it is the object the
    /// control is bound to.
    /// </summary>
    [DataAttribute]
    [Serializable]
    [ExcludeObfuscation]
    public class PowerStorePLCParams : IParams
    {
        private bool _isParamsChange;
        /// <summary>
        /// The same table instance is cleared and refilled by the control rather than replaced.
        /// </summary>
        private DataTable _data = new DataTable();

        public PowerStorePLCParams()
        {
        }

        /// <summary>
        /// updateParams is not used. A local copy of this is made because this cannot be passed by
        /// ref.
        /// </summary>
        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            PowerStorePLCParams tempParams = this;
            PowerStorePLCControl.ShowData(ownerControl, ref tempParams);
        }

        public string Name
        {
            get { return "Журнал нагрузки"; }
        }

        public string Tooltip
        {
            get { return "Журнала управления нагрузкой потребителя"; }
        }
        
        /// <summary>
        /// Excluded from XML serialization, so the table is not written out with the params.
        /// </summary>
        [XmlIgnore]
        public DataTable Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// Plain stored flag; nothing in this class sets it.
        /// </summary>
        public bool IsParamsChange
        {
            get { return _isParamsChange; }
            set { _isParamsChange = value; }
        }
    }
}
