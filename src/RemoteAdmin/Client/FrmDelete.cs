using System;
using System.Windows.Forms;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Форма удаления файла на контроллере.
    /// </summary>
    public partial class FrmDelete : Form
    {
        public FrmDelete()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Показ формы удаления файла.
        /// </summary>
        /// <param name="fileName">Файл на контроллере.</param>
        /// <returns>True - пользователь ввел параметры.</returns>
        public bool ShowDelete(out string fileName)
        {
            fileName = string.Empty;
            if (ShowDialog() != DialogResult.OK)
                return false;
            fileName = tbxFileName.Text;
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (tbxFileName.Text.Length == 0)
            {
                Common.ShowError(this, "Не задан файл");
                tbxFileName.Focus();
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
