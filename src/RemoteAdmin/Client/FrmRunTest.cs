using System;
using System.Windows.Forms;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Форма параметров выполнения теста.
    /// </summary>
    public partial class FrmRunTest : Form
    {
        public FrmRunTest()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Показ формы выполнения теста.
        /// </summary>
        /// <param name="fileName">Файл теста на контроллере.</param>
        /// <param name="debugMode">Режим отладки.</param>
        /// <returns>True - пользователь ввел параметры.</returns>
        public bool ShowRunTest(out string fileName, out bool debugMode)
        {
            fileName = string.Empty;
            debugMode = false;
            if (ShowDialog() != DialogResult.OK)
                return false;
            fileName = tbxFileName.Text;
            debugMode = chbxDebugMode.Checked;
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (tbxFileName.Text.Length == 0)
            {
                Common.ShowError(this, "Не задан файл теста");
                tbxFileName.Focus();
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
