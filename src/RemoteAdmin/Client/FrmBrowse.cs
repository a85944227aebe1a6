using System;
using System.Windows.Forms;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Форма параметров просмотра файловой системы контроллера.
    /// </summary>
    public partial class FrmBrowse : Form
    {
        public FrmBrowse()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Показ формы просмотра файловой системы.
        /// </summary>
        /// <param name="rootDirectory">Просматриваемый каталог.</param>
        /// <param name="browseChild">Если true, то с подкаталогами.</param>
        /// <param name="sizePortion">Размер порции ответа, символов (0 - весь ответ сразу).</param>
        /// <param name="compress">Если true, ответ передается в сжатом виде.</param>
        /// <returns>True - пользователь ввел параметры.</returns>
        public bool ShowBrowse(out string rootDirectory, out bool browseChild, out uint sizePortion, out bool compress)
        {
            rootDirectory = string.Empty;
            browseChild = false;
            sizePortion = 0;
            compress = false;
            if (ShowDialog() != DialogResult.OK)
                return false;
            rootDirectory = tbxRootDirectory.Text;
            browseChild = chbxBrowseChild.Checked;
            sizePortion = (uint)numSizePortion.Value;
            compress = chbxCompress.Checked;
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (tbxRootDirectory.Text.Length == 0)
            {
                Common.ShowError(this, "Не задан каталог");
                tbxRootDirectory.Focus();
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
