using System;
using System.Windows.Forms;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Форма установки времени контроллера (UTC).
    /// </summary>
    public partial class FrmSetDateTime : Form
    {
        private ProcessProtocol _processProtocol;

        public FrmSetDateTime()
        {
            InitializeComponent();
            dtpDateTime.Value = DateTime.UtcNow;
            chbxNow.Checked = true;
        }

        /// <summary>
        /// Показ формы установки времени.
        /// </summary>
        /// <param name="processProtocol">Протокол, которым читается время контроллера.</param>
        /// <param name="dateTime">Устанавливаемое время UTC.</param>
        /// <returns>True - пользователь ввел время.</returns>
        public bool ShowSetDateTime(ProcessProtocol processProtocol, out DateTime dateTime)
        {
            _processProtocol = processProtocol;
            btnRead.Enabled = _processProtocol != null;
            dateTime = DateTime.UtcNow;
            if (ShowDialog() != DialogResult.OK)
                return false;
            // Текущее время берется в момент подтверждения, а не открытия формы.
            dateTime = chbxNow.Checked ? DateTime.UtcNow : dtpDateTime.Value;
            return true;
        }

        private void btnRead_Click(object sender, EventArgs e)
        {
            DateTime dateTime;
            if (!_processProtocol.GetDateTime(out dateTime, false))
                return;
            chbxNow.Checked = false;
            dtpDateTime.Value = dateTime;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }
    }
}
