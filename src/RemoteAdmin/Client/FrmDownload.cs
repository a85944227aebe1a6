using System;
using System.IO;
using System.Windows.Forms;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Форма параметров скачивания файла.
    /// </summary>
    public partial class FrmDownload : Form
    {
        public FrmDownload()
        {
            InitializeComponent();
            numSizePortion.Value = 32768;
            numCountTry.Value = 3;
        }

        /// <summary>
        /// Показ формы скачивания файла.
        /// </summary>
        /// <param name="fileSource">Файл на контроллере.</param>
        /// <param name="pathTarget">Локальный каталог.</param>
        /// <param name="sizePortion">Размер скачиваемой порции.</param>
        /// <param name="compress">Если true, данные скачиваются в сжатом виде.</param>
        /// <param name="countTry">Кол-во попыток скачать файл в случае сбоя.</param>
        /// <param name="autoMode">Если true, повторы без запроса пользователю.</param>
        /// <returns>True - пользователь ввел параметры.</returns>
        public bool ShowDownload(out string fileSource, out string pathTarget, out uint sizePortion, out bool compress, out byte countTry, out bool autoMode)
        {
            fileSource = string.Empty;
            pathTarget = string.Empty;
            sizePortion = 0;
            compress = false;
            countTry = 0;
            autoMode = false;
            if (ShowDialog() != DialogResult.OK)
                return false;
            fileSource = tbxFileSource.Text;
            pathTarget = tbxPathTarget.Text;
            sizePortion = (uint)numSizePortion.Value;
            compress = chbxCompress.Checked;
            countTry = (byte)numCountTry.Value;
            autoMode = chbxAutoMode.Checked;
            return true;
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = tbxPathTarget.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    tbxPathTarget.Text = dialog.SelectedPath;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (tbxFileSource.Text.Length == 0)
            {
                Common.ShowError(this, "Не задан скачиваемый файл");
                tbxFileSource.Focus();
                return;
            }
            if (!Directory.Exists(tbxPathTarget.Text))
            {
                Common.ShowError(this, "Не найден локальный каталог");
                tbxPathTarget.Focus();
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
