/*
 * Hosts the controller administration panel. Each command button checks that a controller object
 * exists, opens a modal dialog to collect the command's arguments, and passes them to a method on
 * the controller's ProcessProtocol; the file commands show a success message box when that call
 * returns true. The static ShowData places one shared instance into a host control and calls Init,
 * which stores the parameters, enables buttons by the configured user type, resolves the
 * controller and clears the file tree. The browse command also feeds the returned XML through
 * RefreshBrowseResult and the recursive ReadXml into the tree view, and the tree's context menu
 * copies a node's remote path built from the root label.
 */
using System;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Text;
using RemoteAdmin.Client;
using Quarerio.Common.Shared;

namespace ClientTK16L
{
    public partial class AdminControl : UserControl
    {
        /// <summary>
        /// Image list indexes: the designer gives key 0 to a closed-folder image and key 1 to a
        /// flag image, so directory nodes and file nodes get those icons.
        /// </summary>
        private const int _indexImageDirectiory = 0;
        private const int _indexImageFile = 1;

        /// <summary>
        /// The static ShowData reuses this one instance for every host, so its parameters,
        /// controller and tree persist between calls until Init replaces or clears them.
        /// </summary>
        private static AdminControl _adminControl = new AdminControl();
        private AdminParams _adminParams = new AdminParams();
        /// <summary>
        /// Null until Init resolves it from the parameters; every command handler returns at once
        /// while it is still null.
        /// </summary>
        private ControllerBase _controller = null;

        public AdminControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing if either argument is null. Otherwise it replaces all of the owner's child
        /// controls with the shared instance, docks it to fill the owner and reinitialises it; in
        /// WinForms, adding a control to a new parent removes it from its previous parent.
        /// </summary>
        public static void ShowData(Control ownerControl, ref AdminParams adminParams)
        {
            if (ownerControl == null || adminParams == null)
                return;
            ownerControl.Controls.Clear();
            ownerControl.Controls.Add(_adminControl);
            _adminControl.Dock = DockStyle.Fill;
            _adminControl.Init(ref adminParams);
        }

        /// <summary>
        /// Reinitialises this instance only, without changing its parent or checking the argument
        /// for null.
        /// </summary>
        public void ShowData(ref AdminParams adminParams)
        {
            Init(ref adminParams);
        }

        private void btnUpdateSoft_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;
            FrmUpdateSoft2 frm = new FrmUpdateSoft2();

            // These initial values never reach the protocol call, because an out parameter must be
            // assigned by the dialog method before it returns.
            string localPath = string.Empty;
            string remotePath = string.Empty;
            string xmlParam = string.Empty;
            uint timeout = 0;
            bool isReset = false;
            byte afterCommand = 0;
            bool isWaitCommandEnd = false;
            bool isCompressed = false;

            // The update runs only when the dialog returns true; its result is not checked, so no
            // success message is shown here.
            if (frm.ShowUpdateSoft(out localPath, out remotePath, out xmlParam, out timeout, out isReset, out afterCommand, out isWaitCommandEnd, out isCompressed))
                _controller.ProcessProtocol.UpdateSoft(localPath, remotePath, xmlParam, timeout, afterCommand, isWaitCommandEnd, isCompressed, isReset);
        }

        private void btnSettingsTK16L_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;
            FrmSettingsTK16L frm = new FrmSettingsTK16L();

            string localPath = string.Empty;
            SettingsType settingsType = SettingsType.TK16L;
            bool isReboot = false;

