using System;
using ProtocolTK16L.DeviceTK16L;
using System.Data;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM.Protocol;
using Quarerio.Public.Exceptions;

namespace ClientTK16L.Modules.Energy
{
    public partial class TariffStoreControl : UserControl
    {
        #region Поля

        /// <summary>
        /// One instance is shared by every TariffStoreParams node, so only one journal panel
        /// exists at a time. Each Init swaps in the selected node's params and controller.
        /// </summary>
        private static TariffStoreControl _tariffStoreControl = new TariffStoreControl();
        private ControllerBase _controller = null;
        private TariffStoreParams _tariffStoreParams = new TariffStoreParams();

        #endregion Поля

        #region Конструктор

        public TariffStoreControl()
        {
            InitializeComponent();

            // Both pickers start at the current moment, so the first range is empty until the user
            // widens it.
            dtpDateStart.Value = DateTime.Now;
            dtpDateEnd.Value = DateTime.Now;
        }

        #endregion Конструктор

        #region Методы

        /// <summary>
        /// Clears the owner's controls and docks the shared panel in it. Does nothing when either
        /// argument is null.
        /// </summary>
        public static void ShowData(Control ownerControl, ref TariffStoreParams tariffStoreParams)
        {
            if (ownerControl == null || tariffStoreParams == null)
            {
                return;
            }
            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_tariffStoreControl);
            _tariffStoreControl.Dock = DockStyle.Fill;
            _tariffStoreControl.Init(ref tariffStoreParams);
        }

        /// <summary>
        /// The read is asynchronous. Success only means the request was sent; the buttons are
        /// re-enabled later by the reply handler or the timeout. Any early return or exception
        /// leaves success false, so finally calls Complete at once.
        /// </summary>
        private void btnRead_Click(object sender, EventArgs e)
        {
            if (_controller == null)
            {
                return;
            }

            bool success = false;
            try
            {
                Common.Log(string.Format("Чтение журнала тарифов, LineInfoTK16L={0}, AnswerTimeout={1}", _controller.LineInfoTK16L, _controller.AnswerTimeout));
                Common.SetEnabled(btnRead, false);
                Common.SetEnabled(btnExport, false);

                // Columns are dropped too and the grid is rebound, so the old journal is not shown
                // while the new one is pending.
                _tariffStoreParams.Data.Clear();
                _tariffStoreParams.Data.Columns.Clear();
                Common.SetDataSource(this, _tariffStoreParams, _tariffStoreParams.Data, dataGridView);

                if (!_controller.Connected && !_controller.Connect(true))
                {
                    return;
                }

                PointEnergyParams pointParams = (PointEnergyParams)Common.GetParentParams(_tariffStoreParams, ItemType.PointEnergy);
                if (pointParams == null)
                {
                    return;
                }

                MeterEnergyParams meterParams = (MeterEnergyParams)Common.GetParentParams(_tariffStoreParams, ItemType.MeterEnergy);
                if (meterParams == null)
                {
                    return;
                }

                // The handler must be attached before the request is sent so a fast reply is not
                // lost. Complete detaches it again.
                _controller.OnReadTariffStoreHnd = OnReadTariffStore;

                DateTime dateStart = dtpDateStart.Value;
                DateTime dateEnd = dtpDateEnd.Value;
                // May adjust both values by reference. The adjusted values are the ones sent and
                // logged.
                Common.SetDateRange(ref dateStart, ref dateEnd);

                MeterParams[] meterList = new MeterParams[1];
                meterList[0].MeterID = int.Parse(meterParams.SerialNumber);
                meterList[0].StartDT = dateStart;
                meterList[0].EndDT = dateEnd;

                Common.Log(string.Format("Чтение журнала тарифов, DeviceID={0}, SerialNumber={1}, DateStart={2}, DateEnd={3}",
                    pointParams.ID, meterParams.SerialNumber, dateStart, dateEnd));

                if (!_controller.ClientEnergy.ReadTariffStore(pointParams.ID, true, 0, meterList))
                {
                    Common.LogError("Ошибка чтения журнала тарифов");
                    return;
                }

                // Armed only after the request was accepted, so a rejected request never reports
                // "Нет ответа".
                SetTimeout();

                success = true;
            }
            catch (Exception exc)
            {
                Common.ShowException("Чтение журнала тарифов", exc);
            }
            finally
            {
                if (!success)
                {
                    Complete();
                }
            }
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            HtmlTableExporter.MakeReport(_tariffStoreParams, _tariffStoreParams.Tooltip, dataGridView, dtpDateStart.Value, dtpDateEnd.Value);
        }

