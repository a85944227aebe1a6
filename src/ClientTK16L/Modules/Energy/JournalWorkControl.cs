using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Threading;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using Quarerio.Energy.TkClient;
using Quarerio.Protocols.TK16LEnergy;
using Quarerio.Energy.Common;


namespace ClientTK16L.Modules.Energy
{
    public partial class JournalWorkControl : UserControl
    {
        #region Свойства *********************************************

        /// <summary>
        /// One static instance serves every JournalWorkParams shown through ShowData, so each call
        /// rebinds this same control to new params and controller.
        /// </summary>
        private static JournalWorkControl _journalWorkControl = new JournalWorkControl();

        ControllerBase _controller;
        JournalWorkParams _journalWorkParams = new JournalWorkParams();


        #endregion Свойства

        #region Методы ***********************************************

        public JournalWorkControl()
        {
            InitializeComponent();

            DateTime now = DateTime.Now;
            // The default range runs from midnight today to the current time.
            dtpDateStart.Value = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            dtpDateEnd.Value = now;
        }

        public static void ShowData(
            Control ownerControl, ref JournalWorkParams journalWorkParams)
        {
            // With a null owner or null params, nothing is shown or changed.
            if (ownerControl == null || journalWorkParams == null)
                return;

            // Clearing removes whatever the owner showed before. Adding the shared instance takes
            // it out of any previous parent, because a control has only one parent.
            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_journalWorkControl);

            _journalWorkControl.Dock = DockStyle.Fill;
            _journalWorkControl.Init(ref journalWorkParams);
        }

        #endregion Методы

        #region Обработка нажатия кнопок  - методы ***************************

        private void btnRead_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;

            string debugInfo = string.Format("LineInfoTK16L={0}, AnswerTimeout={1}",
                _controller.LineInfoTK16L, _controller.AnswerTimeout);
            // Set only once the request is accepted and the timeout is running. Until then, the
            // finally block re-enables btnRead on every early return or exception.
            bool complete = false;

