using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using Quarerio.Energy.PLC.ConsumerData;

namespace ClientTK16L.Modules.PLC
{
	public class ProfileStorePLCControl : UserControl
	{
        
        #region --- Поля ---
        
        private ControllerBase _controller  = null;
		private ProfileStorePLCParams _profileStorePLCParams = new ProfileStorePLCParams();
        
        #endregion

        #region --- Конструктор ---
        
        public ProfileStorePLCControl()
		{
			InitializeComponent();
			dtpDateStart.Value = DateTime.Now;
			dtpDateEnd.Value = DateTime.Now;
		}
        
        #endregion

        #region --- Статические методы ---
        
        private static ProfileStorePLCControl _profileStorePLCControl = new ProfileStorePLCControl();
		
        /// <summary>
		/// Управление отображением параметров
		/// </summary>
		/// <param name="ownerControl">Родительский контрол для параметров</param>
		/// <param name="profileStorePLCParams">Параметры конфигурации</param>
		public static void ShowData(Control ownerControl, ref ProfileStorePLCParams profileStorePLCParams)
		{
			if (ownerControl == null || profileStorePLCParams == null)
				return;
			
			ownerControl.Controls.Clear();
			ownerControl.Controls.Add(_profileStorePLCControl);
			_profileStorePLCControl.Dock = DockStyle.Fill;
			_profileStorePLCControl.Init(ref profileStorePLCParams);
		}
		
        #endregion

        #region --- Нестатические методы ---
        
        
        /// <summary>
        /// Управление отображением параметров
        /// </summary>
        /// <param name="profileStorePLCParams">Параметры конфигурации</param>
        public void ShowData(ref ProfileStorePLCParams profileStorePLCParams)
		{
			Init(ref profileStorePLCParams);
		}
        
        #region --- Чтение ---
        
        private void btnRead_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;

            bool isStarted = false;
            try
            {
                Common.Log(string.Format("Чтение профиля нагрузки PLC, LineInfoTK16L={0}, AnswerTimeout={1}", _controller.LineInfoTK16L, _controller.AnswerTimeout));

                Common.SetEnabled(btnRead, false);
                Common.SetEnabled(btnExport, false);

                _profileStorePLCParams.Data.Clear();
                _profileStorePLCParams.Data.Columns.Clear();
                Common.SetDataSource(this, _profileStorePLCParams, _profileStorePLCParams.Data, dataGridView);
                
                // Подключение к контроллеру
                if (!_controller.Connected)
                {
                    if (!_controller.Connect(true))
                        return;
                }
                
                DevicePLCParams devicePLCParams = (DevicePLCParams)Common.GetParentParams(_profileStorePLCParams, ItemType.DevicePLC);
                if (devicePLCParams == null)
                    return;

                MeterPLCParams meterPLCParams = (MeterPLCParams)Common.GetParentParams(_profileStorePLCParams, ItemType.MeterPLC);
                if (meterPLCParams == null)
                    return;


                _controller.OnReadProfileStorePLCHnd = OnReadProfileStore;

                
                DateTime dateStart = dtpDateStart.Value;
                DateTime dateEnd = dtpDateEnd.Value;
                Common.SetDateRange(ref dateStart, ref dateEnd);

                var profileRequest = new Quarerio.Energy.PLC.DM.Protocol.MeterProfileStoreParams[1];

                profileRequest[0].MeterID = meterPLCParams.DeviceParams.Serial;
                profileRequest[0].StartDT = dateStart;
                profileRequest[0].EndDT = dateEnd;
                profileRequest[0].MaskChannels = 0;

                Common.Log(string.Format("Чтение профиля нагрузки PLC, DeviceID={0}, SerialNumber={1}, DateStart={2}, DateEnd={3}", devicePLCParams.DeviceParams.Id, meterPLCParams.DeviceParams.Serial, dateStart, dateEnd));

                if (!_controller.ClientPLC.ReadProfileStore(devicePLCParams.DeviceParams.Id.ToString(), true, profileRequest))
                {
                    Common.LogError("Ошибка чтения профиля нагрузки PLC");
                    return;
                }

                SetTimeout();

                isStarted = true;
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение профиля нагрузки PLC", ex);
            }
            finally
            {
                if (!isStarted)
                    Complete();
            }
        }

        #endregion

