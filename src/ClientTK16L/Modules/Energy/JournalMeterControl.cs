/*
 * Reads one meter's event journal through a controller for a date range the user picks, shows the
 * events in a grid, and keeps the grid's table in a serializable params object.
 * JournalMeterParams.Show passes itself to the static ShowData, which docks a single shared
 * control into the owner and binds it through Init to that object's controller and DataTable. The
 * read button clears the table, connects if needed, finds the parent point and meter params,
 * registers OnJournalMeter as the answer callback, sends the request and starts the timeout timer.
 * The answer comes through OnJournalMeter, which moves onto the UI thread, or the timer fires
 * first; with a controller present both paths end in Complete, which re-enables the buttons, drops
 * the callback and may disconnect.
 */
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


namespace ClientTK16L.Modules.Energy
{
    public class JournalMeterControl : UserControl
    {
        #region Свойства *********************************************

        /// <summary>
        /// One instance serves every params object that is shown. ShowData adds it to each new
        /// owner, which takes it out of the previous one, so the date pickers keep their values
        /// between shows.
        /// </summary>
        private static JournalMeterControl _journalMeterControl = new JournalMeterControl();

        /// <summary>
        /// Set by Init from the bound params. It stays null until then, and the handlers below
        /// return early while it is null.
        /// </summary>
        ControllerBase _controller;
        /// <summary>
        /// Init replaces this object, and its Data table is the grid's data source.
        /// </summary>
        JournalMeterParams _journalMeterParams = new JournalMeterParams();

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox gbxParams;
        private System.Windows.Forms.ImageList imageList;
        /// <summary>
        /// Starts after a request is accepted and stops when the answer arrives. If it ticks first,
        /// the read counts as having had no reply.
        /// </summary>
        private System.Windows.Forms.Timer tmTimeout;
        private System.Windows.Forms.DataGridView dataGridView;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnRead;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DateTimePicker dtpDateEnd;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DateTimePicker dtpDateStart;
        private System.Windows.Forms.Button button1_export;

        #endregion Свойства

        #region Методы ***********************************************

        public JournalMeterControl()
        {
            InitializeComponent();

            // The default range runs from midnight today until the time the control was created.
            DateTime now = DateTime.Now;
            dtpDateStart.Value = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            dtpDateEnd.Value = now;
        }

        /// <summary>
        /// Does nothing if either argument is null. It empties the owner's controls, docks the
        /// shared instance to fill the owner, and then binds it. The ref argument is passed on but
        /// never reassigned here.
        /// </summary>
        public static void ShowData(
            Control ownerControl, ref JournalMeterParams journalMeterParams)
        {
            if (ownerControl == null || journalMeterParams == null)
                return;

            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_journalMeterControl);

            _journalMeterControl.Dock = DockStyle.Fill;
            _journalMeterControl.Init(ref journalMeterParams);
        }

        /// <summary>
        /// Binds this instance without changing its parent.
        /// </summary>
        public void ShowData(ref JournalMeterParams journalMeterParams)
        {
            Init(ref journalMeterParams);
        }
      
        #endregion Методы

        #region Обработка нажатия кнопок  - методы ***************************

        /// <summary>
        /// The complete flag becomes true only once the request is sent and the timer is started.
        /// On any early return or exception, finally re-enables only the read button. The export
        /// button is enabled again only by Complete.
        /// </summary>
        private void btnRead_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;

            string debugInfo = string.Format("LineInfoTK16L={0}, AnswerTimeout={1}",
                _controller.LineInfoTK16L, _controller.AnswerTimeout);
            bool complete = false;

