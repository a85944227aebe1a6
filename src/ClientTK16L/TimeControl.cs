/*
 * Shows a controller's clock and time-sync status in read-only fields and lets the user ask the
 * controller to set its time. The static ShowData hosts one shared instance in an owner control
 * and calls Init, which binds a TimeParams object and its controller, shows the stored values and
 * enables the buttons. Each button handler disables both buttons, connects if needed, registers a
 * reply callback on the controller, sends the request and then arms tmTimeout. The reply callback
 * (OnReadTime or OnSetTime) or the timer tick stops the timer and calls Complete, which re-enables
 * the buttons and may disconnect. Replies can arrive on another thread, so the callbacks and the
 * UI-updating helpers re-enter themselves on the UI thread through Invoke.
 */
using System;
using System.Windows.Forms;
using Quarerio.TK16L.ProtocolModule;
using Quarerio.Common.Shared;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using ConfigTK16L;
using static Quarerio.Common.Shared.API;
using Quarerio.TK16L.Kernel;

namespace ClientTK16L
{
    public partial class TimeControl : UserControl
    {
        /// <summary>
        /// Set by Init from the bound parameters; until Init runs it is null and the button, reply
        /// and timer handlers return without doing anything.
        /// </summary>
        private ControllerBase _controller;
        #region TimeControl()

        public TimeControl()
        {
            InitializeComponent();

            // A set TestRtc bit (-rtc) reveals the RTC button, which is hidden by default in the
            // designer.
            if ((Common.ProgramMode & ProgramMode.TestRtc) > 0)
            {
                btnReadTimeRtc.Visible = true;
            }
        }
        #endregion // TimeControl()

        #region ShowData(ownerControl, ref timeParams)

        /// <summary>
        /// Created once when the class is first used. The static ShowData re-hosts this same
        /// instance on every call and rebinds its parameters and controller instead of building a
        /// new control.
        /// </summary>
        private static readonly TimeControl _timeControl = new TimeControl();
        /// <summary>
        /// Returns when either argument is null. Otherwise it removes all of the owner's current
        /// children, adds the shared instance docked to fill the owner, and binds it to the given
        /// parameters.
        /// </summary>
        public static void ShowData(Control ownerControl, ref TimeParams timeParams)
        {
            if (ownerControl == null || timeParams == null) return;

            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_timeControl);
            _timeControl.Dock = DockStyle.Fill;
            _timeControl.Init(ref timeParams);
        }

        /// <summary>
        /// Rebinds this instance to new parameters without changing where it is hosted.
        /// </summary>
        public void ShowData(ref TimeParams timeParams)
        {
            Init(ref timeParams);
        }
        #endregion // ShowData(ownerControl, ref timeParams)

        #region btnReadTime_Click(sender, e)

        /// <summary>
        /// Init replaces this with the caller's own object, so the writes in ShowTime update the
        /// same TimeParams the caller holds.
        /// </summary>
        private TimeParams _timeParams = new TimeParams();
        /// <summary>
        /// A reused helper that turns the controller's time-zone string into the text shown in
        /// tbxTimeZone.
        /// </summary>
        private readonly RemoteAdmin.Client.TimeZone _timeZone = new RemoteAdmin.Client.TimeZone();
        /// <summary>
        /// Starts an asynchronous read of the controller's time and sync state. The result arrives
        /// later in OnReadTime, or tmTimeout_Tick fires if no reply comes.
        /// </summary>
        private void btnReadTime_Click(object sender, EventArgs e)
        {
            if (_controller == null) return;

            var paramsLog = string.Format("LineInfoRemoteAdmin={0}" +
                ", AnswerTimeout={1}"
                , _controller.LineInfoRemoteAdmin
                , _controller.AnswerTimeout);

            // Set only after the request is sent and the timer is armed. On any earlier return or
            // exception, no reply or timeout will call Complete, so the finally block has to
            // restore the buttons itself.
            var completed = false;
            try
            {
                Common.SetEnabled(btnReadTime, false);
                Common.SetEnabled(btnSetTime, false);

                // Connects only when no connection is open yet. If the connect fails, the method
                // returns and the finally block re-enables the buttons.
                if (!_controller.Connected && !_controller.Connect(true))
                {
                    return;
                }
                // The callback is registered before the request is sent, so a fast reply still
                // reaches this control.
                _controller.OnTimeSourceStateHnd = OnReadTime;
                Common.Log(string.Format("Чтение времени, {0}", paramsLog));
                if (!_controller.ClientEnergy.GetTimeSourceState())
                {
                    Common.LogError(string.Format("Ошибка чтения времени, {0}", paramsLog));
                    return;
                }

                // The request is now in flight. From here on, the reply or the timeout ends the
                // operation through Complete.
                SetTimeout();
                completed = true;
            }
            #region Обработка исключительных ситуаций
            catch (Exception ex)
            {
                Common.ShowException(string.Format("Чтение времени, {0}", paramsLog), ex);
                // After an exception the connection is closed, so the next click starts with a
                // fresh Connect.
                _controller.Disconnect();
            }
            #endregion
            finally
            {
                if (!completed)
                {
                    SetState(Config.Params.UserType);
                }
            }
        }
        #endregion // btnReadTime_Click(sender, e)

