using System;
using System.Windows.Forms;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Форма подтверждения записи сетевых настроек.
    /// </summary>
    public partial class FrmSetNetworkSettings : Form
    {
        public FrmSetNetworkSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Показ формы записи сетевых настроек.
        /// </summary>
        /// <param name="shutdownAfterSet">Если true, перезагрузить контроллер после записи.</param>
        /// <returns>True - пользователь подтвердил запись.</returns>
        public bool ShowSetNetworkSettings(out bool shutdownAfterSet)
        {
            shutdownAfterSet = false;
            if (ShowDialog() != DialogResult.OK)
                return false;
            shutdownAfterSet = chbxShutdown.Checked;
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }
    }
}
