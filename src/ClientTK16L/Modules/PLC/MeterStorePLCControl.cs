/*
 * Reads the event log of one consumer meter over PLC for a chosen date range and shows it in a
 * read-only grid that can be exported as an HTML report. A single shared instance of the control
 * is used: ShowData places it in an owner control, and Init binds it to a params object and that
 * object's controller. The read button clears the table, connects if needed, registers
 * OnReadMeterStore as the controller's callback, sends the request and starts a timeout timer. The
 * reply callback and the timer tick are the two ways a read ends, and both call Complete, which
 * re-enables the buttons, detaches the callback and disconnects when the client is idle.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.DM.Protocol;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM;
using ClientTK16L;
using System.Xml.Serialization;

namespace ClientTK16L.Modules.PLC
{
    public class MeterStorePLCControl : UserControl
    {
        #region Fields ...

        /// <summary>
        /// Replaced by Init. Its Data table is the grid's data source, and each read clears both
        /// its rows and its columns.
        /// </summary>
        private MeterStorePLCParams _meterStorePLCParams = new MeterStorePLCParams();

        /// <summary>
        /// Set by Init and can stay null, so the handlers and Complete check it before use.
        /// </summary>
        private ControllerBase _controller;

        /// <summary>
        /// Created once when the type loads. The static ShowData always shows this same instance,
        /// and Init rebinds it to each new params object.
        /// </summary>
        private static MeterStorePLCControl _meterStorePLCControl = new MeterStorePLCControl();

        #endregion Fields

        #region Delegates

        /// <summary>
        /// Has the same signature as OnReadMeterStore, so that method can pass itself to
        /// Control.Invoke when it is called off the UI thread.
        /// </summary>
        private delegate void OnReadMeterStoreHandler(
            Quarerio.Public.Exceptions.TMy_Exception exc,
            Quarerio.Public.ErrorCode errorCode,
            bool overflow,
            ConsumerMeterEventBook[] meterEventList);
        #endregion Delegates

        #region Designer ...

        private IContainer components;

        private GroupBox gbxParams;

        private ImageList imageList;

        /// <summary>
        /// Armed by SetTimeout only after the request is sent. The reply callback stops it, and its
        /// Tick reports that no answer came.
        /// </summary>
        private Timer tmTimeout;

        private DataGridView dataGridView;
        private Panel panel1;
        private Button btnRead;
        private Label label2;
        private DateTimePicker dtpDateEnd;
        private Label label1;
        private DateTimePicker dtpDateStart;
        private Button btnExport;
        #endregion Designer

        #region Construction and destruction ...

        public MeterStorePLCControl()
        {
            InitializeComponent();

            // Both pickers default to the current moment. Common.SetDateRange adjusts the pair
            // before a request is built.
            dtpDateStart.Value = DateTime.Now;
            dtpDateEnd.Value = DateTime.Now;
        }

        #endregion Construction and destruction

        #region Methods...

        /// <summary>
        /// Does nothing when either argument is null. The owner's controls are cleared before the
        /// shared instance is added, so it becomes the owner's only child and fills it.
        /// </summary>
        public static void ShowData(Control ownerControl, ref MeterStorePLCParams meterStorePLCParams)
        {
            if (ownerControl == null || meterStorePLCParams == null)
            {
                return;
            }

            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_meterStorePLCControl);
            _meterStorePLCControl.Dock = DockStyle.Fill;
            _meterStorePLCControl.Init(ref meterStorePLCParams);
        }

        /// <summary>
        /// Rebinds this instance to new params without moving it to another parent.
        /// </summary>
        public void ShowData(ref MeterStorePLCParams meterStorePLCParams)
        {
            Init(ref meterStorePLCParams);
        }

        #endregion Methods

        #region Events handlers

        private void btnRead_Click(object sender, EventArgs e)
        {
            if (_controller == null)
            {
                return;
            }

            // Becomes true only after the request is sent and the timer is armed. On every early
            // return, failed send or exception, the finally block calls Complete so the buttons
            // are enabled again.
            bool bComplete = false;
            try
            {
                Common.Log(String.Format("Чтение журнала счетчика PLC, LineInfoTK16L={0}, AnswerTimeout={1}",
                    _controller.LineInfoTK16L,
                    _controller.AnswerTimeout));

                // Disabling both buttons stops a second read or an export while a reply is
                // pending. Complete turns them back on.
                Common.SetEnabled(btnRead, false);
                Common.SetEnabled(btnExport, false);
                // Clearing the columns as well makes ShowMeterStorePLC rebuild them, and rebinding
                // right away shows an empty grid while waiting.
                _meterStorePLCParams.Data.Clear();
                _meterStorePLCParams.Data.Columns.Clear();

                Common.SetDataSource(this, _meterStorePLCParams, _meterStorePLCParams.Data, dataGridView);

                // Connect is tried only when not already connected. If it fails, the method
                // returns and Complete runs.
                if (!_controller.Connected && !_controller.Connect(true))
                {
                    return;
                }

                // The device and meter are found by walking up the parents of this params item.
                // The device Id addresses the request, and the meter serial selects the meter.
                DevicePLCParams devicePLCParams = (DevicePLCParams) Common.GetParentParams(_meterStorePLCParams, ItemType.DevicePLC);
                if (devicePLCParams == null)
                {
                    return;
                }

                MeterPLCParams meterParams = (MeterPLCParams) Common.GetParentParams(_meterStorePLCParams, ItemType.MeterPLC);
                if (meterParams == null)
                {
                    return;
                }

                // The callback is set before the request is sent, so the reply is routed here.
                // Complete clears it again.
                _controller.OnReadConsumerEventPLCHnd = OnReadMeterStore;

                DateTime dateTimeStart = dtpDateStart.Value;
                DateTime dateTimeEnd = dtpDateEnd.Value;
                Common.SetDateRange(ref dateTimeStart, ref dateTimeEnd);

                // Only one meter is requested, identified by its serial, with the date range as
                // adjusted by SetDateRange.
                MeterParams[] meterParamsPLC = new MeterParams[1];
                meterParamsPLC[0] = new MeterParams();
                meterParamsPLC[0].MeterID = meterParams.DeviceParams.Serial;
                meterParamsPLC[0].StartDT = dateTimeStart;
                meterParamsPLC[0].EndDT = dateTimeEnd;

                Common.Log(String.Format("Чтение журнала счетчика PLC, DeviceID={0}, SerialNumber={1}, DateStart={2}, DateEnd={3}",
                    devicePLCParams.DeviceParams.Id, meterParams.DeviceParams.Serial, dateTimeStart, dateTimeEnd));

                bool bResult = _controller.ClientPLC.ReadConsumerEvent(
                    devicePLCParams.DeviceParams.Id.ToString(),
                    true,
                    0,
                    meterParamsPLC);
                // A false result means the request was not sent. No timer is armed and the finally
                // block calls Complete.
                if (!bResult)
                {
                    Common.LogError("Ошибка чтения журнала счетчика PLC");
                    return;
                }

                SetTimeout();
                bComplete = true;
            }
            catch (Exception exc)
            {
                Common.ShowException("Чтение журнала счетчика PLC", exc);
            }
            finally
            {
                if (!bComplete)
                {
                    Complete();
                }
            }
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            HtmlTableExporter.MakeReport(_meterStorePLCParams, _meterStorePLCParams.Tooltip, dataGridView,
                dtpDateStart.Value, dtpDateEnd.Value);
        }

        private void OnReadMeterStore(
            Quarerio.Public.Exceptions.TMy_Exception exc,
            Quarerio.Public.ErrorCode errorCode,
            bool overflow,
            ConsumerMeterEventBook[] meterEventList)
        {
            // When called from another thread, the method re-runs itself on the UI thread through
            // the synchronous Invoke and then returns. The rest of the body therefore always
            // touches the controls on the UI thread.
            if (InvokeRequired)
            {
                OnReadMeterStoreHandler delegateHandler = OnReadMeterStore;
                Invoke(delegateHandler, new object[] { exc, errorCode, overflow, meterEventList });
                return;
            }

            try
            {
                Common.Log(String.Format(
                    "Завершение чтения журнала счетчика PLC, Exception={0}, ErrorCode={1}, Overflow={2}, MeterMeterStoreList=({3})",
                    exc == null ? "" : exc.Message,
                    (int) errorCode,
                    overflow,
                    Quarerio.Energy.PLC.DM.Common.MeterEventListToStr(meterEventList)));

                // The timer is stopped first so that its Tick cannot report "no answer" after a
                // reply has arrived.
                tmTimeout.Enabled = false;

                if (exc != null)
                {
                    Common.ShowException("Чтение журнала счетчика PLC", exc);
                    return;
                }

                if (errorCode != Quarerio.Public.ErrorCode.OK)
                {
                    Common.LogError(String.Format("Ошибка чтения журнала счетчика PLC, ErrorCode={0}", (int) errorCode));
                    Common.ShowError(String.Format("Ошибка чтения журнала счетчика PLC.\r\n {0}",
                        ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }

                ConsumerMeterEventBook meterStoreDataPLC = null;
                // Only the first book in the list is shown. When the list has no entries, null is
                // passed on and ShowMeterStorePLC marks the table as having no data.
                if (DataUtils.Length(meterEventList) > 0)
                {
                    meterStoreDataPLC = meterEventList[0];
                }

                MeterPLCParams meterParams = (MeterPLCParams)Common.GetParentParams(_meterStorePLCParams, ItemType.MeterPLC);
                // A log whose serial differs from the currently selected meter is not shown. The
                // warning is logged and the table stays cleared.
                if (meterParams != null && meterStoreDataPLC != null && meterParams.DeviceParams.Serial != meterStoreDataPLC.MeterSerial)
                {
                    Common.LogWarning(String.Format("Получен журнал счетчика другого счетчика, Current={0}, Read={1}",
                    meterParams.DeviceParams.Serial, meterStoreDataPLC.MeterSerial));
                    return;
                }

                ShowMeterStorePLC(meterStoreDataPLC);
                Common.Log("Чтение журнала счетчика PLC - ОК");
            }
            catch (Exception e)
            {
                Common.ShowException("Чтение журнала счетчика", e);
            }
            finally
            {
                // This runs for every outcome, including the early returns and exceptions above,
                // so every reply ends the read.
                Complete();
            }
        }

        private void tmTimeout_Tick(object sender, EventArgs e)
        {
            // The timer is switched off so the tick fires only once per request.
            tmTimeout.Enabled = false;

            if (_controller == null)
            {
                return;
            }

            Common.ShowError("Нет ответа");
            Complete();
        }

        #endregion Events handlers

        #region Utility methods

        /// <summary>
        /// The interval is 1000 ms without a controller, otherwise AnswerTimeout + 1000. For
        /// example, an AnswerTimeout of 5000 gives 6000 ms. Disabling the timer before enabling it
        /// restarts the count.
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

        private void ShowMeterStorePLC(ConsumerMeterEventBook meterStoreData)
        {
            DataTable table = _meterStorePLCParams.Data;

            // With no events, the table is marked as having no data only if it has no rows, and it
            // is rebound either way.
            if (meterStoreData == null || meterStoreData.Event_array == null || meterStoreData.Event_array.Count == 0)
            {
                if (table.Rows.Count == 0)
                {
                    Common.SetDataNotExist(ref table);
                }

                Common.SetDataSource(this, _meterStorePLCParams, table, dataGridView);
                return;
            }

            string colName = "colNumber";
            DataColumn column = new DataColumn(colName, typeof(int));
            column.Caption = "№";
            // A column is added only if its name is absent, because DataColumnCollection.Add
            // throws on a duplicate name.
            if (table.Columns.IndexOf(colName) == -1)
            {
                table.Columns.Add(column);
            }

            colName = "colDate";
            column = new DataColumn(colName, typeof(DateTime));
            column.Caption = "Дата";
            if (table.Columns.IndexOf(colName) == -1)
            {
                table.Columns.Add(column);
            }

            colName = "colMeter";
            column = new DataColumn(colName, typeof(String));
            column.Caption = "Событие";
            if (table.Columns.IndexOf(colName) == -1)
            {
                table.Columns.Add(column);
            }

            for (int i = 0; i < meterStoreData.Event_array.Count; i++ )
            {
                DataRow row = table.NewRow();
                // Numbering continues from the rows already in the table. For example, a table
                // with 3 rows gives the next row the number 4.
                row["colNumber"] = table.Rows.Count + 1;
                row["colDate"] = meterStoreData.Event_array[i].eventDt;
                // The event code enum is turned into display text by SettingsAttribute.EnumToStr.
                row["colMeter"] = SettingsAttribute.EnumToStr(meterStoreData.Event_array[i].eventCode);
                table.Rows.Add(row);
            }

            Common.SetDataSource(this, _meterStorePLCParams, table, dataGridView);
        }

        private void Complete()
        {
            Common.SetEnabled(btnRead, true);
            Common.SetEnabled(btnExport, true);

            if (_controller != null)
            {
                _controller.OnReadConsumerEventPLCHnd = null;
                // The controller is disconnected only when it is connected and no other work is
                // running on it, so other operations that share the controller keep their
                // connection.
                if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
                {
                    _controller.Disconnect();
                }
            }
        }

        private void Init(ref MeterStorePLCParams meterStorePLCParams)
        {
            _meterStorePLCParams = meterStorePLCParams;
            _controller = Common.GetController(_meterStorePLCParams);
            // Binding at init shows any rows already in the params object's table.
            Common.SetDataSource(this, _meterStorePLCParams, _meterStorePLCParams.Data, dataGridView);
        }

        #endregion Utility methods

        #region Component Designer generated code


        protected override void Dispose(bool disposing)
        {
            // The components container holds the image list and the timeout timer, so disposing it
            // releases both.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a group box that fills the control. Inside it, a top panel holds the date pickers
        /// and the read and export buttons, and a read-only, full-row-select grid fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MeterStorePLCControl));
            this.gbxParams = new System.Windows.Forms.GroupBox();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnExport = new System.Windows.Forms.Button();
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
            this.gbxParams.Text = "Журнал событий счетчика потребителя";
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
            this.panel1.Controls.Add(this.btnExport);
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
            // btnExport
            // 
            this.btnExport.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnExport.ImageIndex = 1;
            this.btnExport.ImageList = this.imageList;
            this.btnExport.Location = new System.Drawing.Point(410, 20);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(75, 23);
            this.btnExport.TabIndex = 8;
            this.btnExport.Text = "Экспорт";
            this.btnExport.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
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
            // MeterStorePLCControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.gbxParams);
            this.Name = "MeterStorePLCControl";
            this.Size = new System.Drawing.Size(509, 205);
            this.gbxParams.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion Component Designer generated code
    }
}