        #region OnReadTime(clockSrcType, lastSetDtUtc, srcLinkState, lastClockOffset, tkTimeDataUtc, tkTimeZone, nullModuleResCode, processErr, exc)
        /// <summary>
        /// The signature OnReadTime uses to re-invoke itself on the UI thread.
        /// </summary>
        private delegate void OnReadTimeHandler(TimeSyncType clockSrcType, DateTime? lastSetDtUtc, TimeSyncLinkState srcLinkState, double lastClockOffset, DateTime? tkTimeDataUtc, string tkTimeZone, ResultCode nullModuleResCode, ErrorCode processErr, TMy_Exception exc);
        /// <summary>
        /// Reply callback for the time read. It reports a transport exception or an error code, or
        /// else stores and shows the values. Every path that gets past the controller check ends in
        /// Complete.
        /// </summary>
        private void OnReadTime(TimeSyncType clockSrcType, DateTime? lastSetDtUtc, TimeSyncLinkState srcLinkState, double lastClockOffset, DateTime? tkTimeDataUtc, string tkTimeZone, ResultCode nullModuleResCode, ErrorCode processErr, TMy_Exception exc)
        {
            // Invoke blocks the calling thread until the UI thread has run this same method with
            // the same arguments. The off-thread call then returns without doing anything else.
            if (InvokeRequired)
            {
                var onComplete = new OnReadTimeHandler(OnReadTime);
                Invoke(onComplete, new object[] { clockSrcType, lastSetDtUtc, srcLinkState, lastClockOffset, tkTimeDataUtc, tkTimeZone, nullModuleResCode, processErr, exc });
                return;
            }

            // The timer is stopped first so that a timeout cannot also report "no answer" for a
            // reply that was handled.
            tmTimeout.Enabled = false;
            if (_controller == null) return;

            var paramsLog = string.Format("LineInfoRemoteAdmin={0}" +
                ", AnswerTimeout={1}"
                , _controller.LineInfoRemoteAdmin
                , _controller.AnswerTimeout
        );
            try
            {
                if (exc != null)
                {
                    Common.ShowException(string.Format("Чтение времени, {0}", paramsLog), exc);
                    return;
                }

                // Both the process error and the result code must be OK for the reply to
                // be shown.
                if (processErr != ErrorCode.OK || nullModuleResCode != ResultCode.OK)
                {
                    Common.LogError(string.Format("Ошибка чтения времени, {0}, ErrorCode={1}, ResultCode={2}", paramsLog, (int)processErr, (int)nullModuleResCode));
                    Common.ShowError(string.Format("Ошибка чтения времени.\r\n {0}", ErrorMessage.GetErrorMessage(nullModuleResCode, processErr)));
                    return;
                }

                // This stamp of the local clock at reply time is what ShowTime compares with the
                // controller's time. For example, a stamp of 12:00:05 UTC against a controller
                // time of 12:00:02 shows 3.0 with the "Отстает на, с" label.
                _timeParams.SysDateTime = DateTime.UtcNow;
                ShowTime(true, tkTimeDataUtc, tkTimeZone, clockSrcType, srcLinkState, lastSetDtUtc, lastClockOffset);
                Common.Log(string.Format("Чтение времени - ОК, {0}, DateTime={1}, TimeZone={2}, TimeSyncType={3}, TimeSyncLinkState={4}, SyncDateTime={5}, SyncTimeOffset={6}"
                    , paramsLog
                    , tkTimeDataUtc
                    , tkTimeZone
                    , (int)clockSrcType
                    , (int)srcLinkState
                    , lastSetDtUtc
                    , lastClockOffset));
                Common.ShowInfo("Чтение времени - OK");
            }
            #region Обработка исключительных ситуаций
            catch (Exception ex)
            {
                Common.ShowException(string.Format("Чтение времени, {0}", paramsLog), ex);
            }
            #endregion
            finally
            {
                // Runs on the success, error and exception paths alike, so the buttons come back
                // after every reply.
                Complete();
            }
        }
        #endregion OnReadTime(clockSrcType, lastSetDtUtc, srcLinkState, lastClockOffset, tkTimeDataUtc, tkTimeZone, nullModuleResCode, processErr, exc)

