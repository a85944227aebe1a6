using System;
using ProtocolTK16L.DeviceTK16L;
using System.Data;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Public.Exceptions;

using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Energy.PLC.DM.Protocol;

namespace ClientTK16L.Modules.Energy
{
    #region Control
    public partial class CommandStoreControl : UserControl
    {
        #region Поля

        private ControllerBase _controller = null;

        #endregion


        #region Конструктор

        public CommandStoreControl()
        {
            InitializeComponent();

            dtpDateStart.Value = DateTime.Now;
            dtpDateEnd.Value = DateTime.Now;
        }

        #endregion


        #region Глобальные поля

        private CommandStoreParams _commandStoreParams = new CommandStoreParams();
        /// <summary>
        /// One shared instance is created when the type is first used. Every params node is shown
        /// in this same control, and Init switches its params and controller each time.
        /// </summary>
        private static CommandStoreControl _commandStoreControl = new CommandStoreControl();

        #endregion


        #region Обработчики событий

        public static void ShowData(Control ownerControl, ref CommandStoreParams commandStoreParams)
        {
            if (ownerControl == null || commandStoreParams == null)
            {
                return;
            }

            // The owner is emptied before the shared control is added, so it never holds this
            // control twice.
            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_commandStoreControl);
            _commandStoreControl.Dock = DockStyle.Fill;
            _commandStoreControl.Init(ref commandStoreParams);
        }

        private void btnRead_Click(object sender, EventArgs e)
        {
            if (_controller == null)
            {
                return;
            }

            // This becomes true only once the asynchronous read has started. After that, Complete
            // is left to the reply callback or the timeout. Before that, the finally block calls
            // it, and early returns pass through the finally as well.
            bool isReadBegin = false;

            try
            {
                Common.Log(String.Format("Чтение журнала команд счетчика, LineInfoTK16L={0}, AnswerTimeout={1}",
                                         _controller.LineInfoTK16L, _controller.AnswerTimeout));

                Common.SetEnabled(btnRead, false);
                Common.SetEnabled(btnExport, false);
                // Rows and columns are both cleared, so a failed or mismatched read leaves an
                // empty grid rather than the previous meter's journal.
                _commandStoreParams.Data.Clear();
                _commandStoreParams.Data.Columns.Clear();
                Common.SetDataSource(this, _commandStoreParams, _commandStoreParams.Data, dataGridView);

                if (!_controller.Connected && !_controller.Connect(true))
                {
                    return; 
                }
                
                // Проверка ID концентратора и счетчика
                PointEnergyParams pointParams = (PointEnergyParams)Common.GetParentParams(_commandStoreParams, ItemType.PointEnergy);

                if (pointParams == null)
                {
                    return;
                }

                MeterEnergyParams meterParams = (MeterEnergyParams)Common.GetParentParams(_commandStoreParams, ItemType.MeterEnergy);

                if (meterParams == null)
                {
                    return;
                }

                // Чтение журнала команд
                _controller.OnReadMeterDirectCommandsStoreHnd = OnReadCommandStore;
                
                DateTime dateStart = dtpDateStart.Value;
                DateTime dateEnd = dtpDateEnd.Value;
                // The range may be adjusted here by ref. The adjusted values are what get sent and
                // logged.
                Common.SetDateRange(ref dateStart, ref dateEnd);

                // Elements are filled in place without `new`, which works only while
                // MeterCommandParams is a value type.
                var meterCommandParamsList = new MeterCommandParams[1];
                meterCommandParamsList[0].MeterID = int.Parse(meterParams.SerialNumber);
                meterCommandParamsList[0].StartDT = dateStart;
                meterCommandParamsList[0].EndDT = dateEnd;
                meterCommandParamsList[0].CommandIDList = null;

                Common.Log(
                    String.Format(
                        "Чтение журнала команд счетчика, DeviceID={0}, SerialNumber={1}, DateStart={2}, DateEnd={3}",
                        pointParams.ID, meterParams.SerialNumber, dateStart, dateEnd));

                if (!_controller.ClientEnergy.ReadDirectCommandsStore(pointParams.ID, true, 0, 
                                                            meterCommandParamsList))
                {
                    Common.LogError("Ошибка чтения журнала команд счетчика");
                    return;
                }

                // The timer is armed only after the request has been accepted, so a rejected
                // request never produces a "no answer" message.
                SetTimeout();
                isReadBegin = true;
            }
            catch (Exception exception)
            {
                Common.ShowException("Чтение журнала команд счетчика", exception);
            }
            finally
            {
                if (!isReadBegin)
                {
                    Complete();
                }
            }
        }

        private delegate void OnReadCommandStoreHandler(TMy_Exception exc, ErrorCode errorCode, bool overflow, 
                                                        ConsumerMeterDirectCommandsStore[] meterCommandList);

