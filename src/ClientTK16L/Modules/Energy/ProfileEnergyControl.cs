/*
 * Reads a meter's load profile one calendar day at a time through the controller and shows the
 * results in a grid. btnRead_Click clears the shared DataTable, sends one request per day, counts
 * them in CountCommands and starts a timeout timer. Each reply reaches OnProfileEnergy, is moved
 * onto the UI thread, lowers the counter, restarts the timer while replies are still expected, and
 * adds rows through ShowProfileEnergy. When the counter reaches zero or the timer fires, Complete
 * enables the buttons again, removes the handler and may disconnect.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using System.Data;
using Quarerio.Common.Shared;
using Quarerio.Energy;
using Quarerio.Energy.Common;
using Quarerio.Energy.TkClient;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using Quarerio.Protocols.TK16LEnergy;

namespace ClientTK16L.Modules.Energy
{
	/// <summary>
	/// Чтение профиля нагрузки
	/// </summary>
	public class ProfileEnergyControl : System.Windows.Forms.UserControl
	{
		#region Поля
		// Объект, отвечающий за работу с ОПРС
		private ControllerBase _controller;
		/// <summary>
		/// The combo box text is compared with these two strings to decide which profile request
		/// btnRead_Click sends.
		/// </summary>
		private const string _mainProfile="Основной";
		private const string _technicalProfile="Технический";
		// Параметры опроса
		private ProfileEnergyParams _profileEnergyParams = new ProfileEnergyParams();

		/// <summary>
		/// Read and written only through the CountCommands property, which locks around each
		/// access.
		/// </summary>
		private int _countCommands; // количество ожидаемых ответов
	    /// <summary>
	    /// Has the same parameters as the controller callback, so OnProfileEnergy can pass itself
	    /// to Invoke when a reply comes in on another thread.
	    /// </summary>
	    private delegate void OnProfileEnergyHandler(ProfileLoadData ProfileData, ResultCode ResCode, ResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc);

		#endregion

        /// <summary>
        /// Both pickers start at now, so the default range is a single day, and index 0 selects the
        /// main profile.
        /// </summary>
        public ProfileEnergyControl()
        {
			InitializeComponent();

			dtpDateStart.Value = DateTime.Now;
			dtpDateEnd.Value = DateTime.Now;

			cbxTypeProfile.Items.Clear();
			cbxTypeProfile.Items.Add(_mainProfile);
			cbxTypeProfile.Items.Add(_technicalProfile);
			cbxTypeProfile.SelectedIndex = 0;
        }

		#region Control's members

		/// <summary>
		/// Отобразить параметры в элементе управления
		/// </summary>
		/// <param name="ownerControl">указанный элемент управления</param>
		/// <param name="profileEnergyParams">параметры профиля нагрузки</param>
		public static void ShowData(Control ownerControl, ref ProfileEnergyParams profileEnergyParams)
		{
            // Every caller shares the one static _profileEnergyControl, and only the parameters
            // from the last call are shown; adding it to a new owner takes it out of its previous
            // parent.
            if (ownerControl == null || profileEnergyParams == null)
                return;

            // добавить элемент управления
            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_profileEnergyControl);
            _profileEnergyControl.Dock = DockStyle.Fill;

            // отобразить параметры
            _profileEnergyControl.Init(ref profileEnergyParams);
		}

		/// <summary>
		/// Used when the control is already placed and only the parameters change.
		/// </summary>
		public void ShowData(ref ProfileEnergyParams profileEnergyParams)
		{
			Init(ref profileEnergyParams);
		}

		private void btnRead_Click(object sender, System.EventArgs e)
		{
            if (_controller == null)
                return;

            // Built before the try block so that both the log and the catch handler can use it.
            string strLog = String.Format("LineInfoTK16L={0}, AnswerTimeout={1}",
                _controller.LineInfoTK16L, _controller.AnswerTimeout);

            // Stays false on every early return, so finally enables btnRead again; it becomes true
            // only after all requests are sent, and then the button stays disabled until Complete
            // runs.
            bool res = false;

			try
			{
				Common.SetEnabled(btnRead, false);
				Common.SetEnabled(button1_export, false);

				// очистить данные (поскольку прочтение профиля может проходить итерациями - если читается за несколько суток - то очищаем данные только в первый раз)
				_profileEnergyParams.Data.Clear();
				// Columns are cleared as well, because ShowProfileEnergy rebuilds them from the
				// channel types in the replies.
				_profileEnergyParams.Data.Columns.Clear();
				Common.SetDataSource(this, _profileEnergyParams, _profileEnergyParams.Data, dataGridView);

				// Reset before sending, because each successful send adds one expected reply.
				CountCommands = 0;

                if (!_controller.Connected && !_controller.Connect(true))
                    return;

                // The point ID and the meter serial number come from the parent items and are sent
                // with every daily request.
                PointEnergyParams pointEnergyParams = Common.GetParentParams(_profileEnergyParams, ItemType.PointEnergy) as PointEnergyParams;
                if (pointEnergyParams == null) return;

                MeterEnergyParams meterEnergyParams = Common.GetParentParams(_profileEnergyParams, ItemType.MeterEnergy) as MeterEnergyParams;
                if (meterEnergyParams == null) return;

                // Set before any request goes out, so no early reply is missed; Complete sets it
                // back to null.
                _controller.OnProfileEnergyHnd = new ControllerBase.ProfilesHandler(OnProfileEnergy);

			    // Counts whole days, including both ends; for example, start 01.03 and end 03.03
			    // gives 2 + 1 = 3 requests, and an end date before the start gives 0 or less and
			    // nothing is sent.
			    int DeltaDate = (int)((dtpDateEnd.Value.Date - dtpDateStart.Value.Date).TotalDays + 1);
			    if (DeltaDate <= 0) return; 

			    // Количество команд, в которых читается профиль - будет равно числу дней
			    for (int i = 0; i < DeltaDate; i++)
				{	
					DateTime DateOnStart_Loop, DateOnEnd_Loop;
					DateTime DateStart = dtpDateStart.Value;
					DateOnStart_Loop = DateStart.AddDays(i);
					DateOnEnd_Loop = DateOnStart_Loop;
					// Both bounds start at the same moment of day i and are passed by reference to
					// Common.SetDateRange, which may adjust them before the request.
					Common.SetDateRange(ref DateOnStart_Loop, ref DateOnEnd_Loop);
                    // логирование
                    Common.Log(string.Format("Чтение профиля нагрузки, {0}, PointID={1}, SerialNumber={2}, DateStart={3}, DateEnd={4}, TypeProfile={5}",
                        strLog, pointEnergyParams.ID, meterEnergyParams.SerialNumber, DateOnStart_Loop, DateOnEnd_Loop, cbxTypeProfile.Text));

					// Any text other than the main profile sends the second-profile request, which
					// also takes an extra argument of 0.
					if (cbxTypeProfile.Text == _mainProfile)
						res = _controller.ClientEnergy.GetMainProfileLoad(meterEnergyParams.SerialNumber, pointEnergyParams.ID, DateOnStart_Loop, DateOnEnd_Loop);
					else
						res = _controller.ClientEnergy.GetSecondProfileLoad(meterEnergyParams.SerialNumber, pointEnergyParams.ID, 0, DateOnStart_Loop, DateOnEnd_Loop);
							
                    // On a failed send the loop stops and no timer is started; requests already
                    // sent stay counted in CountCommands.
                    if (!res)
                    {
                        // логирование
                        Common.LogError(string.Format("Ошибка чтения профиля нагрузки, {0}", strLog));
                        return;
                    }

					// увеличить количество ожидаемых команд
                    CountCommands++;
				}

                // The timer starts only after every request has been sent.
                SetTimeout();
                res = true;
			}
			catch (Exception ex)
			{
                Common.ShowException(string.Format("Чтение профиля нагрузки, {0}", strLog), ex);
				_controller.Disconnect();
			}
            finally
            {
                if (!res)
                    Common.SetEnabled(btnRead, true);
            }
		}

		/// <summary>
		/// Runs once per daily reply. Errors are reported, and a reply for another meter is logged
		/// and dropped, but every path still reaches the finally block.
		/// </summary>
		private void OnProfileEnergy(ProfileLoadData ProfileData, ResultCode ResCode, ResultCode CmdCode, ErrorCode ProcessErr, TMy_Exception exc)
		{
			// The controller may call this from a worker thread; Invoke runs the same method again
			// on the UI thread and waits for it to finish.
			if (this.InvokeRequired)
			{
				OnProfileEnergyHandler handler = new OnProfileEnergyHandler(OnProfileEnergy);
				this.Invoke(handler, new Object[] { ProfileData, ResCode, CmdCode, ProcessErr, exc });
			}
			else
			{
				tmTimeout.Enabled = false;

			    // Clamped at zero, so replies that arrive after a timeout has already completed
			    // the read cannot push the counter below zero.
			    CountCommands--;
				if (CountCommands<0)
					CountCommands=0;
				// The timer restarts for each reply while others are still expected, so each gap
				// between replies gets the full timeout.
				if (CountCommands>0)
					SetTimeout();

                if (_controller == null)
                    return;

                string strLog = String.Format("DateStart={0}, DateEnd={1}, LineInfoTK16L={2}, AnswerTimeout={3}",
                ProfileData?.DataStartDT, ProfileData?.DataEndDT, _controller.LineInfoTK16L, _controller.AnswerTimeout);
				try
				{
					if (exc != null)
					{
                        Common.ShowException(string.Format("Чтение профиля нагрузки, {0}", strLog), exc);
						return;
					}
					if (ProcessErr!=ErrorCode.OK ||
						ResCode!=ResultCode.OK ||
						CmdCode!=ResultCode.OK)
					{
                        // логирование
                        Common.LogError(string.Format("Ошибка чтения профиля нагрузки, {0}, ErrorCode={1}, ResultCode={2}, CommandCode={3}", 
                            strLog, (int)ProcessErr, (int)ResCode, (int)CmdCode));

                        string message = string.Format("Ошибка чтения профиля нагрузки.\r\n {0}", 
							ErrorMessage.GetErrorMessage(ResCode, CmdCode, ProcessErr));
						Common.ShowError(message);
						return;
					}

					// проверить серийный номер
                    MeterEnergyParams meterEnergyParams = Common.GetParentParams(_profileEnergyParams, ItemType.MeterEnergy) as MeterEnergyParams;
                    // Checked only when both the meter parameters and the reply are present.
                    if (meterEnergyParams != null && ProfileData!=null && meterEnergyParams.SerialNumber != ProfileData.MeterSerial)
                    {
                        Common.LogWarning(string.Format("Получен профиль другого счетчика, Current={0}, Read={1}", 
                            meterEnergyParams.SerialNumber, ProfileData.MeterSerial));
                        return;
                    }



					// Also called with null data, so the "no data" placeholder can be set when
					// nothing came back.
					ShowProfileEnergy(ProfileData);
                    int CountValues = 0;
                    // The count from the first channel's flags is used only for the log line.
                    if (ProfileData != null && ProfileData.DataByChannels != null && ProfileData.DataByChannels.Count > 0 &&
                        ProfileData.DataByChannels[0].ValuesFlags != null)
                    {
                        CountValues = ProfileData.DataByChannels[0].ValuesFlags.Count;
                    }
                    // логирование
                    Common.Log(string.Format("Чтение профиля нагрузки - ОК, {0}, CountValues={1}", strLog, CountValues));

				}
				catch (Exception ex)
				{
                    Common.ShowException(string.Format("Чтение профиля нагрузки, {0}", strLog), ex);
				}
                finally
                {
                    // Whatever the outcome, the last expected reply ends the read.
                    if (CountCommands == 0)
                        Complete();
                }
			}
		}

		/// <summary>
		/// Fires when no reply arrives within the interval set by SetTimeout. The counter is not
		/// reset here, so later replies are still shown.
		/// </summary>
		private void tmTimeout_Tick(object sender, System.EventArgs e)
		{
			tmTimeout.Enabled = false;
            if (_controller == null)
                return;
            // логирование
            string strLog = string.Format("LineInfoTK16L={0}, AnswerTimeout={1}", _controller.LineInfoTK16L, _controller.AnswerTimeout);
            Common.ShowError(string.Format("Нет ответа, {0}", strLog));

            Complete();
		}

		private void SetTimeout()
		{
			tmTimeout.Enabled = false;
            // The interval is the controller's answer timeout plus one second; for example, 5000
            // ms gives 6000 ms, and 1000 ms is used when there is no controller.
            tmTimeout.Interval = 1000;
            if (_controller != null)
			    tmTimeout.Interval = _controller.AnswerTimeout + 1000;
			// Turning the timer off and then on again starts the countdown from the beginning.
			tmTimeout.Enabled = true;
		}

		/// <summary>
		/// Adds rows for one reply to the table. Columns are added only if they are missing, so
		/// replies for several days share one layout: a number, a date, and a value column plus a
		/// quality column for each channel type.
		/// </summary>
		private void ShowProfileEnergy(ProfileLoadData profileData)
		{
			DataTable dataTable = _profileEnergyParams.Data;

			if (profileData != null && profileData.DataByChannels != null && profileData.DataByChannels.Count > 0)
			{
				string colname; DataColumn column;
				colname = "colNumber"; 
				column = new DataColumn(colname, typeof(int));
				column.Caption = "№";
				if (dataTable.Columns.IndexOf(colname) == -1)
					dataTable.Columns.Add(column);

				colname = "colDate";
				column = new DataColumn(colname, typeof(string));
                column.Caption = "Дата";
                if (dataTable.Columns.IndexOf(colname) == -1)
					dataTable.Columns.Add(column);

				for (int i = 0; i < profileData.DataByChannels.Count; i++)
				{
					enum_Energy_Meter_ChannelType channelType = profileData.DataByChannels[i].ChannelType;

					colname = string.Format("colChannel{0}", (int)channelType);
					column = new DataColumn(colname, typeof(string));

					string name=string.Empty;
					int divider=1;
					Common.GetChannelParams(channelType, out name, out divider);

					column.Caption = name;
					// The divider is stored on the column so the row loop can read it back; when
					// the column already exists from an earlier reply, that column's divider is
					// used.
					column.ExtendedProperties[@"divider"]=divider;
					if (dataTable.Columns.IndexOf(colname) == -1)
						dataTable.Columns.Add(column);

					colname = string.Format("colFlag{0}", (int)channelType);
					column = new DataColumn(colname, typeof(string));
                    column.Caption = "Качество";
                    if (dataTable.Columns.IndexOf(colname) == -1)
						dataTable.Columns.Add(column);
				}

				// The row count is the longest list of flags among the channels; the number of
				// values does not set it.
				int maxCountDatas=0;
				for (int i=0;i<profileData.DataByChannels.Count;i++)
				{
					if (profileData.DataByChannels[i].ValuesFlags!=null && profileData.DataByChannels[i].ValuesFlags.Count>maxCountDatas)
						maxCountDatas=profileData.DataByChannels[i].ValuesFlags.Count;
				}


				for (int i=0;i<maxCountDatas;i++)
				{
					DataRow row = dataTable.NewRow();
					// Numbering continues from rows added by earlier days, because Rows.Count
					// includes them.
					row[@"colNumber"] = dataTable.Rows.Count + 1;
					DateTime? dt=null;
					if (profileData.DataStartDT.HasValue)
						dt = profileData.DataStartDT.Value.AddSeconds(i * profileData.ProfilePeriod_sec);
					row[@"colDate"] = string.Format("{0:dd.MM.yyyy HH:mm:ss}", dt);

					for (int j=0;j<profileData.DataByChannels.Count;j++)
					{
						enum_Energy_Meter_ChannelType channelType = profileData.DataByChannels[j].ChannelType;

						colname = string.Format("colChannel{0}", (int)channelType);
						int divider=1;
						if (dataTable.Columns[colname].ExtendedProperties[@"divider"]!=null)
						{
							divider = (int)dataTable.Columns[colname].ExtendedProperties[@"divider"];

						}

						// The channel's value type decides which list is read; cells whose index
						// is past the end of that list stay empty.
						if (profileData.DataByChannels[j].ValueType == enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Double)
						{
							if (profileData.DataByChannels[j].ValuesDouble!=null && i < profileData.DataByChannels[j].ValuesDouble.Count)
							{
								double value = Convert.ToDouble(profileData.DataByChannels[j].ValuesDouble[i]/divider);
								row[colname] = value.ToString();
							}
						}
						else if (profileData.DataByChannels[j].ValueType == enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_Float)
						{
							if (profileData.DataByChannels[j].ValuesFloat!=null && i < profileData.DataByChannels[j].ValuesFloat.Count)
							{
								float value = Convert.ToSingle(profileData.DataByChannels[j].ValuesFloat[i]/divider);
								row[colname] = value.ToString();
							}
						}
						else if (profileData.DataByChannels[j].ValueType == enum_Energy_Meter_Profile_Channel_Stored_Value_Type.value_Type_INT64)
						{
							if (profileData.DataByChannels[j].ValuesInt64!=null && i < profileData.DataByChannels[j].ValuesInt64.Count)
							{
								// The Int64 value is converted to double before dividing, so the
								// fractional part is kept; for example, 12345 / 1000 gives 12.345.
								double value = Convert.ToDouble(profileData.DataByChannels[j].ValuesInt64[i])/divider;
								row[colname] = value.ToString();
							}
						}

						if (profileData.DataByChannels[j].ValuesFlags!=null && i < profileData.DataByChannels[j].ValuesFlags.Count)
						{
							row[string.Format("colFlag{0}", (int)channelType)] = SettingsAttribute.EnumToStr(profileData.DataByChannels[j].ValuesFlags[i]);
						}
					}

					dataTable.Rows.Add(row);
				}
			}
			else
			{
				// The placeholder is used only when no replies are still expected and no day added
				// rows, so an empty day does not hide data from other days.
				if (CountCommands == 0 && dataTable.Rows.Count == 0)
					Common.SetDataNotExist(ref dataTable);
			}

			// связать с dataGridView
			Common.SetDataSource(this, _profileEnergyParams, dataTable, dataGridView);

		}

		/// <summary>
		/// Removes the handler so later replies no longer reach this control, and disconnects only
		/// if the client manager is connected and has no other work running.
		/// </summary>
		private void Complete()
		{
			Common.SetEnabled(btnRead, true);
			Common.SetEnabled(button1_export, true);

            if (_controller != null)
            {
                _controller.OnProfileEnergyHnd = null;
                if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
                    _controller.Disconnect();
            }
		}

		/// <summary>
		/// The grid is bound to the new parameters' own table, so data read for one item stays with
		/// that item when another item is shown.
		/// </summary>
		private void Init(ref ProfileEnergyParams profileEnergyParams)
		{
			// параметры опроса
			_profileEnergyParams = profileEnergyParams;
            _controller = Common.GetController(_profileEnergyParams);

			// связать с dataGridView
			Common.SetDataSource(this, _profileEnergyParams, _profileEnergyParams.Data, dataGridView);
		}

		#endregion

		#region Поля

		private int CountCommands
		{
			get
			{
				// The lock covers each single read or write.
				lock(this)
				{
					return _countCommands;
				}
			}
			set
			{
				lock(this)
				{
					_countCommands=value;
				}
			}
		}

		#endregion

		#region Component Designer generated code
		
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.GroupBox gbxParams;

		private System.Windows.Forms.ImageList imageList;

        private System.Windows.Forms.Timer tmTimeout;
        private DataGridView dataGridView;
        private Panel panel1;
        private Button btnRead;
        private Label label2;
        private DateTimePicker dtpDateEnd;
        private Label label1;
        private DateTimePicker dtpDateStart;
        private Button button1_export;
        private ComboBox cbxTypeProfile;
        private Label label3;
        /// <summary>
        /// The one shared instance used by the static ShowData and by every ProfileEnergyParams.
        /// </summary>
        private static ProfileEnergyControl _profileEnergyControl = new ProfileEnergyControl();

		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            if (disposing)
            {
                // Free the components container!
                if (components != null)
                {
                    components.Dispose();
                }
            }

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfileEnergyControl));
			this.gbxParams = new System.Windows.Forms.GroupBox();
			this.dataGridView = new System.Windows.Forms.DataGridView();
			this.panel1 = new System.Windows.Forms.Panel();
			this.cbxTypeProfile = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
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
			this.gbxParams.Size = new System.Drawing.Size(550, 205);
			this.gbxParams.TabIndex = 0;
			this.gbxParams.TabStop = false;
			this.gbxParams.Text = "Профиль нагрузки";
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
			this.dataGridView.Size = new System.Drawing.Size(544, 130);
			this.dataGridView.TabIndex = 4;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.cbxTypeProfile);
			this.panel1.Controls.Add(this.label3);
			this.panel1.Controls.Add(this.button1_export);
			this.panel1.Controls.Add(this.btnRead);
			this.panel1.Controls.Add(this.label2);
			this.panel1.Controls.Add(this.dtpDateEnd);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.dtpDateStart);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(3, 16);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(544, 56);
			this.panel1.TabIndex = 3;
			// 
			// cbxTypeProfile
			// 
			this.cbxTypeProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxTypeProfile.FormattingEnabled = true;
			this.cbxTypeProfile.Location = new System.Drawing.Point(261, 20);
			this.cbxTypeProfile.Name = "cbxTypeProfile";
			this.cbxTypeProfile.Size = new System.Drawing.Size(92, 21);
			this.cbxTypeProfile.TabIndex = 10;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(258, 5);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(73, 13);
			this.label3.TabIndex = 9;
			this.label3.Text = "Тип профиля";
			// 
			// button1_export
			// 
			this.button1_export.Enabled = false;
			this.button1_export.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.button1_export.ImageIndex = 1;
			this.button1_export.ImageList = this.imageList;
			this.button1_export.Location = new System.Drawing.Point(452, 20);
			this.button1_export.Name = "button1_export";
			this.button1_export.Size = new System.Drawing.Size(75, 23);
			this.button1_export.TabIndex = 8;
			this.button1_export.Text = "Экспорт";
			this.button1_export.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.button1_export.UseVisualStyleBackColor = true;
			this.button1_export.Click += new System.EventHandler(this.button1_export_Click_1);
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
			this.btnRead.Location = new System.Drawing.Point(364, 20);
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
			this.label2.Location = new System.Drawing.Point(136, 5);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(81, 13);
			this.label2.TabIndex = 3;
			this.label2.Text = "Конечная дата";
			// 
			// dtpDateEnd
			// 
			this.dtpDateEnd.CustomFormat = "dd.MM.yyyy HH:mm:ss";
			this.dtpDateEnd.Location = new System.Drawing.Point(139, 21);
			this.dtpDateEnd.Name = "dtpDateEnd";
			this.dtpDateEnd.Size = new System.Drawing.Size(115, 20);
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
			this.dtpDateStart.Size = new System.Drawing.Size(115, 20);
			this.dtpDateStart.TabIndex = 0;
			// 
			// tmTimeout
			// 
			this.tmTimeout.Interval = 1000;
			this.tmTimeout.Tick += new System.EventHandler(this.tmTimeout_Tick);
			// 
			// ProfileEnergyControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.Controls.Add(this.gbxParams);
			this.Name = "ProfileEnergyControl";
			this.Size = new System.Drawing.Size(550, 205);
			this.gbxParams.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}
        #endregion

        /// <summary>
        /// Exports the grid to an HTML report, with the tooltip as its title and the dates from the
        /// pickers.
        /// </summary>
        private void button1_export_Click_1(object sender, EventArgs e)
        {
            HtmlTableExporter.MakeReport(_profileEnergyParams, _profileEnergyParams.Tooltip, dataGridView, dtpDateStart.Value, dtpDateEnd.Value);
        }
    }
}