        #region btnSetTime_Click(sender, e)
        /// <summary>
        /// Shows the set-time dialog first. If the dialog is cancelled, the method returns before
        /// any button or connection state changes. The limits and password from the dialog go to
        /// the controller unchanged.
        /// </summary>
        private void btnSetTime_Click(object sender, EventArgs e)
        {
            uint maxDeltaDtSec, minDeltaDtSec;
            ushort maxDelayChannel;
            string password;

            if (!SetTime.ShowSetTime(out maxDeltaDtSec, out minDeltaDtSec, out maxDelayChannel, out password))
                return;

            if (_controller == null) return;

            var paramsLog = string.Format("LineInfoRemoteAdmin={0}" +
                ", AnswerTimeout={1}"
                , _controller.LineInfoRemoteAdmin
                , _controller.AnswerTimeout);

            // Has the same role as in the read handler: if it is still false in finally, the
            // buttons are restored directly.
            var completed = false;
            try
            {
                Common.SetEnabled(btnReadTime, false);
                Common.SetEnabled(btnSetTime, false);

                if (!_controller.Connected && !_controller.Connect(true))
                {
                    return;
                }

                _controller.OnSetTimeHnd = OnSetTime;
                // Only the password's length is written to the log, and a null password is logged
                // as length 0.
                Common.Log(string.Format("Установка времени, {0}, MaxDeltaDT={1}, MinDeltaDT={2}, MaxDelayChannel={3}, PasswordLength={4}"
                    , paramsLog
                    , maxDeltaDtSec
                    , minDeltaDtSec
                    , maxDelayChannel
                    , password != null ? password.Length : 0));
                // A false result means the request was not sent, so no reply will arrive and the
                // timer is not armed.
                if (!_controller.ClientEnergy.SetTime(maxDeltaDtSec, minDeltaDtSec, maxDelayChannel, password))
                {
                    Common.LogError(string.Format("Ошибка установки времени, {0}", paramsLog));
                    return;
                }

                SetTimeout();
                completed = true;
            }
            #region Обработка исключительных ситуаций
            catch (Exception ex)
            {
                Common.ShowException(string.Format("Установка времени, {0}", paramsLog), ex);
                _controller.Disconnect();
            }
            #endregion
            finally
            {
                if (!completed)
                {
                    SetState(Config.Params.UserType);
                }
            }
        }
        #endregion // btnSetTime_Click(sender, e)

        #region OnSetTime(timeDelay, channelDelay, processErr, exc)
        /// <summary>
        /// The signature OnSetTime uses to re-invoke itself on the UI thread.
        /// </summary>
        private delegate void OnSetTimeHandler(long timeDelay, ushort channelDelay, ErrorCode processErr, TMy_Exception exc);
        /// <summary>
        /// Reply callback for the set-time request. The reported time delay and channel delay are
        /// added to every log line for this reply.
        /// </summary>
        private void OnSetTime(long timeDelay, ushort channelDelay, ErrorCode processErr, TMy_Exception exc)
        {
            if (InvokeRequired)
            {
                var onComplete = new OnSetTimeHandler(OnSetTime);
                Invoke(onComplete, new object[] { timeDelay, channelDelay, processErr, exc });
                return;
            }

            tmTimeout.Enabled = false;
            if (_controller == null) return;

            var paramsLog = string.Format("LineInfoRemoteAdmin={0}" +
                ", AnswerTimeout={1}"+
                ", TimeDelay={2}" +
                ", ChannelDelay={3}"
                , _controller.LineInfoRemoteAdmin
                , _controller.AnswerTimeout
                , timeDelay
                , channelDelay);
            try
            {
                if (exc != null)
                {
                    Common.ShowException(string.Format("Установка времени, {0}", paramsLog), exc);
                    return;
                }

                // MinDeltaFail is treated as a notice rather than an error: the clocks differ by
                // less than the minimum, so nothing was set. It must be checked before the general
                // non-OK branch, or it would be reported as a failure.
                if (processErr == ErrorCode.MinDeltaFail)
                {
                    Common.Log(string.Format("Установка времени не требуется, {0}", paramsLog));
                    Common.ShowInfo("Разбег времени меньше минимального разбега.\r\n Установка времени не требуется.");
                    return;
                }

                if (processErr != ErrorCode.OK)
                {
                    Common.LogError(string.Format("Ошибка установки времени, {0}, ErrorCode={1}", paramsLog, (int)processErr));
                    Common.ShowError(string.Format("Ошибка установки времени.\r\n {0}", ErrorMessage.GetErrorMessage(processErr)));
                    return;
                }

                Common.Log(string.Format("Установка времени - ОК, {0}", paramsLog));
                Common.ShowInfo("Установка времени - OK");
            }
            #region Обработка исключительных ситуаций
            catch (Exception ex)
            {
                Common.ShowException(string.Format("Установка времени, {0}", paramsLog), ex);
            }
            #endregion
            finally
            {
                Complete();
            }
        }
        #endregion // OnSetTime(timeDelay, channelDelay, processErr, exc)

