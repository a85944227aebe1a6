using System;
using System.Windows.Forms;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Форма параметров выполнения тестов.
    /// </summary>
    public partial class FrmTests : Form
    {
        public FrmTests()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Показ формы выполнения тестов.
        /// </summary>
        /// <param name="testsDirectory">Каталог тестов на контроллере.</param>
        /// <param name="debugMode">Режим отладки.</param>
        /// <returns>True - пользователь ввел параметры.</returns>
        public bool ShowTests(out string testsDirectory, out bool debugMode)
        {
            testsDirectory = string.Empty;
            debugMode = false;
            if (ShowDialog() != DialogResult.OK)
                return false;
            testsDirectory = tbxTestsDirectory.Text;
            debugMode = chbxDebugMode.Checked;
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (tbxTestsDirectory.Text.Length == 0)
            {
                Common.ShowError(this, "Не задан каталог тестов");
                tbxTestsDirectory.Focus();
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
