using System;
using System.Windows.Forms;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Форма параметров выполнения файла на контроллере.
    /// </summary>
    public partial class FrmRunFile : Form
    {
        public FrmRunFile()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Показ формы выполнения файла.
        /// </summary>
        /// <param name="fileName">Файл на контроллере.</param>
        /// <param name="arguments">Аргументы.</param>
        /// <param name="waitForExit">Если true, ждать завершения.</param>
        /// <returns>True - пользователь ввел параметры.</returns>
        public bool ShowRunFile(out string fileName, out string arguments, out bool waitForExit)
        {
            fileName = string.Empty;
            arguments = string.Empty;
            waitForExit = false;
            if (ShowDialog() != DialogResult.OK)
                return false;
            fileName = tbxFileName.Text;
            arguments = tbxArguments.Text;
            waitForExit = chbxWaitForExit.Checked;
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