        #region tmTimeout_Tick(sender, e)
        /// <summary>
        /// Fires when no reply has arrived within the armed interval. The timer disables itself, so
        /// it reports only once. Complete then restores the buttons as a reply would.
        /// </summary>
        private void tmTimeout_Tick(object sender, EventArgs e)
        {
            tmTimeout.Enabled = false;
            if (_controller == null) return;

            var paramsLog = string.Format("LineInfoRemoteAdmin={0}" +
                ", AnswerTimeout={1}"
                , _controller.LineInfoRemoteAdmin
                , _controller.AnswerTimeout);
            
            Common.ShowError(string.Format("Нет ответа, {0}", paramsLog));
            Complete();
        }
        #endregion // tmTimeout_Tick(sender, e)

        #region SetState(userType)
        private delegate void SetStateHandler( UserType userType);
        /// <summary>
        /// Reading is always enabled. Setting the time is enabled only for the Admin and Support
        /// user types. The method marshals to the UI thread because it is also reached from reply
        /// callbacks.
        /// </summary>
        private void SetState(UserType userType)
        {
            if (InvokeRequired)
            {
                var setState = new SetStateHandler(SetState);
                Invoke(setState, new object[] { userType });
                return;
            }
            btnReadTime.Enabled = true;
            btnSetTime.Enabled = userType == UserType.Admin || userType == UserType.Support;
        }
        #endregion // SetState(userType)

        #region SetTimeout()
        /// <summary>
        /// Disabling the timer before re-enabling it restarts the countdown. The interval is the
        /// controller's answer timeout plus 1000 ms, or 1000 ms without a controller. For example,
        /// an AnswerTimeout of 5000 gives 6000.
        /// </summary>
        private void SetTimeout()
        {
            tmTimeout.Enabled = false;
            tmTimeout.Interval = 1000;
            if (_controller != null)
            {
                tmTimeout.Interval = _controller.AnswerTimeout + 1000;// + таймаут на установку параметров
            }
            tmTimeout.Enabled = true;
        }
        #endregion SetTimeout()

