using System;
using System.Windows.Forms;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Редактор часового пояса контроллера (строка формата TimeOperations.TimeZoneInfoToStr).
    /// </summary>
    public partial class FrmModifyTimeZone : Form
    {
        private readonly TimeZone _timeZone = new TimeZone();

        public FrmModifyTimeZone()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent, so setting the text in Modify fills the info
            // label before the dialog is shown.
            tbxValue.TextChanged += tbxValue_TextChanged;
        }

        /// <summary>
        /// Изменить часовой пояс.
        /// </summary>
        /// <param name="paramName">Имя параметра.</param>
        /// <param name="timeZone">Строка часового пояса.</param>
        /// <returns>True - значение подтверждено пользователем.</returns>
        public static bool Modify(string paramName, ref string timeZone)
        {
            using (FrmModifyTimeZone frm = new FrmModifyTimeZone())
            {
                frm.lblName.Text = paramName;
                frm.tbxValue.Text = timeZone ?? string.Empty;
                if (frm.ShowDialog() != DialogResult.OK)
                    return false;
                timeZone = frm.tbxValue.Text;
                return true;
            }
        }

        private void tbxValue_TextChanged(object sender, EventArgs e)
        {
            // The same instance is re-initialized on every keystroke. The text is returned without
            // any check when the user presses OK.
            _timeZone.Init(string.Empty, tbxValue.Text);
            lblTimeZoneInfo.Text = _timeZone.TimeZoneInfo;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }
    }
}