        private delegate void OnReadTariffStoreHandler(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode, bool overflow, ConsumerMeterTariffStore[] meterTariffList);
        private void OnReadTariffStore(TMy_Exception exc, Quarerio.Public.ErrorCode errorCode, bool overflow, ConsumerMeterTariffStore[] meterTariffList)
        {
            // The reply can arrive on a non-UI thread. Invoke re-enters on the UI thread and waits
            // for it to finish.
            if (this.InvokeRequired)
            {
                OnReadTariffStoreHandler TempDelegate = new OnReadTariffStoreHandler(OnReadTariffStore);
                this.Invoke(TempDelegate, new object[] { exc, errorCode, overflow, meterTariffList });
                return;
            }
            try
            {
                Common.Log(string.Format("Завершение чтения журнала тарифов, Exception={0}, ErrorCode={1}, Overflow={2}, MeterTariffList=({3})",
                    exc != null ? exc.Message : "", (int)errorCode, overflow, Quarerio.Energy.PLC.DM.Common.MeterTariffListToStr(meterTariffList)));
                // Stopped first so the timeout does not fire once a reply has arrived.
                tmTimeout.Enabled = false;
                if (exc != null)
                {
                    Common.ShowException("Чтение журнала тарифов", exc);
                    return;
                }

                if (errorCode != Quarerio.Public.ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка чтения журнала тарифов, ErrorCode={0}", (int)errorCode));
                    Common.ShowError(string.Format("Ошибка чтения журнала тарифов.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }

                ConsumerMeterTariffStore tariffStoreData = null;
                // Only one meter was requested, so only the first entry is used.
                if (DataUtils.Length(meterTariffList) > 0)
                {
                    tariffStoreData = meterTariffList[0];
                }

                MeterEnergyParams meterParams = (MeterEnergyParams)Common.GetParentParams(_tariffStoreParams, ItemType.MeterEnergy);
                // A journal for a different serial is discarded and the grid stays cleared.
                // Complete still runs from finally.
                if (meterParams != null && tariffStoreData != null && meterParams.SerialNumber != tariffStoreData.MeterSerial.ToString())
                {
                    Common.LogWarning(string.Format("Получен журнал тарифов другого счетчика, Current={0}, Read={1}", meterParams.SerialNumber, tariffStoreData.MeterSerial));
                    return;
                }
                ShowTariffStore(tariffStoreData);

                Common.Log("Чтение журнала тарифов - ОК");
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение журнала тарифов", ex);
            }
            finally
            {
                Complete();
            }
        }

        /// <summary>
        /// One-shot: the timer disables itself on the first tick.
        /// </summary>
        private void tmTimeout_Tick(object sender, EventArgs e)
        {
            tmTimeout.Enabled = false;
            if (_controller == null)
            {
                return;
            }

            Common.ShowError("Нет ответа");
            Complete();
        }

        /// <summary>
        /// Allows one extra second over the controller's answer timeout, e.g. AnswerTimeout 5000
        /// gives 6000 ms. Without a controller it is 1000 ms.
        /// </summary>
        private void SetTimeout()
        {
            tmTimeout.Enabled = false;
            tmTimeout.Interval = 1000;
            if (_controller != null)
            {
                tmTimeout.Interval = _controller.AnswerTimeout + 1000;
            }
            tmTimeout.Enabled = true;
        }

        /// <summary>
        /// With no commands, a table that has no rows is passed to SetDataNotExist before it is
        /// rebound. Columns are added only when missing, because adding a duplicate name to a
        /// DataTable throws.
        /// </summary>
        private void ShowTariffStore(ConsumerMeterTariffStore tariffStoreData)
        {
            DataTable data = _tariffStoreParams.Data;

            if (tariffStoreData == null || tariffStoreData.CommandsStore == null || tariffStoreData.CommandsStore.Count == 0)
            {
                if (data.Rows.Count == 0)
                {
                    Common.SetDataNotExist(ref data);
                }

                Common.SetDataSource(this, _tariffStoreParams, data, dataGridView);
                return;
            }

            string columnName = "colNumber";
            DataColumn columnNumbered = new DataColumn(columnName, typeof(int));
            columnNumbered.Caption = "№";
            if (data.Columns.IndexOf(columnName) == -1)
                data.Columns.Add(columnNumbered);

            columnName = "colDate";
            DataColumn columnDateTime = new DataColumn(columnName, typeof(string));
            columnDateTime.Caption = "Дата";
            if (data.Columns.IndexOf(columnName) == -1)
                data.Columns.Add(columnDateTime);

            columnName = "colEvent";
            DataColumn columnEvent = new DataColumn(columnName, typeof(string));
            columnEvent.Caption = "Событие";
            if (data.Columns.IndexOf(columnName) == -1)
                data.Columns.Add(columnEvent);

            columnName = "colState";
            DataColumn colState = new DataColumn(columnName, typeof(string));
            colState.Caption = "Состояние";
            if (data.Columns.IndexOf(columnName) == -1)
                data.Columns.Add(colState);

            columnName = "colDateDone";
            DataColumn columnDateDone = new DataColumn(columnName, typeof(string));
            columnDateDone.Caption = "Дата выполнения";
            if (data.Columns.IndexOf(columnName) == -1)
                data.Columns.Add(columnDateDone);

            columnName = "colInfo";
            DataColumn columnInfo = new DataColumn(columnName, typeof(string));
            columnInfo.Caption = "Информация";
            if (data.Columns.IndexOf(columnName) == -1)
                data.Columns.Add(columnInfo);

            for (int i = 0; i < tariffStoreData.CommandsStore.Count; i++)
            {
                DataRow rowValue = data.NewRow();

                // Numbering is 1-based and continues from the rows already in the table.
                // btnRead_Click clears the table, so each read starts at 1.
                rowValue["colNumber"] = data.Rows.Count + 1;
                rowValue["colDate"] = string.Format("{0:dd.MM.yyyy HH:mm:ss}", tariffStoreData.CommandsStore[i].CmdDt);
                rowValue["colEvent"] = SettingsAttribute.EnumToStr(tariffStoreData.CommandsStore[i].CmdType);
                rowValue["colState"] = SettingsAttribute.EnumToStr(tariffStoreData.CommandsStore[i].Status);
                // Commands still queued or running have no completion time, so DoneDt is left out.
                if (tariffStoreData.CommandsStore[i].Status == EConsumerMeterCommandStatus.InQuery ||
                    tariffStoreData.CommandsStore[i].Status == EConsumerMeterCommandStatus.InProcess)
                {
                    rowValue["colDateDone"] = string.Empty;
                }
                else
                {
                    rowValue["colDateDone"] = string.Format("{0:dd.MM.yyyy HH:mm:ss}", tariffStoreData.CommandsStore[i].DoneDt);
                }
                
                rowValue["colInfo"] = tariffStoreData.CommandsStore[i].GetInfo();
                data.Rows.Add(rowValue);
            }

            Common.SetDataSource(this, _tariffStoreParams, data, dataGridView);
        }

        /// <summary>
        /// Runs after every read outcome. Detaching the handler makes later replies be ignored. The
        /// connection is closed only when no other work is using it.
        /// </summary>
        private void Complete()
        {
            Common.SetEnabled(btnRead, true);
            Common.SetEnabled(btnExport, true);

            if (_controller != null)
            {
                _controller.OnReadTariffStoreHnd = null;

                if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
                {
                    _controller.Disconnect();
                }
            }
        }

        /// <summary>
        /// Rebinding the node's own table brings back its last read results when the node is
        /// selected again.
        /// </summary>
        private void Init(ref TariffStoreParams tariffStoreParams)
        {
            _tariffStoreParams = tariffStoreParams;
            _controller = Common.GetController(_tariffStoreParams);

            Common.SetDataSource(this, _tariffStoreParams, _tariffStoreParams.Data, dataGridView);
        }
        #endregion Методы
    }
}