            try
            {
                Common.SetEnabled(btnRead, false);
                Common.SetEnabled(button1_export, false);

                // Clearing both rows and columns lets ShowJournalMeter rebuild the schema.
                // Rebinding shows an empty grid while the answer is awaited.
                _journalMeterParams.Data.Clear();
                _journalMeterParams.Data.Columns.Clear();
                Common.SetDataSource(this, _journalMeterParams, _journalMeterParams.Data, dataGridView);

                // If connecting fails, the method returns with complete false, so the read button
                // becomes usable again.
                if (!_controller.Connected)
                    if (!_controller.Connect(true))
                        return;

                PointEnergyParams pointEnergyParams =
                    (PointEnergyParams)Common.GetParentParams(
                    _journalMeterParams, ItemType.PointEnergy);
                if (pointEnergyParams == null)
                    return;

                MeterEnergyParams meterParams =
                    (MeterEnergyParams)Common.GetParentParams(
                    _journalMeterParams, ItemType.MeterEnergy);
                if (meterParams == null)
                    return;

                // The callback is registered before GetLogBook so an answer that comes back
                // quickly still has a handler.
                _controller.OnJournalMeterHnd =
                    new ClientTK16L.ControllerBase.LogBookHandler(OnJournalMeter);

                DateTime dateStart = dtpDateStart.Value;
                DateTime dateEnd = dtpDateEnd.Value;
                // The range is passed by ref and may be adjusted, so the log entry and the request
                // both use the adjusted dates, not the picker values.
                Common.SetDateRange(ref dateStart, ref dateEnd);

                // 65535 is the largest value a ushort can hold, so the count is not limited below
                // the protocol's maximum.
                ushort maxCount = UInt16.MaxValue;

                Common.Log(string.Format("Чтение журнала счетчика, {0}, PountID={1}, " +
                    "SerialNumber={2}, DateStart={3}, DateEnd={4}, MaxCount={5}",
                    debugInfo, pointEnergyParams.ID, meterParams.SerialNumber, dateStart, dateEnd,
                    maxCount));

                // If the request is refused, the method logs it and returns without starting the
                // timer. The callback stays registered, and finally re-enables the read button.
                if (!_controller.ClientEnergy.GetLogBook(meterParams.SerialNumber,
                    pointEnergyParams.ID, dateStart, dateEnd, maxCount))
                {
                    Common.LogError(string.Format("Ошибка чтения журнала счетчика, {0}",
                        debugInfo));
                    return;
                }

                SetTimeout();
                complete = true;
            }
            catch (Exception ex)
            {
                Common.ShowException(
                    string.Format("Чтение журнала счетчика, {0}", debugInfo), ex);
                // Any exception while preparing or sending the request drops the connection.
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

        /// <summary>
        /// Matches OnJournalMeter so the method can pass itself to Control.Invoke.
        /// </summary>
        private delegate void OnJournalMeterHandler(EventLogData LogData,
            ResultCode ResCode, ResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc);

        private void OnJournalMeter(EventLogData LogData,
            ResultCode ResCode, ResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc)
        {
            // The answer can come from a thread other than the UI thread. Invoke runs this same
            // method again on the UI thread and waits for it to finish.
            if (InvokeRequired)
            {
                OnJournalMeterHandler method = OnJournalMeter;
                Invoke(method, new object[] { LogData, ResCode, CmdCode, ProcessErr, exc });
            }
            else
            {
                // The timer stops first so a pending tick cannot report a timeout or call Complete
                // a second time.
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
                            string.Format("Чтение журнала счетчика, {0}", debugInfo), exc);
                        return;
                    }

                    // The answer counts as failed if any of the three codes is not OK. The
                    // user-facing text is built from all three codes.
                    if (ProcessErr != ErrorCode.OK || ResCode != ResultCode.OK ||
                        CmdCode != ResultCode.OK)
                    {
                        Common.LogError(string.Format("Ошибка чтения журнала счетчика, {0}, " +
                            "ErrorCode={1}, ResultCode={2}, CommandCode={3}", debugInfo,
                            ProcessErr, ResCode, CmdCode));
                        Common.ShowError(string.Format("Ошибка чтения журнала счетчика." +
                            "\r\n {0}", ErrorMessage.GetErrorMessage(ResCode, CmdCode, ProcessErr)));
                        return;
                    }

                    MeterEnergyParams meterParams =
                        (MeterEnergyParams)Common.GetParentParams(
                        _journalMeterParams, ItemType.MeterEnergy);
                    // An answer for a different serial number is ignored without changing the
                    // grid. The check is skipped when either side is null.
                    if (meterParams != null && LogData != null &&
                        meterParams.SerialNumber != LogData.MeterSerial)
                    {
                        Common.LogWarning(string.Format("Получен журнала другого счетчика, " +
                            "Current={0}, Read={1}",
                            meterParams.SerialNumber, LogData.MeterSerial));
                        return;
                    }

                    // A full log only produces a warning. The events that were received are still
                    // shown.
                    if (LogData != null && LogData.isLogFull)
                    {
                        Common.LogWarning(string.Format(
                            "Прочитаны не все события журнала счетчика", debugInfo));
                    }

                    // A null LogData is handled inside ShowJournalMeter, which then falls back to
                    // the no-data marker.
                    ShowJournalMeter(LogData);

                    int countValues = 0;
                    if (LogData != null && LogData.EventLogContainer != null &&
                        LogData.EventLogContainer.Event_array != null)
                        countValues = LogData.EventLogContainer.Event_array.Count;

                    Common.Log(string.Format("Чтение журнала счетчика - ОК, {0}, CountValues={1}",
                        debugInfo, countValues));
                }
                catch (Exception ex)
                {
                    Common.ShowException(
                        string.Format("Чтение журнала счетчика, {0}", debugInfo), ex);
                }
                finally
                {
                    // Because it runs from finally, every exit inside the try block, including the
                    // early returns, ends the wait.
                    Complete();
                }
            }
        }

        private void tmTimeout_Tick(object sender, EventArgs e)
        {
            // Disabling the timer first makes each armed timeout fire once.
            tmTimeout.Enabled = false;

            if (_controller == null)
                return;

            string debugInfo = string.Format("LineInfoTK16L={0}, AnswerTimeout={1}",
                _controller.LineInfoTK16L, _controller.AnswerTimeout);

            Common.ShowError(string.Format("Нет ответа, {0}", debugInfo));

            Complete();
        }

        /// <summary>
        /// Disabling the timer before setting the interval restarts the countdown. With a
        /// controller, the wait is the answer timeout plus one second, so an AnswerTimeout of 5000
        /// gives 6000 ms. Without a controller, the wait stays at 1000 ms.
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

        #endregion Обработка нажатия кнопок - методы

        #region Заполнение данных

        /// <summary>
        /// Each of the four columns is added only if the table does not already have it, so calling
        /// this again keeps the schema and appends rows.
        /// </summary>
        void ShowJournalMeter(EventLogData journalMeter)
        {
            DataTable dataTable = _journalMeterParams.Data;

            if (journalMeter != null && journalMeter.EventLogContainer != null &&
                journalMeter.EventLogContainer.Event_array != null &&
                journalMeter.EventLogContainer.Event_array.Count > 0)
            {
                string columnName = "colNumber";
                DataColumn dataColumn = new DataColumn(columnName, typeof(Int32));
                dataColumn.Caption = "№";
                if (dataTable.Columns.IndexOf(columnName) == -1)
                    dataTable.Columns.Add(dataColumn);

                columnName = "colData";
                dataColumn = new DataColumn(columnName, typeof(string));
                dataColumn.Caption = "Дата";
                if (dataTable.Columns.IndexOf(columnName) == -1)
                    dataTable.Columns.Add(dataColumn);

                columnName = "colEvent";
                dataColumn = new DataColumn(columnName, typeof(string));
                dataColumn.Caption = "Событие";
                if (dataTable.Columns.IndexOf(columnName) == -1)
                    dataTable.Columns.Add(dataColumn);

                columnName = "colInfo";
                dataColumn = new DataColumn(columnName, typeof(string));
                dataColumn.Caption = "Информация";
                if (dataTable.Columns.IndexOf(columnName) == -1)
                    dataTable.Columns.Add(dataColumn);

                for (int i = 0; i < journalMeter.EventLogContainer.Event_array.Count; i++)
                {
                    DataRow dataRow = dataTable.NewRow();

                    // NewRow does not add the row to Rows until Rows.Add, so Count+1 numbers rows
                    // from 1. When rows already exist, numbering continues from them: with 3 rows,
                    // the next row gets 4.
                    dataRow["colNumber"] = dataTable.Rows.Count + 1;

                    dataRow["colData"] =
                        string.Format("{0:dd.MM.yyyy HH:mm:ss}",
                        journalMeter.EventLogContainer.Event_array[i].event_datetime);

                    // The event code is turned into display text by the shared enum-to-string
                    // helper. The info column passes the meter-specific code to the event's own
                    // conversion.
                    dataRow["colEvent"] = SettingsAttribute.EnumToStr(
                        journalMeter.EventLogContainer.Event_array[i].Event_code);

                    dataRow["colInfo"] =
                        journalMeter.EventLogContainer.Event_array[i].CodeToInfoString(
                        journalMeter.EventLogContainer.Event_array[i].MeterSpecificEventCode);

                    dataTable.Rows.Add(dataRow);
                }
            }
            else
            {
                // The no-data marker is set only when there are no events and the table has no
                // rows, so existing rows are not replaced.
                if (dataTable.Rows.Count == 0)
                    Common.SetDataNotExist(ref dataTable);
            }

            // Rebinding makes the grid pick up the new columns and rows.
            Common.SetDataSource(this, _journalMeterParams, dataTable, dataGridView);
        }

        /// <summary>
        /// Ends a read on every path that reaches it. It re-enables both buttons and removes the
        /// callback so later answers are not handled.
        /// </summary>
        void Complete()
        {
            Common.SetEnabled(btnRead, true);
            Common.SetEnabled(button1_export, true);

            if (_controller != null)
            {
                _controller.OnJournalMeterHnd = null;
                // The client disconnects only while connected and with no other work in progress,
                // so a shared connection that is busy with another request stays open.
                if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
                    _controller.Disconnect();
            }
        }

        /// <summary>
        /// The control is bound to this params object and its controller from here on. The grid
        /// shows whatever that object's table already holds.
        /// </summary>
        void Init(ref JournalMeterParams journalMeterParams)
        {
            _journalMeterParams = journalMeterParams;
            _controller = Common.GetController(_journalMeterParams);
            Common.SetDataSource(this, _journalMeterParams, _journalMeterParams.Data, dataGridView);
        }

        #endregion Заполнение данных

        private void button1_export_Click(object sender, EventArgs e)
        {
            // The report uses the grid contents and the raw picker values, not the range adjusted
            // when reading.
            HtmlTableExporter.MakeReport(_journalMeterParams, _journalMeterParams.Tooltip, dataGridView, dtpDateStart.Value, dtpDateEnd.Value);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JournalMeterControl));
            this.gbxParams = new System.Windows.Forms.GroupBox();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.panel1 = new System.Windows.Forms.Panel();
            this.button1_export = new System.Windows.Forms.Button();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.btnRead = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.dtpDateEnd = new System.Windows.Forms.DateTimePicker();
            this.label1 = new System.Windows.Forms.Label();
            this.dtpDateStart = new System.Windows.Forms.DateTimePicker();
            this.tmTimeout = new System.Windows.Forms.Timer(this.components);
            this.gbxParams.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbxParams
            // 
            this.gbxParams.Controls.Add(this.dataGridView);
            this.gbxParams.Controls.Add(this.panel1);
            this.gbxParams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbxParams.Location = new System.Drawing.Point(0, 0);
            this.gbxParams.Name = "gbxParams";
            this.gbxParams.Size = new System.Drawing.Size(509, 205);
            this.gbxParams.TabIndex = 0;
            this.gbxParams.TabStop = false;
            this.gbxParams.Text = "Журнал событий счетчика";
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView.Location = new System.Drawing.Point(3, 72);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.Size = new System.Drawing.Size(503, 130);
            this.dataGridView.TabIndex = 4;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.button1_export);
            this.panel1.Controls.Add(this.btnRead);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.dtpDateEnd);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.dtpDateStart);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(3, 16);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(503, 56);
            this.panel1.TabIndex = 3;
            // 
            // button1_export
            // 
            this.button1_export.Enabled = false;
            this.button1_export.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button1_export.ImageIndex = 1;
            this.button1_export.ImageList = this.imageList;
            this.button1_export.Location = new System.Drawing.Point(410, 20);
            this.button1_export.Name = "button1_export";
            this.button1_export.Size = new System.Drawing.Size(75, 23);
            this.button1_export.TabIndex = 7;
            this.button1_export.Text = "Экспорт";
            this.button1_export.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.button1_export.UseVisualStyleBackColor = true;
            this.button1_export.Click += new System.EventHandler(this.button1_export_Click);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Magenta;
            this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
            this.imageList.Images.SetKeyName(1, "html_export.ico");
            // 
            // btnRead
            // 
            this.btnRead.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRead.ImageIndex = 0;
            this.btnRead.ImageList = this.imageList;
            this.btnRead.Location = new System.Drawing.Point(312, 20);
            this.btnRead.Name = "btnRead";
            this.btnRead.Size = new System.Drawing.Size(75, 23);
            this.btnRead.TabIndex = 4;
            this.btnRead.Text = "Считать";
            this.btnRead.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnRead.UseVisualStyleBackColor = true;
            this.btnRead.Click += new System.EventHandler(this.btnRead_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(165, 5);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(81, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Конечная дата";
            // 
            // dtpDateEnd
            // 
            this.dtpDateEnd.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            this.dtpDateEnd.Location = new System.Drawing.Point(168, 21);
            this.dtpDateEnd.Name = "dtpDateEnd";
            this.dtpDateEnd.Size = new System.Drawing.Size(132, 20);
            this.dtpDateEnd.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Начальная дата";
            // 
            // dtpDateStart
            // 
            this.dtpDateStart.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            this.dtpDateStart.Location = new System.Drawing.Point(17, 21);
            this.dtpDateStart.Name = "dtpDateStart";
            this.dtpDateStart.Size = new System.Drawing.Size(132, 20);
            this.dtpDateStart.TabIndex = 0;
            // 
            // tmTimeout
            // 
            this.tmTimeout.Interval = 1000;
            this.tmTimeout.Tick += new System.EventHandler(this.tmTimeout_Tick);
            // 
            // JournalMeterControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.gbxParams);
            this.Name = "JournalMeterControl";
            this.Size = new System.Drawing.Size(509, 205);
            this.gbxParams.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }

    /// <summary>
    /// Holds the journal's display name, tooltip, change flag and result table for one tree item.
    /// Show opens it in the shared control.
    /// </summary>
    [DataAttribute]
    [ExcludeObfuscation]
    [Serializable]
    public class JournalMeterParams : IParams
    {
        bool _isParamsChange;
        /// <summary>
        /// Created with the object, so Data is never null unless something assigns null to it.
        /// </summary>
        DataTable _data = new DataTable();

        public JournalMeterParams()
        {
        }

        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            // A local is needed because ShowData takes the params by ref, and this cannot be
            // passed by ref in a class.
            JournalMeterParams journalMeterParams = this;
            JournalMeterControl.ShowData(ownerControl, ref journalMeterParams);
        }

        #region Реализация интерфейса IParams

        public string Name
        {
            get
            {
                return "Журнал счетчика";
            }
        }

        public string Tooltip
        {
            get
            {
                return "Журнал событий счетчика";
            }
        }

        [XmlIgnore]
        public DataTable Data
        {
            get
            {
                // The lock guards only reading and replacing the table reference, not access to
                // the table's rows or columns.
                lock (this)
                {
                    return _data;
                }
            }

            set
            {
                lock (this)
                {
                    _data = value;
                }
            }
        }

        /// <summary>
        /// A plain flag with no side effects. Nothing in this control sets or reads it.
        /// </summary>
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

        #endregion
    }
}
