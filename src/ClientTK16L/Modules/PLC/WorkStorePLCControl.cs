/*
 * Lets the user request an M225JournalWork journal for a date range from the controller tied to
 * the current params, shows its events in the grid, and exports them through HtmlTableExporter. A
 * read is asynchronous. btnRead_Click sends the request, registers OnReadWorkStore as the
 * controller's callback and arms tmTimeout. Whichever comes first, the reply or the timer tick,
 * ends in Complete, which re-enables the buttons, unhooks the callback and may disconnect. Init
 * must run before a read, because it supplies the params object and the controller that
 * btnRead_Click needs.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Quarerio.Energy.PLC;
using Quarerio.Energy.PLC.DM;
using Quarerio.Energy.PLC.M225;
using Quarerio.Public;
using SettingsAttribute = Quarerio.Common.Shared.SettingsAttribute;

namespace ClientTK16L.Modules.PLC
{
    public partial class WorkStorePLCControl : UserControl
    {
        /// <summary>
        /// Null when Init found no controller for the params; btnRead_Click then does nothing and
        /// tmTimeout_Tick shows no error.
        /// </summary>
        private ControllerBase _controller;
        /// <summary>
        /// Replaced by Init with the caller's object; the grid binds to its Data table, so reads
        /// write into the caller's params.
        /// </summary>
        private WorkStorePLCParams _workStorePLCParams = new WorkStorePLCParams();

        public WorkStorePLCControl()
        {
            InitializeComponent();

            dtpDateStart.Value = DateTime.Now;
            dtpDateEnd.Value = DateTime.Now;
        }

        /// <summary>
        /// Moves the single shared instance into ownerControl, removing whatever controls it held,
        /// then binds it to the given params; does nothing when either argument is null.
        /// </summary>
        public static void ShowData(Control ownerControl, ref WorkStorePLCParams workStorePLCParams)
        {
            if ((ownerControl == null) || (workStorePLCParams == null))
                return;

            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_workStorePLCControl);
            _workStorePLCControl.Dock = DockStyle.Fill;
            _workStorePLCControl.Init(ref workStorePLCParams);
        }

        public void ShowData(ref WorkStorePLCParams workStorePLCParams)
        {
            Init(ref workStorePLCParams);
        }

        private void btnRead_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;

            // Stays false on every early return or exception, so the finally block calls Complete
            // to restore the buttons; once the request is sent, Complete is left to the reply or
            // the timeout.
            bool started = false;
            try
            {
                Common.Log(string.Format("Чтение журнала работы концентратора PLC, LineInfoTK16L={0}, AnswerTimeout={1}",
                                         _controller.LineInfoTK16L, _controller.AnswerTimeout));

                Common.SetEnabled(btnRead, false);
                Common.SetEnabled(btnExport, false);

                // Rows and columns are both cleared so ShowWorkStorePLC rebuilds the column set
                // and numbers the new events from 1.
                _workStorePLCParams.Data.Clear();
                _workStorePLCParams.Data.Columns.Clear();
                Common.SetDataSource(this, _workStorePLCParams, _workStorePLCParams.Data, dataGridView);

                // Connects only when not already connected; a failed connect ends the click here.
                if (!_controller.Connected && !_controller.Connect(true))
                    return;

                DevicePLCParams _devicePLCParams = (DevicePLCParams) Common.GetParentParams(_workStorePLCParams,
                                                                                            ItemType.DevicePLC);
                if (_devicePLCParams == null)
                    return;

                // Set before the request goes out so that a reply has a handler to reach.
                _controller.OnReadWorkStorePLCHnd = OnReadWorkStore;

                var _dateStart = dtpDateStart.Value;
                var _dateEnd = dtpDateEnd.Value;
                // The dates are passed by reference and may be adjusted, and the log below shows
                // the values actually sent.
                Common.SetDateRange(ref _dateStart, ref _dateEnd);

                Common.Log(string.Format(
                    "Чтение журнала работы концентратора PLC, DeviceID={0}, DateStart={1}, DateEnd={2}",
                    _devicePLCParams.DeviceParams.Id, _dateStart, _dateEnd));

                // The device id is sent as text; a false return means the request was not started,
                // so no timer is armed.
                if (!_controller.ClientPLC.ReadWorkStore(_devicePLCParams.DeviceParams.Id.ToString(), true, 0, _dateStart, _dateEnd))
                {
                    Common.LogError("Ошибка чтения журнала работы концентратора PLC");
                    return;
                }

                SetTimeout();
                started = true;
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение журнала работы концентратора PLC", ex);
            }
            finally
            {
                if (!started)
                    Complete();
            }
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            HtmlTableExporter.MakeReport(_workStorePLCParams, _workStorePLCParams.Tooltip, dataGridView,
                                         dtpDateStart.Value, dtpDateEnd.Value);
        }

        private void OnReadWorkStore(Quarerio.Public.Exceptions.TMy_Exception exc, ErrorCode errorCode, bool overflow,
                                     M225JournalWork workStore)
        {
            // The reply can arrive on a non-UI thread; the method re-enters itself through Invoke
            // on the control's thread and returns, so the grid and timer are only touched on the
            // UI thread.
            if (InvokeRequired)
            {
                var _onReadWorkStore = new OnReadWorkStoreHandler(OnReadWorkStore);
                Invoke(_onReadWorkStore, new object[] {exc, errorCode, overflow, workStore});
                return;
            }

            try
            {
                Common.Log(string.Format(
                    "Завершение чтения журнала работы концентратора PLC, Exception={0}, ErrorCode={1}, Overflow={2}, WorkStore=({3})",
                    ((exc != null) ? exc.Message : ""), (int) errorCode, overflow,
                    Quarerio.Energy.PLC.DM.Common.WorkStoreToStr(workStore)));
                // Stopping the timer first keeps a later tick from reporting no answer after a
                // reply has been handled.
                tmTimeout.Enabled = false;

                if (exc != null)
                {
                    Common.ShowException("Чтение журнала работы концентратора PLC", exc);
                    return;
                }

                if (errorCode != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка чтения журнала работы концентратора PLC, ErrorCode={0}",
                                                  (int) errorCode));
                    Common.ShowError(string.Format("Ошибка чтения журнала работы концентратора PLC.\r\n {0}",
                                                   ErrorMessage.GetErrorMessage(errorCode)));
                    return;
                }

                DevicePLCParams devicePLCParams = (DevicePLCParams) Common.GetParentParams(
                    _workStorePLCParams, ItemType.DevicePLC);

                // A journal for a different device id is logged and dropped without touching the
                // table; the check is skipped when either the device params or the journal is
                // null.
                if ((devicePLCParams != null) && (workStore != null) && (devicePLCParams.DeviceParams.Id != workStore.M225ID))
                {
                    Common.LogWarning(string.Format(
                        "Получен журнал работы концентратора другого концентратора, Current={0}, Read={1}",
                        devicePLCParams.DeviceParams.Id, workStore.M225ID));
                    return;
                }

                _workStorePLCParams.WorkStore = workStore;
                ShowWorkStorePLC(_workStorePLCParams.WorkStore);

                Common.Log("Чтение журнала работы концентратора PLC - ОК");
            }
            catch (Exception ex)
            {
                Common.ShowException("Чтение журнала работы концентратора", ex);
            }
            finally
            {
                // Runs on every path, including errors and the dropped journal, so the buttons are
                // re-enabled and the callback is cleared.
                Complete();
            }
        }

        private void tmTimeout_Tick(object sender, EventArgs e)
        {
            // Disabling first makes the timer a one-shot per read.
            tmTimeout.Enabled = false;

            if (_controller == null)
                return;

            Common.ShowError("Нет ответа");
            Complete();
        }

        private void SetTimeout()
        {
            tmTimeout.Enabled = false;
            // Interval is in milliseconds: with AnswerTimeout 3000 it becomes 4000, one second
            // beyond the controller's own wait; without a controller it stays 1000.
            tmTimeout.Interval = 1000;

            if (_controller != null)
                tmTimeout.Interval = _controller.AnswerTimeout + 1000;

            tmTimeout.Enabled = true;
        }

        private void ShowWorkStorePLC(M225JournalWork workStore)
        {
            DataTable _dataTable = _workStorePLCParams.Data;

            // A missing or empty journal keeps any existing rows; only an empty table is passed to
            // SetDataNotExist before rebinding.
            if ((workStore == null) || (workStore.EventsList == null) || (workStore.EventsList.Count == 0))
            {
                if ((_dataTable.Rows.Count == 0))
                    Common.SetDataNotExist(ref _dataTable);

                Common.SetDataSource(this, _workStorePLCParams, _dataTable, dataGridView);
                return;
            }

            string _columnName = "colNumber";
            DataColumn _column = new DataColumn(_columnName, typeof (Int32));
            _column.Caption = "№";

            // Each column is added only if absent, so repeated calls keep a single set of four
            // columns.
            if (_dataTable.Columns.IndexOf(_columnName) == -1)
                _dataTable.Columns.Add(_column);

            _columnName = "colDate";
            _column = new DataColumn(_columnName, typeof (string));
            _column.Caption = "Дата";

            if (_dataTable.Columns.IndexOf(_columnName) == -1)
                _dataTable.Columns.Add(_column);

            _columnName = "colEvent";
            _column = new DataColumn(_columnName, typeof (string));
            _column.Caption = "Событие";

            if (_dataTable.Columns.IndexOf(_columnName) == -1)
                _dataTable.Columns.Add(_column);

            _columnName = "colInfo";
            _column = new DataColumn(_columnName, typeof (string));
            _column.Caption = "Информация";

            if (_dataTable.Columns.IndexOf(_columnName) == -1)
                _dataTable.Columns.Add(_column);

            for (int n = 0; n < workStore.EventsList.Count; n++)
            {
                DataRow _dataRow = _dataTable.NewRow();

                // Numbering continues from the rows already present: three events into an empty
                // table get 1, 2 and 3, while the same events after two existing rows get 3, 4 and
                // 5.
                _dataRow["colNumber"] = (_dataTable.Rows.Count + 1);
                _dataRow["colDate"] = string.Format("{0:dd.MM.yyyy HH:mm:ss}", workStore.EventsList[n].EvtDt);
                _dataRow["colEvent"] = SettingsAttribute.EnumToStr(workStore.EventsList[n].EvtCode);
                _dataRow["colInfo"] = workStore.EventsList[n].GetInfo();

                _dataTable.Rows.Add(_dataRow);
            }

            Common.SetDataSource(this, _workStorePLCParams, _dataTable, dataGridView);
        }

        private void Complete()
        {
            Common.SetEnabled(btnRead, true);
            Common.SetEnabled(btnExport, true);

            if (_controller != null)
            {
                _controller.OnReadWorkStorePLCHnd = null;

                // Disconnects only when the client manager reports a connection and no other work
                // is running, so a connection still in use elsewhere stays open.
                if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
                    _controller.Disconnect();
            }
        }

        /// <summary>
        /// Runs on each ShowData; it swaps in the new params and its controller, then rebinds the
        /// grid to that params' Data.
        /// </summary>
        private void Init(ref WorkStorePLCParams workStorePLCParams)
        {
            _workStorePLCParams = workStorePLCParams;

            _controller = Common.GetController(_workStorePLCParams);
            Common.SetDataSource(this, _workStorePLCParams, _workStorePLCParams.Data, dataGridView);
        }

        /// <summary>
        /// Created once with the type and reused by the static ShowData for every params object.
        /// </summary>
        private static WorkStorePLCControl _workStorePLCControl = new WorkStorePLCControl();

        private delegate void OnReadWorkStoreHandler(Quarerio.Public.Exceptions.TMy_Exception exc, ErrorCode errorCode, bool overflow,
                                                     M225JournalWork workStore);
    }
}