        #region ShowTime(timeIsReaded, dateTime, timeZone, timeSyncType, timeSyncLinkState, lastSyncDateTime, lastClockOffset)
        private delegate void ShowTimeHandler(bool timeIsReaded, DateTime? dateTime, string timeZone, TimeSyncType timeSyncType, TimeSyncLinkState timeSyncLinkState, DateTime? lastSyncDateTime, double lastClockOffset);
        /// <summary>
        /// Copies all values into the bound TimeParams and then refreshes every field. Each field
        /// is cleared first, so nothing stale stays on screen when the time was not read or a value
        /// is missing.
        /// </summary>
        private void ShowTime(bool timeIsReaded, DateTime? dateTime, string timeZone, TimeSyncType timeSyncType, TimeSyncLinkState timeSyncLinkState, DateTime? lastSyncDateTime, double lastClockOffset)
        {
            if (InvokeRequired)
            {
                var showTime = new ShowTimeHandler(ShowTime);
                Invoke(showTime, new object[] { timeIsReaded, dateTime, timeZone, timeSyncType, timeSyncLinkState, lastSyncDateTime, lastClockOffset });
                return;
            }
            _timeParams.TimeIsReaded = timeIsReaded;
            _timeParams.DateTime = dateTime;
            _timeParams.TimeZone = timeZone;
            _timeParams.TimeSyncType = timeSyncType;
            _timeParams.TimeSyncLinkState = timeSyncLinkState;
            _timeParams.LastSyncDateTime = lastSyncDateTime;
            _timeParams.LastClockOffset = lastClockOffset;

            tbxDateTime.Text = string.Empty;
            tbxDelta.Text = string.Empty;
            lblDelta.Text = string.Empty;
            if (_timeParams.TimeIsReaded && _timeParams.DateTime.HasValue)
            {
                // Local time is worked out from the controller's own zone string through
                // GetLocalTime, not from this PC's zone.
                tbxDateTime.Text = GetLocalTime(_timeParams.DateTime.Value, _timeParams.TimeZone).ToString("dd.MM.yyyy HH:mm:ss");

                // The difference is shown without a sign, with one decimal, in seconds. Which
                // clock is ahead is carried by lblDelta instead.
                tbxDelta.Text = Math.Abs((_timeParams.SysDateTime - _timeParams.DateTime.Value).TotalSeconds).ToString("0.0");
                lblDelta.Text = _timeParams.SysDateTime > _timeParams.DateTime.Value ? "Отстает на, с" : "Опережает на, с";
            }

            tbxDateTimeUTC.Text = string.Empty;
            if (_timeParams.TimeIsReaded && _timeParams.DateTime.HasValue)
            {
                tbxDateTimeUTC.Text = _timeParams.DateTime.Value.ToString("dd.MM.yyyy HH:mm:ss");
            }
            tbxTimeZone.Text = string.Empty;
            if (_timeParams.TimeIsReaded && _timeParams.TimeZone != null)
            {
                _timeZone.Init(string.Empty,_timeParams.TimeZone);
                tbxTimeZone.Text = _timeZone.TimeZoneInfo; 
            }
            tbxTimeSyncType.Text = string.Empty;
            if (_timeParams.TimeIsReaded)
            {
                tbxTimeSyncType.Text = SettingsAttribute.EnumToStr(_timeParams.TimeSyncType);
            }
            tbxTimeSyncLinkState.Text = string.Empty;
            if (_timeParams.TimeIsReaded)
            {
                tbxTimeSyncLinkState.Text = SettingsAttribute.EnumToStr(_timeParams.TimeSyncLinkState);
            }
            tbxLastSyncDateTime.Text = string.Empty;
            if (_timeParams.TimeIsReaded && _timeParams.LastSyncDateTime.HasValue)
            {
                // Unlike the current time, the last sync time is converted with this PC's local
                // zone.
                tbxLastSyncDateTime.Text = _timeParams.LastSyncDateTime.Value.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss");
            }
            tbxLastSyncDateTimeUTC.Text = string.Empty;
            if (_timeParams.TimeIsReaded && _timeParams.LastSyncDateTime.HasValue)
            {
                tbxLastSyncDateTimeUTC.Text = _timeParams.LastSyncDateTime.Value.ToString("dd.MM.yyyy HH:mm:ss");
            }
            tbxLastClockOffset.Text = string.Empty;
            // The offset is shown only when a last sync time exists, even though the offset value
            // itself is always passed in.
            if (_timeParams.TimeIsReaded && _timeParams.LastSyncDateTime.HasValue)
            {
                tbxLastClockOffset.Text = TimeOffsetToStr(_timeParams.LastClockOffset);
            }
        }
        #endregion ShowTime(timeIsReaded, dateTime, timeZone, timeSyncType, timeSyncLinkState, lastSyncDateTime, lastClockOffset)

