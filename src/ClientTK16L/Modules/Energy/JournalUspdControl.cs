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
using System.Collections.Generic;
using Quarerio.TK_16L.Kernel;


namespace ClientTK16L.Modules.Energy
{
    public partial class JournalUspdControl : UserControl
    {
        #region Свойства *********************************************

        /// <summary>
        /// One static instance serves every JournalUspdParams shown through ShowData, so each call
        /// rebinds this same control to new params and controller.
        /// </summary>
        private static JournalUspdControl _journalUspdControl = new JournalUspdControl();

        ControllerBase _controller;
        JournalUspdParams _journalUspdParams = new JournalUspdParams();


        #endregion Свойства

        #region Методы ***********************************************

        public JournalUspdControl()
        {
            InitializeComponent();

            DateTime now = DateTime.Now;
            // The default range runs from midnight today to the current time.
            dtpDateStart.Value = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            dtpDateEnd.Value = now;
        }

        public static void ShowData(
            Control ownerControl, ref JournalUspdParams journalUspdParams)
        {
            // With a null owner or null params, nothing is shown or changed.
            if (ownerControl == null || journalUspdParams == null)
                return;

            // Clearing removes whatever the owner showed before. Adding the shared instance takes
            // it out of any previous parent, because a control has only one parent.
            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_journalUspdControl);

            _journalUspdControl.Dock = DockStyle.Fill;
            _journalUspdControl.Init(ref journalUspdParams);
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

                _journalUspdParams.Data.Clear();
                _journalUspdParams.Data.Columns.Clear();
                Common.SetDataSource(this, _journalUspdParams, _journalUspdParams.Data, dataGridView);

                if (!_controller.Connected)
                    if (!_controller.Connect(true))
                        return;

                // The handler is attached before the request, so an answer that arrives at once
                // already has its target.
                _controller.OnJournalUspdHnd = OnJournalUspd;

                DateTime dateStart = dtpDateStart.Value;
                DateTime dateEnd = dtpDateEnd.Value;
                Common.SetDateRange(ref dateStart, ref dateEnd);

                ushort maxCount = UInt16.MaxValue;

                Common.Log(string.Format("Чтение журнала УСПД, {0}, DateStart={1}, DateEnd={2}, MaxCount={3}",
                    debugInfo, dateStart, dateEnd, maxCount));

                if (!_controller.ClientEnergy.GetUspdLogBook(dateStart, dateEnd, maxCount))
                {
                    Common.LogError(string.Format("Ошибка чтения журнала УСПД, {0}", debugInfo));
                    return;
                }

