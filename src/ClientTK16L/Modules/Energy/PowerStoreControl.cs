using System;
using ProtocolTK16L.DeviceTK16L;
using System.Data;
using System.Windows.Forms;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM.Protocol;

namespace ClientTK16L.Modules.Energy
{
    public partial class PowerStoreControl : UserControl
    {
        /// <summary>
        /// One shared instance serves every caller. ShowData re-targets it through Init each time,
        /// so its controller and params belong to the most recent call.
        /// </summary>
        private static PowerStoreControl _powerStoreControl = new PowerStoreControl();
        private ControllerBase _controller;
        private PowerStoreParams _powerStoreParams = new PowerStoreParams();

        public PowerStoreControl()
        {
            InitializeComponent();
            dtpDateStart.Value = DateTime.Now;
            dtpDateEnd.Value = DateTime.Now;
        }

        public static void ShowData(Control ownerControl, ref PowerStoreParams powerStoreParams)
        {
            if (ownerControl == null || powerStoreParams == null)
                return;

            // The owner's existing controls are removed, so this panel is its only child.
            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_powerStoreControl);
            _powerStoreControl.Dock = DockStyle.Fill;
            _powerStoreControl.Init(ref powerStoreParams);
        }

        private void btnRead_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;
            
            // Complete runs from finally only while this stays false; once the request has been
            // handed off, the reply handler or the timeout tick re-enables the buttons instead.
            // Every early return above leaves it false, so the buttons come back.
            bool async = false;

            try
            {
                Common.Log(string.Format("Чтение журнала нагрузки, LineInfoTK16L={0}, AnswerTimeout={1}", _controller.LineInfoTK16L, 
                    _controller.AnswerTimeout));

                Common.SetEnabled(btnRead, false);
                Common.SetEnabled(btnExport, false);

                // Rows and columns are cleared and rebound before the request, so stale results
                // are never shown beside a new reply.
                _powerStoreParams.Data.Clear();
                _powerStoreParams.Data.Columns.Clear();
                Common.SetDataSource(this, _powerStoreParams, _powerStoreParams.Data, dataGridView);

                if (!_controller.Connected && !_controller.Connect(true))
                    return;

                PointEnergyParams pointParams = (PointEnergyParams)Common.GetParentParams(_powerStoreParams, ItemType.PointEnergy);
                if (pointParams == null)
                    return;
                MeterEnergyParams meterParams = (MeterEnergyParams)Common.GetParentParams(_powerStoreParams, ItemType.MeterEnergy);
                if (meterParams == null)
                    return;

                // The handler is attached before the request is sent, so a fast reply finds it in
                // place. Complete detaches it again.
                _controller.OnReadConsumerPowerHnd = OnReadPowerStore;

                DateTime dateStart = dtpDateStart.Value;
                DateTime dateEnd = dtpDateEnd.Value;

                // SetDateRange may adjust both values by ref. The request and the log use the
                // adjusted range.
                Common.SetDateRange(ref dateStart, ref dateEnd);

                MeterCommandParams[] CommandsList = new MeterCommandParams[1];
                CommandsList[0].MeterID = int.Parse(meterParams.SerialNumber);
                CommandsList[0].StartDT = dateStart;
                CommandsList[0].EndDT = dateEnd;
                CommandsList[0].CommandIDList = null;

                Common.Log(string.Format("Чтение журнала нагрузки, DeviceID={0}, SerialNumber={1}, DateStart={2}, DateEnd={3}",
                    pointParams.ID, meterParams.SerialNumber, dateStart, dateEnd));

                if (!_controller.ClientEnergy.ReadConsumerPower(pointParams.ID, true, 0, CommandsList))
                {
                    Common.LogError("Ошибка чтения журнала нагрузки");
                    return;
                }
                
                // The timer is armed only after ReadConsumerPower accepted the request. A refused
                // request returns earlier and never starts it.
                SetTimeout();
                async = true;
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение журнала нагрузки", ex);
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
            HtmlTableExporter.MakeReport(_powerStoreParams, _powerStoreParams.Tooltip, dataGridView, dtpDateStart.Value, dtpDateEnd.Value);
        }

