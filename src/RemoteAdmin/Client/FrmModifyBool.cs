using System;
using System.Windows.Forms;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Редактор логического параметра настроек.
    /// </summary>
    public partial class FrmModifyBool : Form
    {
        public FrmModifyBool()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Изменить значение параметра.
        /// </summary>
        /// <param name="paramName">Имя параметра.</param>
        /// <param name="value">Значение.</param>
        /// <returns>True - значение подтверждено пользователем.</returns>
        public static bool Modify(string paramName, ref bool value)
        {
            using (FrmModifyBool frm = new FrmModifyBool())
            {
                frm.lblName.Text = paramName;
                frm.chbxValue.Checked = value;
                if (frm.ShowDialog() != DialogResult.OK)
                    return false;
                value = frm.chbxValue.Checked;
                return true;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }
    }
}
