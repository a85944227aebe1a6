using System;
using System.Windows.Forms;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Форма перезагрузки контроллера.
    /// </summary>
    public partial class FrmShutdown : Form
    {
        public FrmShutdown()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Показ формы перезагрузки контроллера.
        /// </summary>
        /// <param name="timeout">Задержка перезагрузки, с.</param>
        /// <returns>True - пользователь подтвердил перезагрузку.</returns>
        public bool ShowShutdown(out byte timeout)
        {
            timeout = 0;
            if (ShowDialog() != DialogResult.OK)
                return false;
            timeout = (byte)numTimeout.Value;
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }
    }
}
