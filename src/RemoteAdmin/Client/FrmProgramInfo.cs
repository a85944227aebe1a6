using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Quarerio.Common.Server
{
    /// <summary>
    /// Окно хода длительной операции (обновление ПО, настроек, тесты): сообщение, прогресс и
    /// журнал вывода. Кнопка "Закрыть" отменяет операцию или, после её итога, закрывает окно.
    /// </summary>
    public partial class FrmProgramInfo : Form, RemoteAdmin.Client.IQuarerioProcessShow
    {
        /// <summary>
        /// All state below is written by ShowInfo/ShowError/Completed under _lock and copied to the
        /// controls only by this timer, so controls are touched only on the UI thread.
        /// </summary>
        private readonly Timer _timer;
        private readonly object _lock = new object();
        private readonly List<string> _output = new List<string>();
        private string _header = string.Empty;
        private string _message = string.Empty;
        private int _progress = -1;
        private bool _completed;
        /// <summary>
        /// Volatile so a reader of IsCancel on another thread sees the flag set by the button.
        /// </summary>
        private volatile bool _isCancel;

        public FrmProgramInfo(string header)
        {
            InitializeComponent();
            // Created after InitializeComponent, which leaves components null; the timer is owned
            // by it and is disposed with the form.
            components = new Container();
            // Replaces the designer's FixedDialog so the window can be resized; the output box is
            // anchored on all sides and grows with it.
            FormBorderStyle = FormBorderStyle.Sizable;
            _header = header ?? string.Empty;
            Text = _header;
            _timer = new Timer(components);
            _timer.Interval = 100;
            _timer.Tick += timer_Tick;
            _timer.Start();
        }

        #region IQuarerioProcessShow Members

        public void ShowInfo(string header, string message)
        {
            lock (_lock)
            {
                _header = header ?? string.Empty;
                _message = message ?? string.Empty;
            }
        }

        public void ShowInfo(string header, int progress)
        {
            lock (_lock)
            {
                _header = header ?? string.Empty;
                // Clamped to 0..100, e.g. 150 gives 100 and -5 gives 0. The initial -1 means no
                // progress yet and leaves the bar untouched.
                _progress = Math.Max(0, Math.Min(100, progress));
            }
        }

        public void ShowInfo(string header, string message, string outputInfo)
        {
            lock (_lock)
            {
                _header = header ?? string.Empty;
                _message = message ?? string.Empty;
                if (!string.IsNullOrEmpty(outputInfo))
                    _output.Add(outputInfo);
            }
        }

        public void ShowInfo(string header, string message, bool hasExited, int exitCode, string outputInfo, string errorInfo)
        {
            lock (_lock)
            {
                _header = header ?? string.Empty;
                // On exit the code is appended, e.g. message "Done" and code 1 give "Done (код
                // 1)"; otherwise a null message becomes empty.
                _message = hasExited ? string.Format("{0} (код {1})", message, exitCode) : message ?? string.Empty;
                if (!string.IsNullOrEmpty(outputInfo))
                    _output.Add(outputInfo);
                // Skipped when equal to outputInfo so the same text is not logged twice.
                if (!string.IsNullOrEmpty(errorInfo) && errorInfo != outputInfo)
                    _output.Add(errorInfo);
            }
        }

        public void ShowError(string header, string message)
        {
            lock (_lock)
                _output.Add(string.Format("ОШИБКА: {0}", message));
            RemoteAdmin.Client.FrmProcessSplash.ShowMessage(this, header, message);
        }

        public void Completed()
        {
            lock (_lock)
                _completed = true;
        }

        public bool IsCancel
        {
            get { return _isCancel; }
        }

        #endregion

        private void timer_Tick(object sender, EventArgs e)
        {
            bool completed;
            lock (_lock)
            {
                Text = _header;
                lblMessage.Text = _message;
                if (_progress >= 0)
                    pbProgress.Value = _progress;
                if (_output.Count > 0)
                {
                    // Pending lines go out in one AppendText per tick; the trailing newline starts
                    // the next batch on a new line.
                    tbxOutput.AppendText(string.Join(Environment.NewLine, _output.ToArray()) + Environment.NewLine);
                    _output.Clear();
                }
                completed = _completed;
            }
            // Once Completed has been called, the window closes itself within about one 100 ms
            // tick.
            if (completed && Visible)
                Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Only raises the flag; disabling the button prevents repeated requests.
            _isCancel = true;
            btnCancel.Enabled = false;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            bool completed;
            lock (_lock)
                completed = _completed;
            // A user close before Completed becomes a cancel request and the window stays open.
            // Other close reasons pass through.
            if (!completed && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                btnCancel_Click(this, EventArgs.Empty);
            }
            base.OnFormClosing(e);
        }
    }
}