        private delegate void OnReadPowerStoreHandler(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerPowerManagementStore[] meterPowerList);
        private void OnReadPowerStore(TMy_Exception exc, ErrorCode errorCode, bool overflow, ConsumerPowerManagementStore[] meterPowerList)
        {
            // The reply can arrive off the UI thread. Invoke marshals it synchronously, and the
            // UI-thread call does the actual work.
            if (InvokeRequired)
            {
                OnReadPowerStoreHandler d = OnReadPowerStore;
                Invoke(d, new object[] { exc, errorCode, overflow, meterPowerList });
                return;
            }

            try
            {
                Common.Log(string.Format("Завершение чтения журнала нагрузки, Exception={0}, ErrorCode={1}, Overflow={2}, MeterPowerStoreList=({3})",
                    exc != null ? exc.Message : "", (int)errorCode, overflow, Quarerio.Energy.PLC.DM.Common.MeterPowerListToStr(meterPowerList)));

                // The timer is stopped first so that a tick arriving after the reply cannot show
                // "no answer" a second time.
                tmTimeout.Enabled = false;

                if (exc != null)
                {
                    Common.ShowException("Чтение журнала нагрузки", exc);
                    return;
                }

                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка чтения журнала нагрузки, ErrorCode={0}", (int)errorCode));
                    Common.ShowError(string.Format("Ошибка чтения журнала нагрузки.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }

                // Only the first store entry is shown. With no entries, meterPower stays null and
                // the table is marked as having no data.
                ConsumerPowerManagementStore meterPower = null;
                if (DataUtils.Length(meterPowerList) > 0)
                {
                    meterPower = meterPowerList[0];
                }

                MeterEnergyParams meterParams = (MeterEnergyParams)Common.GetParentParams(_powerStoreParams, ItemType.MeterEnergy);
                // A log for a different meter serial is dropped. The grid keeps the empty table
                // cleared in btnRead_Click, and Complete still runs from finally.
                if (meterParams != null && meterPower != null && meterParams.SerialNumber != meterPower.MeterSerial.ToString())
                {
                    Common.LogWarning(string.Format("Получен журнал нагрузки другого счетчика, Current={0}, Read={1}", meterParams.SerialNumber, meterPower.MeterSerial));
                    return;
                }

                ShowPowerStore(meterPower);

                Common.Log("Чтение журнала нагрузки - ОК");
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение журнала нагрузки", ex);
            }
            finally
            {
                // This runs on every path, including the early returns for an exception, an error
                // code or a foreign serial.
                Complete();
            }
        }

        private void tmTimeout_Tick(object sender, EventArgs e)
        {
            this.tmTimeout.Enabled = false;

            if (_controller == null)
                return;

            Common.ShowError("Нет ответа");
            Complete();
        }

        private void SetTimeout()
        {
            this.tmTimeout.Enabled = false;

            // Timer.Interval is in milliseconds, so the reply gets one extra second beyond
            // AnswerTimeout. For example, 5000 gives 6000. Without a controller the interval stays
            // at 1000.
            this.tmTimeout.Interval = 1000;
            if (_controller != null)
                this.tmTimeout.Interval = _controller.AnswerTimeout + 1000;

            this.tmTimeout.Enabled = true;
        }

        private void ShowPowerStore(ConsumerPowerManagementStore powerStoreData)
        {
            DataTable dataTable = _powerStoreParams.Data;

            if (powerStoreData == null || powerStoreData.CommandsStore == null || powerStoreData.CommandsStore.Count == 0)
            {
                // The no-data marker is set only on an empty table, so existing rows are never
                // replaced by it.
                if (dataTable.Rows.Count == 0)
                    Common.SetDataNotExist(ref dataTable);

                Common.SetDataSource(this, _powerStoreParams, dataTable, dataGridView);

                return;
            }

            // Columns are added only when absent, because adding a second column with the same
            // name throws.
            string name = "colNumber";
            DataColumn column = new DataColumn(name, typeof(int));
            column.Caption = "№";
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
                // Numbering is 1-based and continues from rows already in the table.
                row["colNumber"] = dataTable.Rows.Count + 1;

                row["colDate"] = string.Format("{0:dd.MM.yyyy HH:mm:ss}", powerStoreData.CommandsStore[i].CmdDt);
                row["colEvent"] = SettingsAttribute.EnumToStr(powerStoreData.CommandsStore[i].CmdType);

                row["colState"] = SettingsAttribute.EnumToStr(powerStoreData.CommandsStore[i].Status);

                row["colDateDone"] = "";
                // Commands still queued or in process have no completion date and get an empty
                // cell.
                if (powerStoreData.CommandsStore[i].Status != EConsumerMeterCommandStatus.InQuery &&
                    powerStoreData.CommandsStore[i].Status != EConsumerMeterCommandStatus.InProcess)
                {
                    row["colDateDone"] = string.Format("{0:dd.MM.yyyy HH:mm:ss}", powerStoreData.CommandsStore[i].DoneDt);
                }

                // ServerId is shown as uppercase hex; 255 becomes "FF".
                row["colIdent"] = powerStoreData.CommandsStore[i].ServerId.ToString("X");
                row["colInfo"] = powerStoreData.CommandsStore[i].GetInfo();

                dataTable.Rows.Add(row);
            }

            Common.SetDataSource(this, _powerStoreParams, dataTable, dataGridView);
        }

        private void Complete()
        {
            Common.SetEnabled(btnRead, true);
            Common.SetEnabled(btnExport, true);

            if (_controller != null)
            {
                _controller.OnReadConsumerPowerHnd = null;

                // The connection is closed only when the client manager has no other work running,
                // so other pending operations keep it.
                if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
                    _controller.Disconnect();
            }
        }

        private void Init(ref PowerStoreParams powerStoreParams)
        {
            // The params are taken as given, and the grid is rebound to their Data.
            _powerStoreParams = powerStoreParams;
            _controller = Common.GetController(_powerStoreParams);

            Common.SetDataSource(this, _powerStoreParams, _powerStoreParams.Data, dataGridView);
        }
    }
}
