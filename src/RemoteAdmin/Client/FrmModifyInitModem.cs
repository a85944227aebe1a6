using System;
using System.Windows.Forms;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Редактор строки инициализации модема (AT-команды).
    /// </summary>
    public partial class FrmModifyInitModem : Form
    {
        public FrmModifyInitModem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Изменить строку инициализации модема.
        /// </summary>
        /// <param name="paramName">Имя параметра.</param>
        /// <param name="initString">Строка инициализации.</param>
        /// <returns>True - значение подтверждено пользователем.</returns>
        public static bool Modify(string paramName, ref string initString)
        {
            using (FrmModifyInitModem frm = new FrmModifyInitModem())
            {
                frm.lblName.Text = paramName;
                frm.tbxValue.Text = initString ?? string.Empty;
                if (frm.ShowDialog() != DialogResult.OK)
                    return false;
                // Stored trimmed, the same text that btnOK_Click checked.
                initString = frm.tbxValue.Text.Trim();
                return true;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string value = tbxValue.Text.Trim();
            // Empty text is allowed. Otherwise the trimmed text must start with AT in any case,
            // e.g. " at&f" passes. On error the dialog stays open.
            if (value.Length > 0 && !value.StartsWith("AT", StringComparison.OrdinalIgnoreCase))
            {
                Common.ShowError(this, "Строка инициализации модема должна начинаться с AT");
                tbxValue.Focus();
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