            try
            {
                Common.SetEnabled(btnRead, false);
                Common.SetEnabled(button1_export, false);

                // Rows are cleared before columns, and the empty table is bound so the grid shows
                // nothing while the answer is awaited.
                _journalWorkParams.Data.Clear();
                _journalWorkParams.Data.Columns.Clear();
                Common.SetDataSource(this, _journalWorkParams, _journalWorkParams.Data, dataGridView);

                if (!_controller.Connected)
                    if (!_controller.Connect(true))
                        return;

                PointEnergyParams pointEnergyParams =
                    (PointEnergyParams)Common.GetParentParams(
                    _journalWorkParams, ItemType.PointEnergy);
                if (pointEnergyParams == null)
                    return;

                MeterEnergyParams meterParams =
                    (MeterEnergyParams)Common.GetParentParams(
                    _journalWorkParams, ItemType.MeterEnergy);
                if (meterParams == null)
                    return;

                // The handler is attached before GetLogBook, so it is already in place for an
                // answer that arrives as soon as the request is sent.
                _controller.OnJournalWorkHnd =
                    OnJournalWork;

                DateTime dateStart = dtpDateStart.Value;
                DateTime dateEnd = dtpDateEnd.Value;
                // Both bounds are passed by ref, and the log below records the values after this
                // call, not the raw picker values.
                Common.SetDateRange(ref dateStart, ref dateEnd);

                // 65535, the largest count the ushort parameter can carry.
                ushort maxCount = UInt16.MaxValue;

                Common.Log(string.Format("Чтение журнала работы, {0}, PountID={1}, " +
                    "SerialNumber={2}, DateStart={3}, DateEnd={4}, MaxCount={5}",
                    debugInfo, pointEnergyParams.ID, meterParams.SerialNumber, dateStart, dateEnd,
                    maxCount));

                if (!_controller.ClientEnergy.GetMeterSessionLogBook(meterParams.SerialNumber,
                    pointEnergyParams.ID, dateStart, dateEnd, maxCount))
                {
                    Common.LogError(string.Format("Ошибка чтения журнала работы, {0}",
                        debugInfo));
                    return;
                }

                // The timeout is armed only after the request was accepted. From here, either
                // OnJournalWork or tmTimeout_Tick ends the operation through Complete.
                SetTimeout();
                complete = true;
            }
            catch (Exception ex)
            {
                Common.ShowException(
                    string.Format("Чтение журнала работы, {0}", debugInfo), ex);
                // After an exception the connection is dropped here rather than in Complete, which
                // is never reached on this path.
                _controller.Disconnect();
            }
            finally
            {
                // Only btnRead is restored here. button1_export is re-enabled only by Complete, so
                // it stays disabled after a request that never started.
                if (!complete)
                {
                    Common.SetEnabled(btnRead, true);
                }
            }
        }

        private delegate void OnJournalWorkHandler(MeterSessionLogData LogData,
            ResultCode ResCode, ResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc);

        private void OnJournalWork(MeterSessionLogData LogData,
            ResultCode ResCode, ResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc)
        {
            // The answer can arrive on a non-UI thread. Invoke re-enters this method on the UI
            // thread and blocks the caller until it has run.
            if (InvokeRequired)
            {
                OnJournalWorkHandler method = OnJournalWork;
                Invoke(method, new object[] { LogData, ResCode, CmdCode, ProcessErr, exc });
            }
            else
            {
                // The timer is stopped first so the timeout cannot fire while the answer is being
                // handled.
                tmTimeout.Enabled = false;

                if (_controller == null)
                    return;

                string debugInfo = string.Format("LineInfoTK16L={0}, AnswerTimeout={1}",
                    _controller.LineInfoTK16L, _controller.AnswerTimeout);

                try
                {
                    if (exc != null)
                    {
                        Common.ShowException(
                            string.Format("Чтение журнала работы, {0}", debugInfo), exc);
                        return;
                    }

                    // All three codes must be ReadOk. Any other value reports an error and leaves
                    // the table empty.
                    if (ProcessErr != ErrorCode.OK || ResCode != ResultCode.OK ||
                        CmdCode != ResultCode.OK)
                    {
                        Common.LogError(string.Format("Ошибка чтения журнала работы, {0}, " +
                            "ErrorCode={1}, ResultCode={2}, CommandCode={3}", debugInfo,
                            ProcessErr, ResCode, CmdCode));
                        Common.ShowError(string.Format("Ошибка чтения журнала работы." +
                            "\r\n {0}", ErrorMessage.GetErrorMessage(ResCode, CmdCode, ProcessErr)));
                        return;
                    }

                    MeterEnergyParams meterParams =
                        (MeterEnergyParams)Common.GetParentParams(
                        _journalWorkParams, ItemType.MeterEnergy);
                    // A log whose serial differs from the selected meter is dropped without
                    // filling the table. Complete still runs from finally.
                    if (meterParams != null && LogData != null &&
                        meterParams.SerialNumber != LogData.MeterSerial)
                    {
                        Common.LogWarning(string.Format("Получен журнал работы другого счетчика, " +
                            "Current={0}, Read={1}",
                            meterParams.SerialNumber, LogData.MeterSerial));
                        return;
                    }

                    // A full log is only a warning, and the events received are still shown.
                    if (LogData != null && LogData.isLogFull)
                    {
                        Common.LogWarning(string.Format(
                            "Прочитаны не все события журнала работы", debugInfo));
                    }

                    ShowJournalWork(LogData);

                    int countValues = 0;
                    if (LogData != null && LogData.SessionLogContainer != null)
                        countValues = LogData.SessionLogContainer.Count;

                    Common.Log(string.Format("Чтение журнала работы - ОК, {0}, CountValues={1}",
                        debugInfo, countValues));
                }
                catch (Exception ex)
                {
                    Common.ShowException(
                        string.Format("Чтение журнала работы, {0}", debugInfo), ex);
                }
                finally
                {
                    // Runs on every path, including early returns, so the buttons are re-enabled
                    // and the handler is detached.
                    Complete();
                }
            }
        }

        private void tmTimeout_Tick(object sender, EventArgs e)
        {
            tmTimeout.Enabled = false;

            if (_controller == null)
                return;

            string debugInfo = string.Format("LineInfoTK16L={0}, AnswerTimeout={1}",
                _controller.LineInfoTK16L, _controller.AnswerTimeout);

            Common.ShowError(string.Format("Нет ответа, {0}", debugInfo));

            Complete();
        }

        private void SetTimeout()
        {
            // Disabling before re-enabling restarts the countdown from zero.
            tmTimeout.Enabled = false;
            tmTimeout.Interval = 1000;
            if (_controller != null)
            {
                // The interval is one second beyond the controller's answer timeout. For example,
                // an AnswerTimeout of 5000 gives 6000 ms; without a controller it stays at 1000.
                tmTimeout.Interval = _controller.AnswerTimeout + 1000;
            }
            tmTimeout.Enabled = true;
        }

        #endregion Обработка нажатия кнопок - методы

        #region Заполнение данных

        /// <summary>
        /// Columns are added only when missing, and rows are appended, never replaced. Numbering
        /// continues from the existing row count.
        /// </summary>
        void ShowJournalWork(MeterSessionLogData journalWork)
        {
            DataTable dataTable = _journalWorkParams.Data;

            if (journalWork != null && journalWork.SessionLogContainer != null &&
                journalWork.SessionLogContainer.Count > 0)
            {
                AddColumn(dataTable, "colNumber", typeof(Int32), "№");
                AddColumn(dataTable, "colData", typeof(string), "Дата");
                AddColumn(dataTable, "colEvent", typeof(string), "Событие");
                AddColumn(dataTable, "colResult", typeof(string), "Результат");
                AddColumn(dataTable, "colInfo", typeof(string), "Информация");

                for (int i = 0; i < journalWork.SessionLogContainer.Count; i++)
                {
                    EnergyMeterSessionEvent sessionEvent = journalWork.SessionLogContainer[i];
                    DataRow dataRow = dataTable.NewRow();
                    dataRow["colNumber"] = dataTable.Rows.Count + 1;
                    dataRow["colData"] = string.Format("{0:dd.MM.yyyy HH:mm:ss}", sessionEvent.evt_dt);
                    dataRow["colEvent"] = SettingsAttribute.EnumToStr(sessionEvent.evt_code);
                    dataRow["colResult"] = SettingsAttribute.EnumToStr(sessionEvent.evt_subcode);
                    dataRow["colInfo"] = sessionEvent.strParameter;
                    dataTable.Rows.Add(dataRow);
                }
            }
            else
            {
                // The no-data marker is set only when the table has no rows at all.
                if (dataTable.Rows.Count == 0)
                    Common.SetDataNotExist(ref dataTable);
            }

            Common.SetDataSource(this, _journalWorkParams, dataTable, dataGridView);
        }

        private static void AddColumn(DataTable dataTable, string columnName, Type type, string caption)
        {
            if (dataTable.Columns.IndexOf(columnName) != -1)
                return;
            DataColumn dataColumn = new DataColumn(columnName, type);
            dataColumn.Caption = caption;
            dataTable.Columns.Add(dataColumn);
        }

        /// <summary>
        /// Ends a read on both the answer and the timeout path. The handler is cleared so the
        /// controller no longer calls this control.
        /// </summary>
        void Complete()
        {
            Common.SetEnabled(btnRead, true);
            Common.SetEnabled(button1_export, true);

            if (_controller != null)
            {
                _controller.OnJournalWorkHnd = null;
                // The connection is dropped only if no other work is using it, so other operations
                // on the same controller are not cut off.
                if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
                    _controller.Disconnect();
            }
        }

        /// <summary>
        /// The controller is taken from the params. If none is found, btnRead_Click does nothing.
        /// </summary>
        void Init(ref JournalWorkParams journalWorkParams)
        {
            _journalWorkParams = journalWorkParams;
            _controller = Common.GetController(_journalWorkParams);
            Common.SetDataSource(this, _journalWorkParams, _journalWorkParams.Data, dataGridView);
        }

        #endregion Заполнение данных

        private void button1_export_Click(object sender, EventArgs e)
        {
            // Uses the current picker values, which may differ from the range actually read if
            // they were changed afterwards.
            HtmlTableExporter.MakeReport(_journalWorkParams, _journalWorkParams.Tooltip, dataGridView, dtpDateStart.Value, dtpDateEnd.Value);
        }
    }
}