        private void OnReadCommandStore(TMy_Exception exc, ErrorCode errorCode, bool overflow,
                                        ConsumerMeterDirectCommandsStore[] meterCommandList)
        {
            // The reply may arrive on a non-UI thread. Invoke re-enters this method synchronously
            // on the UI thread before any control is touched.
            if (InvokeRequired)
            {
                var handler = new OnReadCommandStoreHandler(OnReadCommandStore);
                Invoke(handler, new object[] {exc, errorCode, overflow, meterCommandList});
            }
            else
            {
                try
                {
                    Common.Log(
                        String.Format(
                            "Завершение чтения журнала команд счетчика, Exception={0}, ErrorCode={1}, Overflow={2}, MeterCommandList=({3})",
                            exc != null ? exc.Message : "", (int)errorCode, overflow,
                            Quarerio.Energy.PLC.DM.Common.MeterCommandListToStr(meterCommandList)));

                    // The timer is stopped first so the timeout cannot report "no answer" after a
                    // reply has already come in.
                    tmTimeout.Enabled = false;

                    if (exc != null)
                    {
                        Common.ShowException("Чтение журнала команд счетчика", exc);
                        return;
                    }

                    if (errorCode != ErrorCode.OK)
                    {
                        Common.LogError(String.Format("Ошибка чтения журнала команд счетчика, ErrorCode={0}", (int)errorCode));
                        Common.ShowError(String.Format("Ошибка чтения журнала команд счетчика.\r\n {0}",
                                                       ErrorMessage.GetErrorMessage(errorCode)));
                        return;
                    }

                    // Вывод журнала
                    ConsumerMeterDirectCommandsStore commandStore = null;

                    // Only the first entry is used, because the request names a single meter.
                    if (DataUtils.Length(meterCommandList) > 0)
                    {
                        commandStore = meterCommandList[0];
                    }

                    MeterEnergyParams meterParams = (MeterEnergyParams)Common.GetParentParams(_commandStoreParams, ItemType.MeterEnergy);

                    // A journal for a different serial is dropped with a warning, and the grid
                    // stays cleared. The check is skipped when either side is null.
                    if (meterParams != null && commandStore != null && 
                        meterParams.SerialNumber != commandStore.MeterSerial.ToString())
                    {
                        Common.LogWarning(String.Format(
                            "Получен журнал команд другого счетчика, Current={0}, Read={1}",
                            meterParams.SerialNumber, commandStore.MeterSerial));
                        return;
                    }

                    ShowCommandStore(commandStore);

                    Common.Log("Чтение журнала команд счетчика - ОК");
                }
                catch (Exception exception)
                {
                    Common.ShowException("Чтение журнала команд", exception);
                }
                finally
                {
                    // This runs on every path, including the early returns for an exception or an
                    // error code.
                    Complete();
                }

            }
        }

        private void tmTimeout_Tick(object sender, EventArgs e)
        {
            // The timer is disabled so it fires only once per request.
            tmTimeout.Enabled = false;

            if (_controller == null)
            {
                return;
            }

            Common.ShowError("Нет ответа");
            Complete();
        }

        #endregion

        
        #region Методы

        private void SetTimeout()
        {
            // Disabling and then re-enabling restarts the countdown from the full interval.
            // Example: with AnswerTimeout = 5000 the wait is 6000 ms. Without a controller it is
            // 1000 ms.
            tmTimeout.Enabled = false;
            tmTimeout.Interval = 1000;

            if (_controller != null)
            {
                tmTimeout.Interval = _controller.AnswerTimeout + 1000;
            }

            tmTimeout.Enabled = true;
        }