            // Unlike most other dialogs here, the settings dialog receives this control and the
            // protocol object as well as returning the chosen file, settings type and reboot flag.
            if (frm.ShowSettings(this, _controller.ProcessProtocol, out localPath, out settingsType, out isReboot))
                _controller.ProcessProtocol.UpdateSettings(localPath, settingsType, isReboot, false);
        }

        private void btnCommandRunTests_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;
            FrmTests frm = new FrmTests();
            string mapFile = string.Empty;
            bool isParams = false;

            if (frm.ShowTests(out mapFile, out isParams))
                _controller.ProcessProtocol.RunTests(mapFile, isParams, false);
        }

        private void btnRunTest_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;
            FrmRunTest frm = new FrmRunTest();

            string xmlParams = string.Empty;
            bool isNowDevice = false;

            if (frm.ShowRunTest(out xmlParams, out isNowDevice))
                _controller.ProcessProtocol.RunTest(xmlParams, isNowDevice, false);
        }

        private void btnCommandBrowse_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;
            FrmBrowse frm = new FrmBrowse();

            string path = string.Empty;
            bool isRecursive = false;
            UInt32 timeout = 0;
            bool isShowFlashDisk = false;
            string xml = string.Empty;

            // The message appears only if three steps succeed in turn: the dialog is accepted,
            // Browse returns true with the listing in xml, and the tree is rebuilt. The entered
            // path becomes the root label that cmiCopy_Click later prefixes to node paths.
            if (frm.ShowBrowse(out path, out isRecursive, out timeout, out isShowFlashDisk))
                if (_controller.ProcessProtocol.Browse(path, isRecursive, timeout, isShowFlashDisk, false, out xml))
                    if (RefreshBrowseResult(path, xml))
                        MessageBox.Show("Просмотр файловой системы - OK", "Просмотр", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void btnCommandUpload_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;
            FrmUpload frm = new FrmUpload();

            string localPath = string.Empty;
            string remotePath = string.Empty;
            UInt32 timeout = 0;
            bool isOverwrite = false;
            bool isCheckEcho = false;
            byte afterCommand = 0;
            bool isWaitCommandEnd = false;

            // UploadFile takes isOverwrite before afterCommand and isCheckEcho after it, an order
            // different from the dialog's outputs and from DownloadFile, so any change to either
            // signature must keep this mapping.
            if (frm.ShowUpload(out localPath, out remotePath, out timeout, out isOverwrite, out isCheckEcho, out afterCommand, out isWaitCommandEnd))
                if (_controller.ProcessProtocol.UploadFile(localPath, remotePath, timeout, isOverwrite, afterCommand, isCheckEcho, isWaitCommandEnd))
                    MessageBox.Show("Закачивание файла - OK", "Закачивание", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void btnCommandDownload_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;
            FrmDownload frm = new FrmDownload();

            string localPath = string.Empty;
            string remotePath = string.Empty;
            UInt32 timeout = 0;
            bool isOverwrite = false;
            byte afterCommand = 0;
            bool isWaitCommandEnd = false;

            // DownloadFile takes afterCommand before isOverwrite, the reverse of the order the
            // dialog returns them in.
            if (frm.ShowDownload(out localPath, out remotePath, out timeout, out isOverwrite, out afterCommand, out isWaitCommandEnd))
                if (_controller.ProcessProtocol.DownloadFile(localPath, remotePath, timeout, afterCommand, isOverwrite, isWaitCommandEnd))
                    MessageBox.Show("Скачивание файла - OK", "Скачивание", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void btnCommandRun_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;
            FrmRunFile frm = new FrmRunFile();

            string remotePath = string.Empty;
            string fileParams = string.Empty;
            bool isWaitOutput = false;

            if (frm.ShowRunFile(out remotePath, out fileParams, out isWaitOutput))
                if (_controller.ProcessProtocol.RunFile(remotePath, fileParams, isWaitOutput, false))
                    MessageBox.Show("Выполнение файла - OK", "Выполнение файла", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void btnCommandDelete_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;
            FrmDelete frm = new FrmDelete();

            string remotePath = string.Empty;

            if (frm.ShowDelete(out remotePath))
                if (_controller.ProcessProtocol.DeleteFile(remotePath, false))
                    MessageBox.Show("Удаление файла - OK", "Удаление", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void btnShutdown_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;
            FrmShutdown frm = new FrmShutdown();

            byte operation = 0;

            if (frm.ShowShutdown(out operation))
                if (_controller.ProcessProtocol.Shutdown(operation, false))
                    MessageBox.Show("Перезагрузка контроллера - OK", "Перезагрузка", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void btnSetPassword_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;
            FrmSetPassword frm = new FrmSetPassword();

            UserType userType = UserType.None;
            string password = string.Empty;
            bool isChange = false;

            if (frm.ShowSetPassword(out userType, out password, out isChange))
                if (_controller.ProcessProtocol.SetPassword(userType, password, isChange, false))
                    MessageBox.Show("Установка пароля - OK", "Установка пароля", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void btnSetDateTime_Click(object sender, EventArgs e)
        {
            if (_controller == null)
                return;
            FrmSetDateTime frm = new FrmSetDateTime();

            // Overwritten by the dialog's out parameter before it is used.
            DateTime dt = DateTime.UtcNow;

            if (frm.ShowSetDateTime(_controller.ProcessProtocol, out dt))
                if (_controller.ProcessProtocol.SetDateTime(dt, false))
                    MessageBox.Show("Установка времени - OK", "Установка времени", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Copies the selected node's path, prefixed by the browsed root, to the clipboard.
        /// </summary>
        private void cmiCopy_Click(object sender, EventArgs e)
        {
            if (tvFileTree.SelectedNode == null)
                return;
            // Separator choice: start with the local separator, switch to a backslash if the root
            // contains one, then to a forward slash if it contains one, so a forward slash wins
            // when both appear. The tree keeps the chosen separator afterwards.
            tvFileTree.PathSeparator = string.Format("{0}", Path.DirectorySeparatorChar);
            if (lblRootDirectory.Text.IndexOf(@"\") >= 0)
                tvFileTree.PathSeparator = @"\";
            if (lblRootDirectory.Text.IndexOf(@"/") >= 0)
                tvFileTree.PathSeparator = @"/";
            // FullPath joins node names with the chosen separator. Example on Windows with root
            // "/mnt/data" and node path "logs/a.txt": Combine inserts a backslash to give
            // "/mnt/data\logs/a.txt", and the replace on the next line turns it into
            // "/mnt/data/logs/a.txt". With an empty root, only the node path is copied.
            string path = Path.Combine(lblRootDirectory.Text, tvFileTree.SelectedNode.FullPath);
            path = path.Replace(Convert.ToString(Path.DirectorySeparatorChar), tvFileTree.PathSeparator);
            Clipboard.SetText(path);
        }

        /// <summary>
        /// Rebuilds the tree from a browse listing and returns false only if parsing throws. The
        /// root label is set before anything else, so it changes even when parsing fails.
        /// </summary>
        private bool RefreshBrowseResult(string rootDirectory, string xml)
        {
            lblRootDirectory.Text = rootDirectory;
            MemoryStream ms = new MemoryStream();
            // Paired with EndUpdate in the finally block, so the tree's redraw is resumed on every
            // path, including the early return and exceptions.
            tvFileTree.BeginUpdate();
            try
            {
                tvFileTree.Nodes.Clear();
                // A null or empty listing leaves the tree empty and counts as success; Init relies
                // on this to clear the panel.
                if (xml == null || xml.Length == 0)
                    return true;
                // The string is encoded as UTF-8 into a memory stream and rewound so the XmlReader
                // starts at its first byte.
                byte[] buffer = Encoding.UTF8.GetBytes(xml);
                ms.Write(buffer, 0, buffer.Length);
                ms.Seek(0, SeekOrigin.Begin);
                XmlReader reader = XmlReader.Create(ms);
                ReadXml(reader, tvFileTree.Nodes);
                return true;
            }
            catch (Exception exp)
            {
                // The failing XML is logged and the exception shown, and false stops the browse
                // handler from showing its success message.
                Common.LogError(string.Format("Обновление дерева файловой системы - Fail, Xml={0}", xml));
                Common.ShowException("Обновление дерева файловой системы", exp);
                return false;
            }
            finally
            {
                tvFileTree.EndUpdate();
                ms.Close();
            }
        }

        private void ReadXml(XmlReader reader, TreeNodeCollection nodes)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement)
                    return;
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                if (reader.Name == "dir")
                {
                    string name = reader.GetAttribute("name");
                    if (name != null && name.Length > 0)
                    {
                        TreeNode node = new TreeNode(name);
                        node.ImageIndex = _indexImageDirectiory;
                        node.SelectedImageIndex = _indexImageDirectiory;
                        nodes.Add(node);
                        // A self-closing dir produces no end tag, so recursing into it would
                        // consume the parent's following siblings and its end tag.
                        if (!reader.IsEmptyElement)
                            ReadXml(reader, node.Nodes);
                    }
                }
                else if (reader.Name == "file")
                {
                    string name = reader.GetAttribute("name");
                    if (name != null && name.Length > 0)
                    {
                        TreeNode node = new TreeNode(name);
                        node.ImageIndex = _indexImageFile;
                        node.SelectedImageIndex = _indexImageFile;
                        nodes.Add(node);
                    }
                }
            }
        }

        /// <summary>
        /// The button state is set from the configured user type before the controller is resolved,
        /// and the tree and root label are then cleared so no listing from an earlier controller
        /// remains.
        /// </summary>
        private void Init(ref AdminParams adminParams)
        {
            _adminParams = adminParams;
            SetState(Config.Params.UserType);
            _controller = Common.GetController(_adminParams);
            RefreshBrowseResult(string.Empty, string.Empty);
        }

        /// <summary>
        /// Also publishes the user type to the shared client setting. Admin gets every button;
        /// Support gets the update and settings buttons; User gets only settings; any other value,
        /// such as None, disables all of them. The time button stays hidden, whatever its enabled
        /// state.
        /// </summary>
        private void SetState(UserType userType)
        {
            RemoteAdmin.Client.Common.UserType = userType;
            btnUpdateSoft.Enabled = (userType == UserType.Admin || userType == UserType.Support);
            btnSettingsTK16L.Enabled = (userType == UserType.Admin || userType == UserType.Support || userType == UserType.User);
            btnCommandRunTests.Enabled = (userType == UserType.Admin);
            btnRunTest.Enabled = (userType == UserType.Admin);
            btnCommandBrowse.Enabled = (userType == UserType.Admin);
            btnCommandUpload.Enabled = (userType == UserType.Admin);
            btnCommandDownload.Enabled = (userType == UserType.Admin);
            btnCommandRun.Enabled = (userType == UserType.Admin);
            btnCommandDelete.Enabled = (userType == UserType.Admin);
            btnShutdown.Enabled = (userType == UserType.Admin);
            btnSetPassword.Enabled = (userType == UserType.Admin);
            btnSetDateTime.Enabled = (userType == UserType.Admin);
        }
    }
}