        #region GetLocalTime(utcDateTime, timeZone)
        /// <summary>
        /// Turns a UTC time into local time for a zone given as a string. If the string cannot be
        /// parsed, it falls back to this PC's local time. Bias is in minutes and is subtracted, so
        /// a Bias of -180 moves 09:00 UTC to 12:00. Daylight-saving dates are taken for the current
        /// year. Only a time strictly between the daylight start and the standard start gets
        /// DaylightBias; any other time gets StandardBias. For example, with Bias -60, DaylightBias
        /// -60 and StandardBias 0, 12:00 UTC in July becomes 14:00. If either transition date
        /// cannot be converted, only Bias is applied.
        /// </summary>
        private DateTime GetLocalTime(DateTime utcDateTime, string timeZone)
        {
            var result = utcDateTime.ToLocalTime();

            // Читаем временную зону из строки
            TIME_ZONE_INFORMATION tzi;
            if (!TimeOperations.StrToTimeZoneInfo(timeZone, out tzi))
            {
                return result;
            }
            // Применяем смещение временной зоны
            result = utcDateTime.AddMinutes(-tzi.Bias);
            // Получаем дату начала зимнего времени
            tzi.StandardDate.Year = (ushort) DateTime.Now.Year;
            DateTime standardDateTime;
            if (!TimeOperations.SystemTimeToDateTime(tzi.StandardDate, out standardDateTime))
            {
                return result;
            }
            // Получаем дату начала летнего времени
            tzi.DaylightDate.Year = (ushort) DateTime.Now.Year;
            DateTime daylightDateTime;
            if (!TimeOperations.SystemTimeToDateTime(tzi.DaylightDate, out daylightDateTime))
            {
                return result;
            }
            // Применяем смещение, если летнее время действует
            if (result > daylightDateTime && result < standardDateTime)
            {
                result = result.AddMinutes(-tzi.DaylightBias);
            }
            else
            {
                result = result.AddMinutes(-tzi.StandardBias);
            }
            // Возвращаем местное время
            return result;
        }
        #endregion // GetLocalTime(utcDateTime, timeZone)

        #region TimeOffsetToStr(offset)
        /// <summary>
        /// Treats the offset as milliseconds and picks the largest unit the magnitude reaches:
        /// seconds below 60000, minutes below 3600000, hours below 86400000, and days otherwise.
        /// Negative values keep their sign. For example, 90000 gives "1.5 мин" and -2500 gives
        /// "-2.5 с". The number uses the current culture's decimal separator.
        /// </summary>
        private string TimeOffsetToStr(double offset)
        {
            if (Math.Abs(offset) < 60000)
            {
                return string.Format("{0} с", offset / 1000);
            }
            if (Math.Abs(offset) < 60 * 60000)
            {
                return string.Format("{0} мин", offset / 60000);
            }
            if (Math.Abs(offset) < 24 * 60 * 60000)
            {
                return string.Format("{0} ч", offset / 3600000);
            }
            return string.Format("{0} сут", offset / 86400000);
        }
        #endregion // TimeOffsetToStr(offset)

        #region Complete()
        /// <summary>
        /// Ends an operation after a reply or a timeout. It re-enables the buttons and clears the
        /// read callback. It disconnects only when the client manager is connected and no other
        /// work is in progress, so a running operation keeps its connection.
        /// </summary>
        private void Complete()
        {
            SetState(Config.Params.UserType);
            if (_controller != null)
            {
                _controller.OnTimeSourceStateHnd = null;
                if (_controller.ClientManager.Connected && !_controller.ClientManager.IsAnyWorkInProcess)
                {
                    _controller.Disconnect();
                }

            }
        }
        #endregion // Complete()

        #region Init(ref  timeParams)

        /// <summary>
        /// Binds the caller's object itself, which is why later reads write into it. It looks up
        /// the controller from those parameters, redraws the stored values and sets the buttons for
        /// the current user type. The ref parameter is never reassigned.
        /// </summary>
        private void Init(ref TimeParams timeParams)
        {
            _timeParams = timeParams;
            _controller = Common.GetController(_timeParams);
            ShowTime(_timeParams);

            SetState(Config.Params.UserType);
        }

        /// <summary>
        /// Unpacks a TimeParams into the field-by-field ShowTime so Init can redraw from stored
        /// values.
        /// </summary>
        private void ShowTime(TimeParams timeParams)
        {
            ShowTime(timeParams.TimeIsReaded, timeParams.DateTime, timeParams.TimeZone, timeParams.TimeSyncType, timeParams.TimeSyncLinkState, timeParams.LastSyncDateTime, timeParams.LastClockOffset);
        }
        #endregion // Init(ref  timeParams)

        #region btnReadTimeRtc_Click(sender, e)
        /// <summary>
        /// Runs getrtc.exe through the controller's protocol with no arguments. On failure it shows
        /// an error box and stops. On success it continues straight into the normal read, so the
        /// display is refreshed from the controller.
        /// </summary>
        private void btnReadTimeRtc_Click(object sender, EventArgs e)
        {
            if (_controller == null) return;

            var parameters = string.Empty;
            if (!_controller.ProcessProtocol.RunFile("getrtc.exe", parameters, true, false))
            {
                MessageBox.Show("Получение времени RTC - ошибка"
                    , "Чтение RTC"
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Error);
                return;
            }
            btnReadTime_Click(sender, e);
        }
        #endregion btnReadTimeRtc_Click(sender, e)
    }
}
