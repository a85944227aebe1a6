/*
 * Reads a meter's monthly and daily drum readings over a chosen date range and shows them in a
 * grid. ShowData docks the one shared static instance into an owner control, and Init binds it to
 * a params object and that object's controller. A Read click clears the table, connects, and sends
 * two requests, counted in CountCommands, then starts a reply timeout. Each reply reaches OnDrums,
 * which moves to the GUI thread, decrements the count and appends rows to the shared table. The
 * last reply or a timer tick calls Complete, which re-enables the buttons, drops the reply handler
 * and disconnects if the line is idle.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Quarerio.Public;
using Quarerio.Protocols.TK16LEnergy;
using Quarerio.Energy.TkClient;


namespace ClientTK16L.Modules.Energy
{
    /// <summary>
    /// Окно параметров барабанов
    /// </summary>
    public class DrumsEnergyControl : UserControl
    {
        #region Данные
        /// <summary>
        /// Экземпляр окна
        /// </summary>
        private static DrumsEnergyControl _drumsEnergyControl = new DrumsEnergyControl();
        /// <summary>
        /// Set in Init from the params; while it is null, the Read click, reply and timer handlers
        /// return early without doing anything.
        /// </summary>
        private ControllerBase _controller = null;
        /// <summary>
        /// Init replaces this with the caller's params object, so rows written to its Data table
        /// stay with that object after the control is moved elsewhere.
        /// </summary>
        private DrumsEnergyParams _drumsEnergyParams = new DrumsEnergyParams();

        /// <summary>
        /// Counts requests sent whose replies have not yet arrived; read and written only through
        /// CountCommands.
        /// </summary>
        private int _countCommands = 0;

        /// <summary>
        /// Same signature as OnDrums, so a reply raised on another thread can be re-dispatched to
        /// the GUI thread with Control.Invoke.
        /// </summary>
        private delegate void OnDrumsHandler(DrumsData DrmData, ResultCode ResCode, ResultCode CmdCode, ErrorCode ProcessErr, Quarerio.Public.Exceptions.TMy_Exception exc);
        #endregion Данные

        #region Члены класса DrumsEnergyControl
        /// <summary>
        /// Both pickers start at the same moment, so the range is empty until the user edits it.
        /// </summary>
        public DrumsEnergyControl()
		{
            // Стандартные
            InitializeComponent();
            // Текущая дата
            dtpDateStart.Value = DateTime.Now;
            dtpDateEnd.Value = DateTime.Now;
		}
        /// <summary>
        /// Отобразить параметры в окне
        /// </summary>
        /// <param name="drumsEnergyParams">Параметры барабанов</param>
        public static void ShowData(Control ownerControl, ref DrumsEnergyParams drumsEnergyParams)
        {
            // With a null owner or null params, the owner keeps its current children.
            if (ownerControl == null || drumsEnergyParams == null)
            {
                return;
            }

            // Подключить
            ownerControl.Controls.Clear();
            // Every owner receives this same static instance; adding it to a new parent's Controls
            // takes it out of the previous parent.
            ownerControl.Controls.Add(_drumsEnergyControl);
            _drumsEnergyControl.Dock = DockStyle.Fill;

            // Отобразить параметры в окне 
            _drumsEnergyControl.Init(ref drumsEnergyParams);
        }
        /// <summary>
        /// Отобразить параметры в окне
        /// </summary>
        /// <param name="drumsEnergyParams">Параметры прибора</param>
        public void ShowData(ref DrumsEnergyParams drumsEnergyParams)
        {
            // Отобразить параметры в окне 
            Init(ref drumsEnergyParams);
        }
        #endregion Члены класса DrumsEnergyControl

        #region Обработчики событий окна
        /// <summary>
        /// Sends two requests and returns at once; results arrive later through OnDrums.
        /// </summary>
        private void btnRead_Click(object sender, EventArgs e)
        {
            if (_controller == null)
            {
                return;
            }
            // Built before the try so the catch block can log the same line and timeout details.
            string logParams = string.Format("LineInfoTK16L={0}, AnswerTimeout={1}", _controller.LineInfoTK16L, _controller.AnswerTimeout);
            // Stays false on every early return and on an exception, so the finally block
            // re-enables Read; on success Read stays disabled until Complete runs.
            bool isSuccess = false;
            try
            {
                // Блокировка кнопок
                Common.SetEnabled(btnRead, false);
                Common.SetEnabled(button1_export, false);
                // Удалить барабаны из датасета
                _drumsEnergyParams.Data.Clear();
                // Columns are cleared as well as rows, so ShowDrumsEnergy rebuilds the channel
                // columns from the new replies.
                _drumsEnergyParams.Data.Columns.Clear();
                // Rebinding the emptied table clears the readings from the previous run off the
                // grid.
                Common.SetDataSource(this, _drumsEnergyParams, _drumsEnergyParams.Data, dataGridView);
                // Resetting to zero lets the two increments below bring the count to exactly 2.
                CountCommands = 0;

                if (!_controller.Connected)
                {
                    // If the connection fails, the method returns with Read re-enabled and no
                    // timer running.
                    if (!_controller.Connect(true))
                    {
                        return;
                    }
                }

                // Параметры точки учета
                PointEnergyParams pointEnergyParams = (PointEnergyParams)Common.GetParentParams(_drumsEnergyParams, ItemType.PointEnergy);
                if (pointEnergyParams == null)
                {
                    return;
                }
                // Параметры счетчика
                MeterEnergyParams meterEnergyParams = (MeterEnergyParams)Common.GetParentParams(_drumsEnergyParams, ItemType.MeterEnergy);
                if (meterEnergyParams == null)
                {
                    return;
                }

                // Отобразить данные
                _controller.OnDrumsHnd = new ControllerBase.DrumsHandler(OnDrums);

                // Даты
                DateTime dateStart = dtpDateStart.Value;
                DateTime dateEnd = dtpDateEnd.Value;
                // Passed by ref, so this call may change both dates before they are logged and
                // sent.
                Common.SetDateRange(ref dateStart, ref dateEnd);

                // Считать барабаны
                Common.Log(string.Format("Чтение барабанов, {0}, PointID={1}, SerialNumber={2}, DateStart={3}, DateEnd={4}", logParams, pointEnergyParams.ID, meterEnergyParams.SerialNumber, dateStart, dateEnd));
                // Месячные архивы
                if (!_controller.ClientEnergy.GetMonthDrums(meterEnergyParams.SerialNumber, pointEnergyParams.ID, dateStart, dateEnd))
                {
                    Common.LogError(string.Format("Ошибка чтения месячных барабанов, {0}", logParams));
                    return;
                }
                // Counted only once the request has been accepted; if GetDayDrums then fails, the
                // count stays at 1.
                CountCommands++;
                // Суточные архивы
                if (!_controller.ClientEnergy.GetDayDrums(meterEnergyParams.SerialNumber, pointEnergyParams.ID, dateStart, dateEnd))
                {
                    Common.LogError(string.Format("Ошибка чтения суточных барабанов, {0}", logParams));
                    return;
                }
                CountCommands++;

                // Таймаут
                SetTimeout();

                // Reached only after both requests are sent and the timeout is armed.
                isSuccess = true;
            }
            catch (Exception ex)
            {
                // Сообщение об ошибке
                Common.ShowException(string.Format("Чтение барабанов, {0}", logParams), ex);
                // An exception during sending drops the connection, so the next Read starts from
                // Connect.
                _controller.Disconnect();
            }
            finally
            {
                if (!isSuccess)
                {
                    Common.SetEnabled(btnRead, true);
                }
            }
        }

        /// <summary>
        /// Runs once per reply, so a successful Read normally calls it twice: once for monthly
        /// drums and once for daily drums.
        /// </summary>
        private void OnDrums(Quarerio.Energy.TkClient.DrumsData DrmData, ResultCode ResCode, Quarerio.Protocols.TK16LEnergy.ResultCode CmdCode, Quarerio.Public.ErrorCode ProcessErr, Quarerio.Public.Exceptions.TMy_Exception exc)
        {
            if (this.InvokeRequired)
            {
                // Вызвать в потоке GUI
                OnDrumsHandler onDrums = new OnDrumsHandler(OnDrums);
                // Invoke blocks until the GUI-thread call finishes; the return stops the body from
                // running a second time on the calling thread.
                this.Invoke(onDrums, new object[] { DrmData, ResCode, CmdCode, ProcessErr, exc });
                return;
            }

            // Отключить таймер
            tmTimeout.Enabled = false;

            // Example: with two requests out, the first reply takes the count from 2 to 1 and
            // restarts the timer. The second takes it to 0, so the timer stays off and the finally
            // block calls Complete.
            CountCommands--;
            // A reply that arrives after the count has already reached zero would push it below
            // zero; clamping keeps the later tests meaningful.
            if (CountCommands < 0)
            {
                CountCommands = 0;
            }
            if (CountCommands > 0)
            {
                // Таймаут
                SetTimeout();
            }

            if (_controller == null)
            {
                return;
            }

            // Тип считываемых барабанов
            string drumType = string.Empty;
            // When the container is missing, the log line shows an empty drum type.
            if (DrmData != null && DrmData.DrumsContainer != null)
            {
                drumType = Quarerio.Common.Shared.SettingsAttribute.EnumToStr(DrmData.DrumsContainer.DrumType);
            }
            // Состояние сессии обмена с прибором,
            string info = string.Format("DrumType={0}, LineInfoTK16L={1}, AnswerTimeout={2}", drumType, _controller.LineInfoTK16L, _controller.AnswerTimeout);

            try
            {
                // Even on this early return the finally block still runs, so the last reply
                // completes the read whatever its outcome.
                if (exc != null)
                {
                    // Сообщение об ошибке
                    Common.ShowException(string.Format("Чтение барабанов, {0}", info), exc);
                    return;
                }
                // Проверка результатов исполнения
                if (ProcessErr != ErrorCode.OK || ResCode != ResultCode.OK || CmdCode != ResultCode.OK)
                {
                    Common.LogError(string.Format("Ошибка чтения барабанов, {0}, ErrorCode={1}, ResultCode={2}, CommandCode={3}", info, (int)ProcessErr, (int)ResCode, (int)CmdCode));
                    Common.ShowError(string.Format("Ошибка чтения барабанов.\r\n {0}", ErrorMessage.GetErrorMessage(ResCode, CmdCode, ProcessErr)));
                    return;
                }

                // Параметры счетчика - проверить, что данные счетчика соответствуют выбранному ранее объекту
                MeterEnergyParams meterEnergyParams = (MeterEnergyParams)Common.GetParentParams(_drumsEnergyParams, ItemType.MeterEnergy);
                // A reply for a different serial number is dropped, but it has already been
                // counted as answered above.
                if (meterEnergyParams != null && DrmData != null && meterEnergyParams.SerialNumber != DrmData.MeterSerial)
                {
                    Common.LogWarning(string.Format("Получены барабаны другого счетчика, Current={0}, Read={1}", meterEnergyParams.SerialNumber, DrmData.MeterSerial));
                    return;
                }

                // Показать барабаны на окне
                ShowDrumsEnergy(DrmData);

                // Logs the number of channels in the first drum, not the number of rows added.
                int countValues = 0;
                // Every link is tested because any of them can be missing in an empty or failed
                // reply.
                if (DrmData != null && DrmData.DrumsContainer != null && DrmData.DrumsContainer.Drums_Array != null && DrmData.DrumsContainer.Drums_Array.Count > 0 && DrmData.DrumsContainer.Drums_Array[0].DataByChannels != null)
                {
                    countValues = DrmData.DrumsContainer.Drums_Array[0].DataByChannels.Count;
                }
                Common.Log(string.Format("Чтение барабанов - ОК, {0}, CountValues={1}", info, countValues));
            }
            catch (Exception ex)
            {
                // Сообщение об ошибке
                Common.ShowException(string.Format("Чтение барабанов, {0}", info), ex);
            }
            finally
            {
                // Also runs after an exception or a rejected reply, so the buttons come back
                // whenever the last expected reply arrives.
                if (CountCommands <= 0)
                {
                    Complete();
                }
            }
        }

        #region Таймер
        /// <summary>
        /// Fires when no reply comes within AnswerTimeout plus one second; the timer is switched
        /// off first so it fires only once.
        /// </summary>
        private void tmTimeout_Tick(object sender, EventArgs e)
        {
            tmTimeout.Enabled = false;

            if (_controller == null)
            {
                return;
            }

            string info = string.Format("LineInfoTK16L={0}, AnswerTimeout={1}", _controller.LineInfoTK16L, _controller.AnswerTimeout);
            Common.ShowError(string.Format("Нет ответа, {0}", info));

            // CountCommands is left as it is; a late reply still decrements it, but by then
            // Complete has already cleared the controller's reply handler.
            Complete();
        }
        /// <summary>
        /// Example: an AnswerTimeout of 5000 gives an interval of 6000 ms; without a controller the
        /// interval is 1000 ms.
        /// </summary>
        private void SetTimeout()
        {
            // Disabling before re-enabling restarts the countdown from the full interval.
            tmTimeout.Enabled = false;
            tmTimeout.Interval = 1000;
            if (_controller != null)
            {
                tmTimeout.Interval = _controller.AnswerTimeout + 1000;
            }
            tmTimeout.Enabled = true;
        }
        #endregion
        #endregion Обработчики событий окна

        #region Дополнительные функции
        /// <summary>
        /// Показать содержимое барабана на окне
        /// </summary>
        /// <param name="drumsData">Данные барабана</param>
        private void ShowDrumsEnergy(DrumsData drumsData)
        {
            // This is the params' own table, so the monthly and daily replies append to one table
            // instead of replacing each other.
            DataTable drumsDataTable = _drumsEnergyParams.Data;

            // Заполнить датасет показаниями
            if (drumsData != null && drumsData.DrumsContainer != null
                && drumsData.DrumsContainer.Drums_Array != null && drumsData.DrumsContainer.Drums_Array.Count > 0)
            {
                // Колонка "Номер"
                string columnName = "colNumber";
                // A new column object is built on every call, but it is added only when no column
                // of that name exists; the second reply reuses the first reply's columns.
                DataColumn column = new DataColumn(columnName, typeof(int));
                column.Caption = "№";
                if (drumsDataTable.Columns.IndexOf(columnName) == -1)
                {
                    drumsDataTable.Columns.Add(column);
                }
                // Колонка "Дата"
                columnName = "colDate";
                column = new DataColumn(columnName, typeof(string));
                column.Caption = "Дата";
                if (drumsDataTable.Columns.IndexOf(columnName) == -1)
                {
                    drumsDataTable.Columns.Add(column);
                }

                // Колонки каналов
                int firstIndex = 0;
                // Finds the first drum that has a channel list, stopping at the last index.
                // Example: with 3 drums where drum 0 has no channels and drum 1 has some,
                // firstIndex becomes 1. If none have channels, no channel columns are added.
                while (firstIndex < drumsData.DrumsContainer.Drums_Array.Count - 1 && drumsData.DrumsContainer.Drums_Array[firstIndex].DataByChannels == null)
                {
                    firstIndex++;
                }
                for (int chIndex = 0; drumsData.DrumsContainer.Drums_Array[firstIndex].DataByChannels != null && chIndex < drumsData.DrumsContainer.Drums_Array[firstIndex].DataByChannels.Count; chIndex++)
                {
                    Quarerio.Energy.Common.enum_Energy_Meter_ChannelType channelType = drumsData.DrumsContainer.Drums_Array[firstIndex].DataByChannels[chIndex].Drum_ChannelType;
                    // The column name depends only on the numeric channel type, so the same
                    // channel from both replies goes into one column.
                    columnName = string.Format("colChannel{0}", (int)channelType);
                    column = new DataColumn(columnName, typeof(string));
                    string name = string.Empty;
                    int divider = 1;
                    // Supplies both the header text and the scale factor for this channel type.
                    Common.GetChannelParams(channelType, out name, out divider);
                    column.Caption = name;
                    // The divider is stored on the column so the row loop below can read it back
                    // by column name.
                    column.ExtendedProperties["divider"] = divider;
                    if (drumsDataTable.Columns.IndexOf(columnName) == -1)
                    {
                        drumsDataTable.Columns.Add(column);
                    }
                }

                // Строки
                for (int index = 0; index < drumsData.DrumsContainer.Drums_Array.Count; index++)
                {
                    DataRow row = drumsDataTable.NewRow();
                    // Numbering continues from rows already in the table; for example, 12 monthly
                    // rows are followed by daily rows starting at 13.
                    row["colNumber"] = drumsDataTable.Rows.Count + 1;
                    // Колонка "Дата"
                    DateTime dtCheck = drumsData.DrumsContainer.Drums_Array[index].Date_Check;
                    // Uses the same pattern as the date pickers' custom format.
                    row["colDate"] = string.Format("{0:dd.MM.yyyy HH:mm:ss}", dtCheck);

                    // Если есть каналы
                    if (drumsData.DrumsContainer.Drums_Array[index].DataByChannels != null)
                    {
                        for (int setIndex = 0; setIndex < drumsData.DrumsContainer.Drums_Array[index].DataByChannels.Count; setIndex++)
                        {
                            Quarerio.Energy.Common.enum_Energy_Meter_ChannelType channelType = drumsData.DrumsContainer.Drums_Array[index].DataByChannels[setIndex].Drum_ChannelType;
                            columnName = string.Format("colChannel{0}", (int)channelType);
                            int divider = 1;
                            // When the column has no stored divider, the value is shown unscaled.
                            if (drumsDataTable.Columns[columnName].ExtendedProperties["divider"] != null)
                            {
                                divider = (int)drumsDataTable.Columns[columnName].ExtendedProperties["divider"];
                            }
                            double val = Convert.ToDouble(drumsData.DrumsContainer.Drums_Array[index].DataByChannels[setIndex].Drum_value / divider);
                            // ToString uses the current culture, so the decimal separator follows
                            // the user's settings.
                            row[columnName] = val.ToString();
                        }
                        // A drum without channels gets no row and uses up no number.
                        drumsDataTable.Rows.Add(row);
                    }
                }
            }
            else if (CountCommands == 0 && drumsDataTable.Rows.Count == 0)
            {
                Common.SetDataNotExist(ref drumsDataTable);
            }

            // Показать датасет
            Common.SetDataSource(this, _drumsEnergyParams, drumsDataTable, dataGridView);
        }
        /// <summary>
        /// Reached from the last reply or from the timeout, whichever comes first.
        /// </summary>
        private void Complete()
        {
            // Включить кнопки
            Common.SetEnabled(btnRead, true);
            Common.SetEnabled(button1_export, true);

            if (_controller != null)
            {
                // Dropping the handler stops late replies from changing this control after
                // completion.
                _controller.OnDrumsHnd = null;
                // Disconnects only when the client manager has no other work running, so other
                // operations sharing the connection are not cut off.
                if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
                {
                    _controller.Disconnect();
                }
            }
        }

        /// <summary>
        /// Инициализация параметров окна
        /// </summary>
        /// <param name="drumsEnergyParams">Параметры барабана</param>
        private void Init(ref DrumsEnergyParams drumsEnergyParams)
        {
            // Параметры устройства
            _drumsEnergyParams = drumsEnergyParams;
            // Получение интерфейса устройства
            _controller = Common.GetController(_drumsEnergyParams);

            // Отобразить данные барабанов
            Common.SetDataSource(this, _drumsEnergyParams, _drumsEnergyParams.Data, dataGridView);
        }
        #endregion Дополнительные функции

        #region Свойства
        /// <summary>
        /// Кол-во команд
        /// </summary>
        private int CountCommands
        {
            get
            {
                // Locks on the control instance itself.
                lock (this)
                {
                    return _countCommands;
                }
            }
            set
            {
                lock (this)
                {
                    _countCommands = value;
                }
            }
        }

        #endregion Свойства

        /// <summary>
        /// Exports the grid with the dates as shown in the pickers, not the range after
        /// SetDateRange adjusted it.
        /// </summary>
        private void button1_export_Click(object sender, EventArgs e)
        {
            HtmlTableExporter.MakeReport(_drumsEnergyParams, _drumsEnergyParams.Tooltip, dataGridView, dtpDateStart.Value, dtpDateEnd.Value);
        }

        #region Component Designer generated code
        private IContainer components = null;
        private GroupBox gbxParams;
        private ImageList imageList;
        private Timer tmTimeout;
        private DataGridView dataGridView;
        private Panel panel1;
        private Button btnRead;
        private Label label2;
        private DateTimePicker dtpDateEnd;
        private Label label1;
        private DateTimePicker dtpDateStart;
        private Button button1_export;

        /// <summary>
        /// Освободить ресурсы
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The timer and image list are created with components, so disposing the container
            // disposes them too.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Export starts disabled and is enabled only by Complete, so it becomes available after a
        /// read finishes or times out.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DrumsEnergyControl));
            this.gbxParams = new GroupBox();
            this.dataGridView = new DataGridView();
            this.panel1 = new Panel();
            this.button1_export = new Button();
            this.imageList = new ImageList(this.components);
            this.btnRead = new Button();
            this.label2 = new Label();
            this.dtpDateEnd = new DateTimePicker();
            this.label1 = new Label();
            this.dtpDateStart = new DateTimePicker();
            this.tmTimeout = new Timer(this.components);
            this.gbxParams.SuspendLayout();
            ((ISupportInitialize)(this.dataGridView)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbxParams
            // 
            this.gbxParams.Controls.Add(this.dataGridView);
            this.gbxParams.Controls.Add(this.panel1);
            this.gbxParams.Dock = DockStyle.Fill;
            this.gbxParams.Location = new Point(0, 0);
            this.gbxParams.Name = "gbxParams";
            this.gbxParams.Size = new Size(509, 205);
            this.gbxParams.TabIndex = 0;
            this.gbxParams.TabStop = false;
            this.gbxParams.Text = "Показания барабанов";
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Dock = DockStyle.Fill;
            this.dataGridView.Location = new Point(3, 72);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.Size = new Size(503, 130);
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
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(3, 16);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(503, 56);
            this.panel1.TabIndex = 3;
            // 
            // button1_export
            // 
            this.button1_export.Enabled = false;
            this.button1_export.ImageAlign = ContentAlignment.MiddleLeft;
            this.button1_export.ImageIndex = 1;
            this.button1_export.ImageList = this.imageList;
            this.button1_export.Location = new Point(410, 20);
            this.button1_export.Name = "button1_export";
            this.button1_export.Size = new Size(75, 23);
            this.button1_export.TabIndex = 8;
            this.button1_export.Text = "Экспорт";
            this.button1_export.TextAlign = ContentAlignment.MiddleRight;
            this.button1_export.UseVisualStyleBackColor = true;
            this.button1_export.Click += new EventHandler(this.button1_export_Click);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = Color.Magenta;
            this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
            this.imageList.Images.SetKeyName(1, "html_export.ico");
            // 
            // btnRead
            // 
            this.btnRead.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnRead.ImageIndex = 0;
            this.btnRead.ImageList = this.imageList;
            this.btnRead.Location = new Point(312, 20);
            this.btnRead.Name = "btnRead";
            this.btnRead.Size = new Size(75, 23);
            this.btnRead.TabIndex = 4;
            this.btnRead.Text = "Считать";
            this.btnRead.TextAlign = ContentAlignment.MiddleRight;
            this.btnRead.UseVisualStyleBackColor = true;
            this.btnRead.Click += new EventHandler(this.btnRead_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(165, 5);
            this.label2.Name = "label2";
            this.label2.Size = new Size(81, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Конечная дата";
            // 
            // dtpDateEnd
            // 
            this.dtpDateEnd.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            this.dtpDateEnd.Location = new Point(168, 21);
            this.dtpDateEnd.Name = "dtpDateEnd";
            this.dtpDateEnd.Size = new Size(132, 20);
            this.dtpDateEnd.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(14, 5);
            this.label1.Name = "label1";
            this.label1.Size = new Size(88, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Начальная дата";
            // 
            // dtpDateStart
            // 
            this.dtpDateStart.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            this.dtpDateStart.Location = new Point(17, 21);
            this.dtpDateStart.Name = "dtpDateStart";
            this.dtpDateStart.Size = new Size(132, 20);
            this.dtpDateStart.TabIndex = 0;
            // 
            // tmTimeout
            // 
            this.tmTimeout.Interval = 1000;
            this.tmTimeout.Tick += new EventHandler(this.tmTimeout_Tick);
            // 
            // DrumsEnergyControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.gbxParams);
            this.Name = "DrumsEnergyControl";
            this.Size = new Size(509, 205);
            this.gbxParams.ResumeLayout(false);
            ((ISupportInitialize)(this.dataGridView)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