                SetTimeout();
                complete = true;
            }
            catch (Exception ex)
            {
                Common.ShowException(string.Format("Чтение журнала УСПД, {0}", debugInfo), ex);
                _controller.Disconnect();
            }
            finally
            {
                if (!complete)
                {
                    Common.SetEnabled(btnRead, true);
                }
            }
        }

        private delegate void OnJournalUspdHandler(List<EventJournal> events, bool isNotFull,
            Quarerio.TK16L.ProtocolModule.ResultCode nullModuleResCode, ErrorCode processErr, TMy_Exception exc);

        private void OnJournalUspd(List<EventJournal> events, bool isNotFull,
            Quarerio.TK16L.ProtocolModule.ResultCode nullModuleResCode, ErrorCode processErr, TMy_Exception exc)
        {
            // The answer can arrive on a non-UI thread; Invoke re-enters on the UI thread.
            if (InvokeRequired)
            {
                OnJournalUspdHandler method = OnJournalUspd;
                Invoke(method, new object[] { events, isNotFull, nullModuleResCode, processErr, exc });
                return;
            }

            tmTimeout.Enabled = false;

            if (_controller == null)
                return;

            string debugInfo = string.Format("LineInfoTK16L={0}, AnswerTimeout={1}",
                _controller.LineInfoTK16L, _controller.AnswerTimeout);

            try
            {
                if (exc != null)
                {
                    Common.ShowException(string.Format("Чтение журнала УСПД, {0}", debugInfo), exc);
                    return;
                }

                if (processErr != ErrorCode.OK || nullModuleResCode != Quarerio.TK16L.ProtocolModule.ResultCode.OK)
                {
                    Common.LogError(string.Format("Ошибка чтения журнала УСПД, {0}, ErrorCode={1}, ResultCode={2}",
                        debugInfo, processErr, nullModuleResCode));
                    Common.ShowError(string.Format("Ошибка чтения журнала УСПД.\r\n {0}", ErrorMessage.GetErrorMessage(processErr)));
                    return;
                }

                // A journal that did not fit is only a warning; the events received are shown.
                if (isNotFull)
                {
                    Common.LogWarning("Прочитаны не все события журнала УСПД");
                }

                ShowJournalUspd(events);

                Common.Log(string.Format("Чтение журнала УСПД - ОК, {0}, CountValues={1}",
                    debugInfo, events != null ? events.Count : 0));
            }
            catch (Exception ex)
            {
                Common.ShowException(string.Format("Чтение журнала УСПД, {0}", debugInfo), ex);
            }
            finally
            {
                Complete();
            }
        }

        private void tmTimeout_Tick(object sender, EventArgs e)
        {
            tmTimeout.Enabled = false;

            if (_controller == null)
                return;

            Common.ShowError(string.Format("Нет ответа, LineInfoTK16L={0}, AnswerTimeout={1}",
                _controller.LineInfoTK16L, _controller.AnswerTimeout));

            Complete();
        }

        private void SetTimeout()
        {
            // Disabling before re-enabling restarts the countdown; one second over the answer
            // timeout.
            tmTimeout.Enabled = false;
            tmTimeout.Interval = _controller.AnswerTimeout + 1000;
            tmTimeout.Enabled = true;
        }

        #endregion Обработка нажатия кнопок - методы

        #region Заполнение данных

        /// <summary>
        /// Rows are appended with numbering continued from the rows already present.
        /// </summary>
        void ShowJournalUspd(List<EventJournal> events)
        {
            DataTable dataTable = _journalUspdParams.Data;

            if (events != null && events.Count > 0)
            {
                AddColumn(dataTable, "colNumber", typeof(Int32), "№");
                AddColumn(dataTable, "colData", typeof(string), "Дата");
                AddColumn(dataTable, "colEvent", typeof(string), "Событие");
                AddColumn(dataTable, "colInfo", typeof(string), "Информация");

                for (int i = 0; i < events.Count; i++)
                {
                    DataRow dataRow = dataTable.NewRow();
                    dataRow["colNumber"] = dataTable.Rows.Count + 1;
                    dataRow["colData"] = string.Format("{0:dd.MM.yyyy HH:mm:ss}", events[i].DateTime);
                    dataRow["colEvent"] = SettingsAttribute.EnumToStr(events[i].EventType);
                    dataRow["colInfo"] = events[i].DetailToStr();
                    dataTable.Rows.Add(dataRow);
                }
            }
            else
            {
                if (dataTable.Rows.Count == 0)
                    Common.SetDataNotExist(ref dataTable);
            }

            Common.SetDataSource(this, _journalUspdParams, dataTable, dataGridView);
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
        /// Ends a read on both the answer and the timeout path, detaching the handler.
        /// </summary>
        void Complete()
        {
            Common.SetEnabled(btnRead, true);
            Common.SetEnabled(button1_export, true);

            if (_controller != null)
            {
                _controller.OnJournalUspdHnd = null;
                if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
                    _controller.Disconnect();
            }
        }

        void Init(ref JournalUspdParams journalUspdParams)
        {
            _journalUspdParams = journalUspdParams;
            _controller = Common.GetController(_journalUspdParams);
            Common.SetDataSource(this, _journalUspdParams, _journalUspdParams.Data, dataGridView);
        }

        #endregion Заполнение данных

        /// <summary>
        /// Saves the table shown as an HTML report.
        /// </summary>
        private void button1_export_Click(object sender, EventArgs e)
        {
            HtmlTableExporter.MakeReport(_journalUspdParams, _journalUspdParams.Tooltip, dataGridView, dtpDateStart.Value, dtpDateEnd.Value);
        }
    }
}