        private void btnExport_Click(object sender, EventArgs e)
        {
            HtmlTableExporter.MakeReport(_profileStorePLCParams, _profileStorePLCParams.Tooltip, dataGridView, dtpDateStart.Value, dtpDateEnd.Value);
        }


        /// <summary>
        /// Чтение PLC профиля
        /// </summary>
        private delegate void OnReadProfileStoreHandler(TMy_Exception exc, ErrorCode errorCode, ConsumerMeterProfile[] meterProfileList);
        private void OnReadProfileStore(TMy_Exception exc, ErrorCode errorCode, ConsumerMeterProfile[] meterProfileList)
        {
            if (InvokeRequired)
            {
                var d = new OnReadProfileStoreHandler(OnReadProfileStore);
                Invoke(d, exc, errorCode, meterProfileList);
                return;
            }

            try
            {
               Common.Log(string.Format("Завершение чтения профиля нагрузки PLC, Exception={0}, ErrorCode={1}, MeterProfileList=({2})",
                    (exc != null) ? exc.Message : "", (int)errorCode, Quarerio.Energy.PLC.DM.Common.MeterProfileListToStr(meterProfileList)));

                tmTimeout.Enabled = false;
                if (exc != null)
                {
                    Common.ShowException("Чтение профиля нагрузки PLC", exc);
                    return;
                }

                if (exc != null)
                {
                    Common.ShowException("Чтение профиля нагрузки PLC", exc);
                    return;
                }

                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка чтения профиля нагрузки PLC, ErrorCode={0}", (int)errorCode));

                    Common.ShowError(string.Format("Ошибка чтения профиля нагрузки PLC.\r\n {0}", ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }

                ConsumerMeterProfile profileData = null;
                if (DataUtils.Length(meterProfileList) > 0)
                    profileData = meterProfileList[0];

                ShowProfileStorePLC(profileData);

                Common.Log("Чтение профиля нагрузки PLC - ОК");
            }
            catch (Exception ex)
            {
              Common.ShowException("Чтение профиля нагрузки", ex);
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

            Common.ShowError("Нет ответа");

            Complete();
        }

        #region --- Внутренние методы ---
        
        /// <summary>
        /// Включить таймер ожидания ответа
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
        /// Заполнение данными
        /// </summary>
        /// <param name="profileData">Пакет данных</param>
        private void ShowProfileStorePLC(ConsumerMeterProfile profileData)
        {
            System.Data.DataTable table = _profileStorePLCParams.Data;

            if (profileData == null || profileData.ArrayDayValues == null || profileData.ArrayDayValues.Count == 0)
            {
                if (table.Rows.Count == 0)
                    Common.SetDataNotExist(ref table);

                Common.SetDataSource(this, _profileStorePLCParams, table, dataGridView);
                
                return;
            }

            profileData.ArrayDayValues.Sort((d1, d2) =>
            {
                return d1.ProfileDay.CompareTo(d2.ProfileDay);
            });

            string Column = "colNumber";
            System.Data.DataColumn Col = new System.Data.DataColumn(Column, typeof(int));
            Col.Caption = "№";
            if (table.Columns.IndexOf(Column) == -1)
                table.Columns.Add(Col);

            Column = "colDate";
            Col = new System.Data.DataColumn(Column, typeof(string));
            Col.Caption = "Дата";
            if (table.Columns.IndexOf(Column) == -1)
                table.Columns.Add(Col);


            for (int i = 0; profileData.ArrayDayValues[0].ChannelsValues != null && i < profileData.ArrayDayValues[0].ChannelsValues.Count; i++)
            {
                Quarerio.Energy.Common.enum_Energy_Meter_ChannelType channel = profileData.ArrayDayValues[0].ChannelsValues[i].ChannelType;

                Column = string.Format("colChannel{0}", (int)channel);
                Col = new System.Data.DataColumn(Column, typeof(string));
                string name = string.Empty;
                int divider = 1;
                Common.GetChannelParams(channel, out name, out divider);
                Col.Caption = name;
                Col.ExtendedProperties["divider"] = divider;
                if (table.Columns.IndexOf(Column) == -1)
                    table.Columns.Add(Col);

                Column = string.Format("colFlag{0}", (int)channel);
                Col = new System.Data.DataColumn(Column, typeof(string));
                Col.Caption = "Качество";
                if (table.Columns.IndexOf(Column) == -1)
                    table.Columns.Add(Col);
            }

            for (int i = 0; i < profileData.ArrayDayValues.Count; i++)
            {
                if (profileData.ArrayDayValues[i].ChannelsValues == null || profileData.ArrayDayValues[i].ChannelsValues.Count == 0)
                    continue;

                for (int j = 0; j < DataUtils.Length(profileData.ArrayDayValues[i].ChannelsValues[0].DayFlags); j++)
                {
                    System.Data.DataRow Row = table.NewRow();
                    Row["colNumber"] = table.Rows.Count + 1;
                    DateTime time = profileData.ArrayDayValues[i].ProfileDay.Date.AddSeconds(j * profileData.PeriodIntegration_s);
                    Row["colDate"] = string.Format("{0:dd.MM.yyyy HH:mm:ss}", time);

                    for (int k = 0; k < profileData.ArrayDayValues[i].ChannelsValues.Count; k++)
                    {
                        Quarerio.Energy.Common.enum_Energy_Meter_ChannelType channel = profileData.ArrayDayValues[i].ChannelsValues[k].ChannelType;

                        Column = string.Format("colChannel{0}", (int)channel);

                        int divider = 1;
                        if (!table.Columns.Contains(Column))
                        {
                            Col = new System.Data.DataColumn(Column, typeof(string));
                            string name = string.Empty;
                            Common.GetChannelParams(channel, out name, out divider);
                            Col.Caption = name;
                            Col.ExtendedProperties["divider"] = divider;
                            if (table.Columns.IndexOf(Column) == -1)
                                table.Columns.Add(Col);

                            Column = string.Format("colFlag{0}", (int)channel);
                            Col = new System.Data.DataColumn(Column, typeof(string));
                            Col.Caption = "Качество";
                            if (table.Columns.IndexOf(Column) == -1)
                                table.Columns.Add(Col);

                            k = -1;
                            Row = table.NewRow();
                            Row["colNumber"] = table.Rows.Count + 1;
                            Row["colDate"] = string.Format("{0:dd.MM.yyyy HH:mm:ss}", time);
                        }
                        else
                        {
                            divider = 1;
                            if (table.Columns[Column].ExtendedProperties["divider"] != null)
                                divider = (int)table.Columns[Column].ExtendedProperties["divider"];

                            if (profileData.ArrayDayValues[i].ChannelsValues[k].DayValuesDouble != null && j < profileData.ArrayDayValues[i].ChannelsValues[k].DayValuesDouble.Length)
                            {
                                double value = Convert.ToDouble(profileData.ArrayDayValues[i].ChannelsValues[k].DayValuesDouble[j] / divider);
                                Row[Column] = value.ToString();
                            }

                            if (profileData.ArrayDayValues[i].ChannelsValues[k].DayFlags != null && j < profileData.ArrayDayValues[i].ChannelsValues[k].DayFlags.Length)
                            {
                                Row[string.Format("colFlag{0}", (int)channel)] = SettingsAttribute.EnumToStr(profileData.ArrayDayValues[i].ChannelsValues[k].DayFlags[j]);
                            }
                        }
                    }

                    table.Rows.Add(Row);
                }
            }

            Common.SetDataSource(this, _profileStorePLCParams, table, dataGridView);
        }
        
        /// <summary>
        /// Завершение работы с контроллером
        /// </summary>
        private void Complete()
        {
            Common.SetEnabled(btnRead, true);
            Common.SetEnabled(btnExport, true);

            if (_controller != null)
            {
                _controller.OnReadProfileStorePLCHnd = null;
                if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
                {
                    _controller.Disconnect();
                }
            }
        }
        
        /// <summary>
        /// Первоначальная инициализация отображаемых параметров
        /// </summary>
        /// <param name="profileStorePLCParams">Параметры конфигурации</param>
        private void Init(ref ProfileStorePLCParams profileStorePLCParams)
		{
            _profileStorePLCParams = profileStorePLCParams;
            _controller = Common.GetController(_profileStorePLCParams);
		    Common.SetDataSource(this, _profileStorePLCParams, _profileStorePLCParams.Data, dataGridView); 
		}
        
        #endregion
        #endregion

        #region --- дизайнерская штука ---

        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfileStorePLCControl));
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
            this.gbxParams.Text = "Профиль нагрузки счетчика";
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
            // ProfileStorePLCControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.gbxParams);
            this.Name = "ProfileStorePLCControl";
            this.Size = new System.Drawing.Size(509, 205);
            this.gbxParams.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion

        private System.ComponentModel.IContainer components = null;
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

        #endregion
	}
}
