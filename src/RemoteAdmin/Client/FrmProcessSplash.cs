using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Окно хода процесса: заголовок, сообщение, прогресс и отмена. Рабочий поток сообщает о ходе
    /// через IQuarerioProcessShow из любого потока; окно показывает последнее состояние по таймеру
    /// и закрывается после Completed.
    /// </summary>
    public partial class FrmProcessSplash : Form, IQuarerioProcessShow
    {
        /// <summary>
        /// Вызывается при нажатии кнопки отмены.
        /// </summary>
        public delegate void CompleteHandler();

        private readonly CompleteHandler _onCancel;
        private readonly Timer _timer;
        /// <summary>
        /// Guards _header, _message, _progress and _completed, which worker threads write and the
        /// UI timer reads.
        /// </summary>
        private readonly object _lock = new object();
        private string _header = string.Empty;
        private string _message = string.Empty;
        /// <summary>
        /// -1 means no progress has been reported; the bar stays hidden until the first progress
        /// value arrives.
        /// </summary>
        private int _progress = -1;
        private bool _completed;
        /// <summary>
        /// Volatile because workers poll IsCancel without taking the lock.
        /// </summary>
        private volatile bool _isCancel;

        public FrmProcessSplash(string header)
            : this(header, null)
        {
        }

        public FrmProcessSplash(string header, CompleteHandler onCancel)
        {
            InitializeComponent();
            // The designer leaves components null. The timer is registered here so that Dispose
            // disposes it.
            components = new Container();
            _onCancel = onCancel;
            _header = header ?? string.Empty;
            Text = _header.Length > 0 ? _header : "Выполнение";
            pbProgress.Visible = false;
            // The first refresh runs before the timer starts, so the header shows at once.
            RefreshState();
            _timer = new Timer(components);
            // Polls every 100 ms. Updates made between ticks are merged, and only the latest state
            // is shown.
            _timer.Interval = 100;
            _timer.Tick += timer_Tick;
            _timer.Start();
        }

        /// <summary>
        /// Показать окно.
        /// </summary>
        /// <param name="owner">Родительское окно.</param>
        /// <param name="modal">Если true, окно показывается модально.</param>
        public void Show(IWin32Window owner, bool modal)
        {
            if (modal)
                ShowDialog(owner);
            else
                Show(owner);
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
                // Clamped to 0..100, the ProgressBar default range, e.g. 150 gives 100 and -5
                // gives 0.
                _progress = Math.Max(0, Math.Min(100, progress));
            }
        }

        /// <summary>
        /// The extra output arguments are ignored; only the header and message are shown.
        /// </summary>
        public void ShowInfo(string header, string message, string outputInfo)
        {
            ShowInfo(header, message);
        }

        public void ShowInfo(string header, string message, bool hasExited, int exitCode, string outputInfo, string errorInfo)
        {
            ShowInfo(header, message);
        }

        public void ShowError(string header, string message)
        {
            // Errors are shown at once, without waiting for the timer.
            ShowMessage(this, header, message);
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

        /// <summary>
        /// Сообщение об ошибке поверх окна хода процесса, из любого потока.
        /// </summary>
        internal static void ShowMessage(Form form, string header, string message)
        {
            try
            {
                // Invoke is used only when a handle exists. If there is no handle, or the form is
                // disposed during the call, the box is shown on the calling thread with no owner.
                if (form.IsHandleCreated && !form.IsDisposed)
                {
                    form.Invoke((MethodInvoker)delegate
                    {
                        MessageBox.Show(form, message, header, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    });
                    return;
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            MessageBox.Show(message, header, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void RefreshState()
        {
            bool completed;
            lock (_lock)
            {
                lblHeader.Text = _header;
                lblMessage.Text = _message;
                if (_progress >= 0)
                {
                    pbProgress.Visible = true;
                    pbProgress.Value = _progress;
                }
                completed = _completed;
            }
            // Closes only once the form is visible. If Completed comes before Show, a later tick
            // closes it.
            if (completed && Visible)
                Close();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            RefreshState();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Set before the callback, so workers can see the cancel even if the callback blocks.
            _isCancel = true;
            btnCancel.Enabled = false;
            lblMessage.Text = "Отмена операции ...";
            if (_onCancel != null)
                _onCancel();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Пока процесс не завершен, закрытие окна пользователем - это отмена.
            bool completed;
            lock (_lock)
                completed = _completed;
            // Only a modal user close is turned into a cancel; a non-modal window simply closes. A
            // repeated close does not call the cancel callback again.
            if (!completed && e.CloseReason == CloseReason.UserClosing && Modal)
            {
                e.Cancel = true;
                if (!_isCancel)
                    btnCancel_Click(this, EventArgs.Empty);
            }
            base.OnFormClosing(e);
        }
    }
}
