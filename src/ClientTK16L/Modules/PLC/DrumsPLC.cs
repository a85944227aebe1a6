/*
 * Reads a PLC meter's drum readings for a chosen date range and shows them in a grid, with HTML
 * export of the result. DrumsPLCParams.Show hands itself to the static ShowData, which docks one
 * shared control into the owner; Init then binds that control to the params' DataTable and to the
 * controller found for them. The read button disables both buttons, clears the table, connects,
 * sends a one-meter request and starts a timeout timer. The answer arrives through OnReadDrums,
 * which is moved onto the UI thread, checked for errors and serial mismatch, and turned into rows
 * by ShowDrumsPLC. Complete re-enables the buttons, unhooks the callback and may disconnect; it
 * runs on every early failure, after every answer, and on timeout.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using Quarerio.Energy.Common;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM;
using Quarerio.Energy.PLC.DM.Protocol;

namespace ClientTK16L.Modules.PLC
{
    /// <summary>
    /// Просмотр барабанов счетчика PLC
    /// </summary>
    public class DrumsPLCControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// One shared instance serves every params object: ShowData moves it into each new owner
        /// and Init rebinds it, so only the params shown last are active.
        /// </summary>
        private static DrumsPLCControl _drumsPLCControl = new DrumsPLCControl();

        /// <summary>
        /// Set by Init from the params; null before the first Init, which is why the click, timer
        /// and Complete paths check it.
        /// </summary>
        private ControllerBase _controller;
        private DrumsPLCParams _drumsPLCParams = new DrumsPLCParams();

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox gbxParams;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Timer tmTimeout;
        private System.Windows.Forms.DataGridView dataGridView;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btnRead;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.DateTimePicker dtpDateEnd;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DateTimePicker dtpDateStart;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.CheckBox checkBoxAutoReadOnly;

        public DrumsPLCControl()
        {
            InitializeComponent();
		    this.dtpDateStart.Value = DateTime.Now;
		    this.dtpDateEnd.Value = DateTime.Now;
        }

        /// <summary>
        /// Clears everything already in the owner before adding the shared control; a null owner or
        /// null params leaves the owner untouched.
        /// </summary>
        public static void ShowData(System.Windows.Forms.Control ownerControl, ref DrumsPLCParams drumsPLCParams)
        {
            if (ownerControl == null || drumsPLCParams == null)
                return;

            //Пользовательский контрол
            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_drumsPLCControl);
            _drumsPLCControl.Dock = System.Windows.Forms.DockStyle.Fill;

            _drumsPLCControl.Init(ref drumsPLCParams);
        }
        public void ShowData(ref DrumsPLCParams drumsPLCParams)
        {
            Init(ref drumsPLCParams);
            if (Common.IgnoreVersionOnReadOnlyAutoReads || _controller.ProtocolBinVersion >= 312)
                checkBoxAutoReadOnly.Enabled = true;
            else
                checkBoxAutoReadOnly.Enabled = false;
        }
        /// <summary>
        /// result becomes true only after the request is sent and the timer is armed, so every
        /// early return or exception before that reaches Complete in finally and re-enables the
        /// buttons; on success Complete waits for OnReadDrums or the timeout.
        /// </summary>
        private void btnRead_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;

            bool result = false;
            try
            {
                Common.Log(String.Format("Чтение показаний барабанов счетчика PLC, LineInfoTK16L={0}, AnswerTimeout={1}",
                    _controller.LineInfoTK16L, _controller.AnswerTimeout));

                //Запрет управления
                Common.SetEnabled(btnRead, false);
                Common.SetEnabled(btnExport, false);

                // Rows and columns are both dropped so channel columns from an earlier read do not
                // remain; ShowDrumsPLC rebuilds them.
                _drumsPLCParams.Data.Clear();
                _drumsPLCParams.Data.Columns.Clear();
                Common.SetDataSource(this, _drumsPLCParams, _drumsPLCParams.Data, dataGridView);

                //Подключение
                if (!_controller.Connected && !_controller.Connect(true))
                    return;

                // The device and meter params are found among the parents of these params: the
                // device Id goes into the request as a string, and the meter serial becomes the
                // MeterID.
                DevicePLCParams devicePLCParams = (DevicePLCParams)Common.GetParentParams(_drumsPLCParams, ItemType.DevicePLC);
                if (devicePLCParams == null)
                    return;

                MeterPLCParams meterPLCParams = (MeterPLCParams)Common.GetParentParams(_drumsPLCParams, ItemType.MeterPLC);
                if (meterPLCParams == null)
                    return;

                // The handler is attached before the request is sent so the answer has somewhere
                // to go; Complete sets it back to null.
                _controller.OnReadDrumsPLCHnd = new ControllerBase.OnReadDrumsPLCHandler(OnReadDrums);
                DateTime dateStart = this.dtpDateStart.Value;
                DateTime dateEnd = this.dtpDateEnd.Value;
                // Both dates are passed by ref, so the values after SetDateRange, not the raw
                // picker values, are the ones sent and logged.
                Common.SetDateRange(ref dateStart, ref dateEnd);

                Quarerio.Energy.PLC.DM.Protocol.MeterParams[] meterParamsList = new Quarerio.Energy.PLC.DM.Protocol.MeterParams[1];
                Quarerio.Energy.PLC.DM.Protocol.MeterParams meterParams = new Quarerio.Energy.PLC.DM.Protocol.MeterParams();
                meterParams.MeterID = meterPLCParams.DeviceParams.Serial;
                meterParams.StartDT = dateStart;
                meterParams.EndDT = dateEnd;
                meterParamsList[0] = meterParams;

                Common.Log(String.Format("Чтение барабанов PLC, DeviceID={0}, SerialNumber={1}, DateStart={2}, DateEnd={3}",
                    devicePLCParams.DeviceParams.Id, meterPLCParams.DeviceParams.Serial, dateStart, dateEnd));


                // The checkbox picks ReadDrums; when unchecked, ReadAllDrums is called with the
                // same arguments.
                if (checkBoxAutoReadOnly.Checked)
                {
                    if (_controller.ClientPLC.ReadDrums(devicePLCParams.DeviceParams.Id.ToString(), true, 0, meterParamsList) == false)
                    {
                        Common.LogError("Ошибка чтения барабанов PLC");
                        return;
                    }
                }
                else
                {
                 if (_controller.ClientPLC.ReadAllDrums(devicePLCParams.DeviceParams.Id.ToString(), true, 0, meterParamsList) == false)
                    {
                        Common.LogError("Ошибка чтения всех барабанов PLC");
                        return;
                    }
                }

                // The timer is armed only after the request is accepted; if no answer arrives
                // within its interval, tmTimeout_Tick reports it.
                SetTimeout();
                result = true;
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение барабанов PLC", ex);
            }
            finally
            {
                if (!result)
                    Complete();
            }
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            HtmlTableExporter.MakeReport(_drumsPLCParams, _drumsPLCParams.Tooltip, dataGridView,
                this.dtpDateStart.Value, this.dtpDateEnd.Value);
        }

        /// <summary>
        /// Has the same signature as OnReadDrums so the callback can be passed to Control.Invoke.
        /// </summary>
        private delegate void OnReadDrumsHandler(TMy_Exception exc, ErrorCode errorCode,
            Boolean overflow, ConsumerMeterDrumsContainer[] meterDrumsList);
        /// <summary>
        /// When called off the UI thread it calls itself again through Invoke, which blocks until
        /// the UI-thread run ends, and then returns; the UI-thread run always ends in Complete.
        /// </summary>
        private void OnReadDrums(TMy_Exception exc, ErrorCode errorCode, Boolean overflow, ConsumerMeterDrumsContainer[] meterDrumsList)
        {
            if (this.InvokeRequired)
            {
                OnReadDrumsHandler d = new OnReadDrumsHandler(OnReadDrums);
                this.Invoke(d, new object[] {exc, errorCode, overflow, meterDrumsList });
                return;
            }

            try
            {
                Common.Log(String.Format("Завершение чтения барабанов PLC, Exception={0}, ErrorCode={1}, Overflow={2}, MeterDrumsList=({3})",
                    (exc != null) ? exc.Message : "", (int)errorCode, overflow, Quarerio.Energy.PLC.DM.Common.MeterDrumsListToStr(meterDrumsList)));

                // The timer is stopped first so a later tick cannot report a timeout and call
                // Complete again for a read that has already answered.
                tmTimeout.Enabled = false;
                if (exc != null)
                {
                    Common.ShowException("Чтение барабанов PLC", exc);
                    return;
                }
                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(String.Format("Ошибка чтения барабанов PLC, ErrorCode={0}", (int)errorCode));

                    Common.ShowError(String.Format("Ошибка чтения барабанов PLC.\r\n {0}",
                        ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }

                // Only the first container is used; when DataUtils.Length reports zero, meterDrums
                // stays null and ShowDrumsPLC shows the no-data state.
                ConsumerMeterDrumsContainer meterDrums = null;
                if (DataUtils.Length(meterDrumsList) > 0)
                    meterDrums = meterDrumsList[0];

                MeterPLCParams meterPLCParams = (MeterPLCParams)Common.GetParentParams(_drumsPLCParams, ItemType.MeterPLC);
                // An answer for a different serial is logged and dropped without touching the
                // grid, and finally still calls Complete; when the meter params are not found, the
                // check is skipped.
                if (meterPLCParams != null && meterDrums != null && meterPLCParams.DeviceParams.Serial != meterDrums.MeterSerial)
                {
                    Common.LogWarning(String.Format("Получены барабаны другого счетчика, Current={0}, Read={1}",
                        meterPLCParams.DeviceParams.Serial, meterDrums.MeterSerial));
                    return;
                }

                ShowDrumsPLC(meterDrums);

                Common.Log("Чтение барабанов PLC - ОК");
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение барабанов", ex);
            }
            finally
            {
                Complete();
            }
        }

        /// <summary>
        /// Stops the timer so it fires only once, then shows "no answer" and calls Complete, which
        /// also detaches the read handler.
        /// </summary>
        private void tmTimeout_Tick(object sender, EventArgs e)
        {
            tmTimeout.Enabled = false;
            if (_controller == null)
                return;

            Common.ShowError("Нет ответа");
            Complete();
        }
        /// <summary>
        /// The interval is the controller's AnswerTimeout plus 1000; for example, 5000 gives 6000.
        /// Without a controller it stays at 1000.
        /// </summary>
        private void SetTimeout()
        {
            tmTimeout.Enabled = false;
            tmTimeout.Interval = 1000;

            if (_controller != null)
                tmTimeout.Interval = _controller.AnswerTimeout + 1000;

            tmTimeout.Enabled = true;
        }

        /// <summary>
        /// Adds columns first and rows second. With no drums, an empty table is marked by
        /// SetDataNotExist and bound to the grid anyway.
        /// </summary>
        private void ShowDrumsPLC(ConsumerMeterDrumsContainer drumsData)
        {
            DataTable dataTable = _drumsPLCParams.Data;
            if (drumsData == null || drumsData.DrumsArray == null || drumsData.DrumsArray.Count == 0)
            {
                if (dataTable.Rows.Count == 0)
                    Common.SetDataNotExist(ref dataTable);

                Common.SetDataSource(this, _drumsPLCParams, dataTable, dataGridView);
                return;
            }


            // Sorts the drums in place by DateCheck, oldest first, so the row numbers follow time
            // order.
            drumsData.DrumsArray.Sort((d1, d2) =>
            {
                return d1.DateCheck.CompareTo(d2.DateCheck);
            });

            // The fixed number and date columns are added only when absent, so repeated calls do
            // not add them twice.
            string colName = "colNumber";
            DataColumn dtColumn = new DataColumn(colName, typeof(Int32));
            dtColumn.Caption = "№";
            if (dataTable.Columns.IndexOf(colName) == -1)
                dataTable.Columns.Add(dtColumn);

            colName = "colDate";
            dtColumn = new DataColumn(colName, typeof(string));
            dtColumn.Caption = "Дата";
            if (dataTable.Columns.IndexOf(colName) == -1)
                dataTable.Columns.Add(dtColumn);

            // Adds one column per channel type seen in any drum, named from the enum's number; for
            // example, type 3 gives "colChannel3". A column is built for every occurrence but
            // added only once, so the first drum carrying a type sets its caption and divider.
            foreach (ConsumerMeterDrum drum in drumsData.DrumsArray)
            {
                if (drum.DataByChannels == null)
                    continue;
                for (int i = 0; i < drum.DataByChannels.Count; i++)
                {
                    enum_Energy_Meter_ChannelType chType = drum.DataByChannels[i].DrumChType;

                    colName = String.Format("colChannel{0}", (int)chType);
                    dtColumn = new DataColumn(colName, typeof(string));

                    string caption = String.Empty;
                    int divider = 1;
                    Common.GetChannelParams(chType, out caption, out divider);
                    dtColumn.Caption = caption;
                    // The divider is stored on the column so the row loop can read it back by
                    // column name.
                    dtColumn.ExtendedProperties["divider"] = divider;

                    if (dataTable.Columns.IndexOf(colName) == -1)
                        dataTable.Columns.Add(dtColumn);
                }
            }

            // Numbering is Rows.Count + 1, which starts at 1 and stays gapless because drums
            // without channel data get no row.
            for (int i = 0; i < drumsData.DrumsArray.Count; i++)
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["colNumber"] = dataTable.Rows.Count + 1;

                DateTime date = drumsData.DrumsArray[i].DateCheck;

                dataRow["colDate"] = String.Format("{0:dd.MM.yyyy HH:mm:ss}", date);

                if (drumsData.DrumsArray[i].DataByChannels != null)
                {
                    for (int j = 0; j < drumsData.DrumsArray[i].DataByChannels.Count; j++)
                    {
                        enum_Energy_Meter_ChannelType chType = drumsData.DrumsArray[i].DataByChannels[j].DrumChType;
                        colName = String.Format("colChannel{0}", (int)chType);

                        int divider = 1;
                        // A column with no stored divider falls back to 1.
                        if (dataTable.Columns[colName].ExtendedProperties["divider"] != null)
                        {
                            divider = (int)dataTable.Columns[colName].ExtendedProperties["divider"];
                        }


                        // DrumValue is divided by the column divider before conversion, and the
                        // result is stored as text formatted by double.ToString in the current
                        // culture.
                        double value = Convert.ToDouble(drumsData.DrumsArray[i].DataByChannels[j].DrumValue / divider); 

                        dataRow[colName] = value.ToString();
                    }


                    dataTable.Rows.Add(dataRow);
                }
            }

            Common.SetDataSource(this, _drumsPLCParams, dataTable, dataGridView);
        }

        /// <summary>
        /// Disconnects only when the client manager is connected and has no other work running, so
        /// a connection still in use elsewhere is kept.
        /// </summary>
        private void Complete()
        {
            //Разрешение управления
            Common.SetEnabled(btnRead, true);
            Common.SetEnabled(btnExport, true);

            if (_controller != null)
            {
                _controller.OnReadDrumsPLCHnd = null;

                if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
                    _controller.Disconnect();
            }
        }
        /// <summary>
        /// Rebinds the shared control to new params and their controller, and shows their current
        /// table right away.
        /// </summary>
        private void Init(ref DrumsPLCParams drumsPLCParams)
        {
            _drumsPLCParams = drumsPLCParams;
            _controller = Common.GetController(_drumsPLCParams);

            // Auto-reads-only is available when the common override is set or the controller's
            // protocol binary version is at least 312.
            if (Common.IgnoreVersionOnReadOnlyAutoReads || _controller.ProtocolBinVersion >= 312)
                checkBoxAutoReadOnly.Enabled = true;
            else
                checkBoxAutoReadOnly.Enabled = false;

            Common.SetDataSource(this, _drumsPLCParams, _drumsPLCParams.Data, dataGridView);
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The checkbox starts checked, so ReadDrums is the default; Export starts disabled until
        /// the first Complete; the timer's 1000 ms is replaced by SetTimeout before each use.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DrumsPLCControl));
            this.gbxParams = new System.Windows.Forms.GroupBox();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.panel1 = new System.Windows.Forms.Panel();
            this.checkBoxAutoReadOnly = new System.Windows.Forms.CheckBox();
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
            this.gbxParams.Margin = new System.Windows.Forms.Padding(6);
            this.gbxParams.Name = "gbxParams";
            this.gbxParams.Padding = new System.Windows.Forms.Padding(6);
            this.gbxParams.Size = new System.Drawing.Size(1018, 394);
            this.gbxParams.TabIndex = 0;
            this.gbxParams.TabStop = false;
            this.gbxParams.Text = "Показания барабанов PLC";
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView.Location = new System.Drawing.Point(6, 155);
            this.dataGridView.Margin = new System.Windows.Forms.Padding(6);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.Size = new System.Drawing.Size(1006, 233);
            this.dataGridView.TabIndex = 4;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.checkBoxAutoReadOnly);
            this.panel1.Controls.Add(this.btnExport);
            this.panel1.Controls.Add(this.btnRead);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.dtpDateEnd);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.dtpDateStart);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(6, 30);
            this.panel1.Margin = new System.Windows.Forms.Padding(6);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1006, 125);
            this.panel1.TabIndex = 3;
            // 
            // checkBoxAutoReadOnly
            // 
            this.checkBoxAutoReadOnly.AutoSize = true;
            this.checkBoxAutoReadOnly.Checked = true;
            this.checkBoxAutoReadOnly.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxAutoReadOnly.Location = new System.Drawing.Point(34, 80);
            this.checkBoxAutoReadOnly.Name = "checkBoxAutoReadOnly";
            this.checkBoxAutoReadOnly.Size = new System.Drawing.Size(234, 29);
            this.checkBoxAutoReadOnly.TabIndex = 9;
            this.checkBoxAutoReadOnly.Text = "Только авточтения";
            this.checkBoxAutoReadOnly.UseVisualStyleBackColor = true;
            // 
            // btnExport
            // 
            this.btnExport.Enabled = false;
            this.btnExport.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnExport.ImageIndex = 1;
            this.btnExport.ImageList = this.imageList;
            this.btnExport.Location = new System.Drawing.Point(820, 38);
            this.btnExport.Margin = new System.Windows.Forms.Padding(6);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(150, 44);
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
            this.btnRead.Location = new System.Drawing.Point(624, 38);
            this.btnRead.Margin = new System.Windows.Forms.Padding(6);
            this.btnRead.Name = "btnRead";
            this.btnRead.Size = new System.Drawing.Size(150, 44);
            this.btnRead.TabIndex = 4;
            this.btnRead.Text = "Считать";
            this.btnRead.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnRead.UseVisualStyleBackColor = true;
            this.btnRead.Click += new System.EventHandler(this.btnRead_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(330, 10);
            this.label2.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(160, 25);
            this.label2.TabIndex = 3;
            this.label2.Text = "Конечная дата";
            // 
            // dtpDateEnd
            // 
            this.dtpDateEnd.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            this.dtpDateEnd.Location = new System.Drawing.Point(336, 40);
            this.dtpDateEnd.Margin = new System.Windows.Forms.Padding(6);
            this.dtpDateEnd.Name = "dtpDateEnd";
            this.dtpDateEnd.Size = new System.Drawing.Size(260, 31);
            this.dtpDateEnd.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(28, 10);
            this.label1.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(172, 25);
            this.label1.TabIndex = 1;
            this.label1.Text = "Начальная дата";
            // 
            // dtpDateStart
            // 
            this.dtpDateStart.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            this.dtpDateStart.Location = new System.Drawing.Point(34, 40);
            this.dtpDateStart.Margin = new System.Windows.Forms.Padding(6);
            this.dtpDateStart.Name = "dtpDateStart";
            this.dtpDateStart.Size = new System.Drawing.Size(260, 31);
            this.dtpDateStart.TabIndex = 0;
            // 
            // tmTimeout
            // 
            this.tmTimeout.Interval = 1000;
            this.tmTimeout.Tick += new System.EventHandler(this.tmTimeout_Tick);
            // 
            // DrumsPLCControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.gbxParams);
            this.Margin = new System.Windows.Forms.Padding(6);
            this.Name = "DrumsPLCControl";
            this.Size = new System.Drawing.Size(1018, 394);
            this.gbxParams.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }

    //------------------------------------------------------------------------------
    /// <summary>
    /// Параметры просмотра барабанов счетчика PLC
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    [DataAttribute]
    public class DrumsPLCParams : IParams
    {
        /// <summary>
        /// Backing field for IsParamsChange; nothing in this file changes it from false.
        /// </summary>
        private Boolean _isParamsChange = false;

        /// <summary>
        /// Holds the readings shown in the grid; the Data property is marked XmlIgnore, so the
        /// table is left out of XML serialization.
        /// </summary>
        private DataTable _data = new DataTable();

        public DrumsPLCParams()
        { }

        /// <summary>
        /// `this` cannot be passed by ref, so it is first copied into a local that ShowData can
        /// take.
        /// </summary>
        public void Show(System.Windows.Forms.Control ownerControl, IUpdateParams updateParams)
        {
            DrumsPLCParams drumsPLCParams = this;
            DrumsPLCControl.ShowData(ownerControl, ref drumsPLCParams);
        }
        public String Name
        {
            get { return "Барабаны"; }
        }
        public String Tooltip
        {
            get { return "Показания барабанов счетчика PLC"; }
        }

        [XmlIgnore]
        public DataTable Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public Boolean IsParamsChange
        {
            get { return _isParamsChange; }
            set { _isParamsChange = value; }
        }
    }
}