        // Вывод журнала команд счетчика
        private void ShowCommandStore(ConsumerMeterDirectCommandsStore commandStoreData)
        {
            DataTable table = _commandStoreParams.Data;

            // A null store, a null command list and an empty command list are all treated as "no
            // data". The not-exist marker is set only on a table that has no rows.
            if (commandStoreData == null || commandStoreData.CommandsStore == null || 
                commandStoreData.CommandsStore.Count == 0)
            {
                if (table.Rows.Count == 0)
                {
                    Common.SetDataNotExist(ref table);
                }

                Common.SetDataSource(this, _commandStoreParams, table, dataGridView);
                return;
            }

            // Создаем столбцы
            string colName = "colNumber";
            DataColumn column = new DataColumn(colName, typeof(Int32));
            column.Caption = "№";
            // Each column is added only if it is missing, so repeated calls keep the existing
            // schema. The order of these blocks sets the column order in the grid and the report.
            if (table.Columns.IndexOf(colName) == -1)
            {
                table.Columns.Add(column);
            }

            colName = "colDate";
            column = new DataColumn(colName, typeof(String));
            column.Caption = "Дата";
            if (table.Columns.IndexOf(colName) == -1)
            {
                table.Columns.Add(column);
            }

            colName = "colState";
            column = new DataColumn(colName, typeof(String));
            column.Caption = "Состояние";
            if (table.Columns.IndexOf(colName) == -1)
            {
                table.Columns.Add(column);
            }

            colName = "colDateDone";
            column = new DataColumn(colName, typeof(String));
            column.Caption = "Дата выполнения";
            if (table.Columns.IndexOf(colName) == -1)
            {
                table.Columns.Add(column);
            }

            colName = "colMode";
            column = new DataColumn(colName, typeof(String));
            column.Caption = "Приоритет";
            if (table.Columns.IndexOf(colName) == -1)
            {
                table.Columns.Add(column);
            }

            colName = "colIdent";
            column = new DataColumn(colName, typeof(String));
            column.Caption = "Идентификатор";
            if (table.Columns.IndexOf(colName) == -1)
            {
                table.Columns.Add(column);
            }

            colName = "colCommand";
            column = new DataColumn(colName, typeof(String));
            column.Caption = "Команда";
            if (table.Columns.IndexOf(colName) == -1)
            {
                table.Columns.Add(column);
            }

            colName = "colAnswer";
            column = new DataColumn(colName, typeof(String));
            column.Caption = "Ответ";
            if (table.Columns.IndexOf(colName) == -1)
            {
                table.Columns.Add(column);
            }

            colName = "colLifeTime";
            column = new DataColumn(colName, typeof(DateTime));
            column.Caption = "Время жизни";
            if (table.Columns.IndexOf(colName) == -1)
            {
                table.Columns.Add(column);
            }

            // Выводим строки
            for (int row = 0; row < commandStoreData.CommandsStore.Count; row++)
            {
                DataRow dataRow = table.NewRow();
                // Numbering is 1-based and continues after existing rows. Example: with 3 rows
                // already present, the next row gets 4.
                dataRow["colNumber"] = table.Rows.Count + 1;
                dataRow["colDate"] = String.Format("{0:dd.MM.yyyy HH:mm:ss}", commandStoreData.CommandsStore[row].CmdDt);
                dataRow["colState"] = SettingsAttribute.EnumToStr(commandStoreData.CommandsStore[row].Status);
                dataRow["colDateDone"] = "";

                // A completion date is shown only for commands that are neither queued nor in
                // process. Otherwise the cell stays empty.
                if (commandStoreData.CommandsStore[row].Status != EConsumerMeterCommandStatus.InQuery &&
                    commandStoreData.CommandsStore[row].Status != EConsumerMeterCommandStatus.InProcess)
                {
                    dataRow["colDateDone"] = String.Format("{0:dd.MM.yyyy HH:mm:ss}",
                                                           commandStoreData.CommandsStore[row].DoneDt);
                }

                dataRow["colMode"] = SettingsAttribute.EnumToStr(commandStoreData.CommandsStore[row].priority);
                // The identifier is shown in uppercase hex. Example: 255 becomes "FF".
                dataRow["colIdent"] = commandStoreData.CommandsStore[row].ServerId.ToString("X");
                dataRow["colCommand"] = commandStoreData.CommandsStore[row].outData.DataToStr();
                dataRow["colAnswer"] = commandStoreData.CommandsStore[row].inData.DataToStr();
                // The column is typed DateTime, so the grid formats this value itself instead of
                // using the string pattern above.
                dataRow["colLifeTime"] = commandStoreData.CommandsStore[row].LifeTimeDt;

                table.Rows.Add(dataRow);
            }

            Common.SetDataSource(this, _commandStoreParams, table, dataGridView);
        }


        /// <summary>
        /// This re-enables the buttons and detaches the reply handler. It disconnects only when the
        /// client manager is connected and has no other work running.
        /// </summary>
        private void Complete()
        {
            Common.SetEnabled(btnRead, true);
            Common.SetEnabled(btnExport, true);

            if (_controller != null)
            {
                _controller.OnReadMeterDirectCommandsStoreHnd = null;

                if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
                {
                    _controller.Disconnect();
                }
            }
        }

        private void Init(ref CommandStoreParams commandStoreParams)
        {
            _commandStoreParams = commandStoreParams;
            // The controller may be null. In that case reading does nothing.
            _controller = Common.GetController(_commandStoreParams);
            Common.SetDataSource(this, _commandStoreParams, _commandStoreParams.Data, dataGridView);
        }

        #endregion


        private void btnExport_Click(object sender, EventArgs e)
        {
            // The report gets the current picker values, not necessarily the range that was
            // adjusted and sent.
            HtmlTableExporter.MakeReport(_commandStoreParams, _commandStoreParams.Tooltip, dataGridView,
                                         dtpDateStart.Value, dtpDateEnd.Value);
        }
 }
    #endregion

}
