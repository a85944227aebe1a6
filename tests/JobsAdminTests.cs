using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using RemoteAdmin.Client;
using Xunit;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// The administration panel's jobs (AdminControl): each button's dialog answers, then the panel
    /// makes its ProcessProtocol call on the controller's RemoteAdmin link, against the stand-in
    /// controller on 127.0.0.1.
    /// </summary>
    public class JobsAdminTests : IDisposable
    {
        private readonly ControllerStandIn _standIn = new ControllerStandIn();
        private readonly string _localFolder = Path.Combine(Path.GetTempPath(), "jobs-local-" + Guid.NewGuid().ToString("N"));

        public JobsAdminTests()
        {
            Directory.CreateDirectory(_localFolder);
        }

        public void Dispose()
        {
            _standIn.Dispose();
            Directory.Delete(_localFolder, true);
        }

        private ProcessProtocol Protocol
        {
            get { return _standIn.Controller.ProcessProtocol; }
        }

        /// <summary>
        /// A file of the stand-in controller's file system (\NANDFlash\x is fs/NANDFLASH/x)
        /// </summary>
        private string ControllerFile(string path)
        {
            return Path.Combine(_standIn.StateFolder, "fs", "NANDFLASH", path);
        }

        // SetState: Admin everything, Support software update and settings, User settings only
        [Fact]
        public void The_user_type_decides_which_buttons_work()
        {
            Config.Params.UserType = UserType.Support;
            AdminParams adminParams = _standIn.Child<AdminParams>(ItemType.Administration);
            AdminControl panel = ControllerStandIn.Show<AdminControl>(adminParams);
            Assert.True(ControllerStandIn.Field<Button>(panel, "btnUpdateSoft").Enabled);
            Assert.True(ControllerStandIn.Field<Button>(panel, "btnSettingsTK16L").Enabled);
            Assert.False(ControllerStandIn.Field<Button>(panel, "btnCommandBrowse").Enabled);

            Config.Params.UserType = UserType.User;
            panel.ShowData(ref adminParams);
            Assert.False(ControllerStandIn.Field<Button>(panel, "btnUpdateSoft").Enabled);
            Assert.True(ControllerStandIn.Field<Button>(panel, "btnSettingsTK16L").Enabled);
        }

        // P6: the new version's files go up to the program folder, then the controller restarts
        [Fact]
        public void Updating_the_software_uploads_the_program_folder()
        {
            File.WriteAllText(Path.Combine(_localFolder, "TK16L.exe"), "new version");
            Assert.True(Protocol.UpdateSoft(@"\NANDFlash\TK16L", _localFolder, string.Empty, 30000, 1, false, false, true));
            Assert.Equal("new version", File.ReadAllText(ControllerFile(@"TK16L/TK16L.exe")));
        }

        // P7: the list shows the controller's own file after the download, and a value changed
        // there is in the controller's file after "Сохранить" (TK16L kind and a module kind)
        [Theory]
        [InlineData(SettingsType.TK16L, @"TK16L/settings.xml", "JournalMaxCountDays", "<configuration><appSettings><param key=\"JournalMaxCountDays\" value=\"{0}\" /></appSettings></configuration>", "key=\"JournalMaxCountDays\" value=\"{0}\"")]
        [InlineData(SettingsType.TMDA, @"TK16L/init/403/settings403.xml", "AnswerTimeout", "<XmlAppParams><AnswerTimeout>{0}</AnswerTimeout></XmlAppParams>", "<AnswerTimeout>{0}</AnswerTimeout>")]
        public void Edited_settings_reach_the_controller_file(SettingsType kind, string path, string member, string content, string saved)
        {
            string controllerFile = ControllerFile(path);
            Directory.CreateDirectory(Path.GetDirectoryName(controllerFile));
            File.WriteAllText(controllerFile, string.Format(content, 47));
            // the program's own copy of the kind (under Unix the kernel's lies in the shared /user_app/TK16L)
            string local = kind == SettingsType.TK16L ? Quarerio.TK_16L.Kernel.Settings.FileName : Quarerio.DM.TMDA.Settings.FileName;
            byte[] localBefore = File.Exists(local) ? File.ReadAllBytes(local) : null;
            string shown = null;
            _standIn.Dialog = form =>
            {
                if (form is FrmModifyDecimal)
                {
                    ModalDialogs.Control<NumericUpDown>(form, "numValue").Value = 48;
                    ControllerStandIn.Raise(form, "btnOK_Click");
                    return;
                }
                // run from the dialog's own loop, so the boxes and the editor it opens get answered
                form.BeginInvoke((MethodInvoker)delegate
                {
                    ComboBox kinds = ModalDialogs.Control<ComboBox>(form, "cbxTypeSettings");
                    kinds.SelectedIndex = kinds.Items.IndexOf(SettingsAttribute.EnumToStr(kind));
                    ControllerStandIn.Raise(form, "btnDownload_Click");
                    ListViewItem row = ModalDialogs.Control<ListView>(form, "lvSettings").Items.Cast<ListViewItem>().Single(i => ((MemberInfo)i.Tag).Name == member);
                    shown = row.SubItems[1].Text;
                    row.Selected = true;
                    ControllerStandIn.Raise(form, "btnModifySettings_Click");
                    ControllerStandIn.Raise(form, "btnUpdate_Click");
                });
            };
            try
            {
                ControllerStandIn.Raise(ControllerStandIn.Show<AdminControl>(_standIn.Child<AdminParams>(ItemType.Administration)), "btnSettingsTK16L_Click");
                Assert.Equal("47", shown);
                Assert.True(ControllerStandIn.WaitFor(() => File.ReadAllText(controllerFile).Contains(string.Format(saved, 48))), File.ReadAllText(controllerFile));
            }
            finally
            {
                if (localBefore == null)
                    File.Delete(local);
                else
                    File.WriteAllBytes(local, localBefore);
            }
        }

        // P8: the tests of a folder run; a folder that is not there fails
        [Fact]
        public void Running_the_tests_of_a_folder()
        {
            Assert.True(Protocol.RunTests(@"\NANDFlash\TK16L", false, false));
            Assert.False(Protocol.RunTests(@"\NANDFlash\NoTests", false, false));
        }

        // P9: one test runs to its end
        [Fact]
        public void Running_one_test()
        {
            Assert.True(Protocol.RunTest(@"\NANDFlash\TK16L\Quarerio.DM.UK.dll", false, false));
        }

        // P10: the listing fills the panel's file tree, folders holding their files
        [Fact]
        public void Browsing_fills_the_file_tree()
        {
            AdminControl panel = ControllerStandIn.Show<AdminControl>(_standIn.Child<AdminParams>(ItemType.Administration));
            string xml;
            Assert.True(Protocol.Browse(@"\NANDFlash", true, 16384, false, false, out xml));
            Assert.True((bool)ControllerStandIn.Call(panel, "RefreshBrowseResult", @"\NANDFlash", xml));

            TreeView tree = ControllerStandIn.Field<TreeView>(panel, "tvFileTree");
            TreeNode folder = tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "TK16L");
            Assert.Contains("Quarerio.DM.Energy.dll", folder.Nodes.Cast<TreeNode>().Select(n => n.Text));
        }

        // P11: the selected node's path under the listed root goes to the clipboard
        [Fact]
        public void Copying_a_file_path()
        {
            AdminControl panel = ControllerStandIn.Show<AdminControl>(_standIn.Child<AdminParams>(ItemType.Administration));
            ControllerStandIn.Call(panel, "RefreshBrowseResult", @"\NANDFlash", "<browse><dir name=\"TK16L\"><file name=\"a.dll\" /></dir></browse>");
            TreeView tree = ControllerStandIn.Field<TreeView>(panel, "tvFileTree");
            tree.SelectedNode = tree.Nodes[0].Nodes[0];
            ControllerStandIn.Raise(panel, "cmiCopy_Click");
            Assert.Equal(@"\NANDFlash\TK16L\a.dll", Clipboard.GetText());
        }

        // P14: a program of the controller runs and its end is waited for
        [Fact]
        public void Running_a_program()
        {
            Assert.True(Protocol.RunFile(@"\NANDFlash\TK16L\Quarerio.DM.UK.dll", "-a", true, false));
            Assert.False(Protocol.RunFile(@"\NANDFlash\absent.exe", string.Empty, true, false));
        }

        // P15
        [Fact]
        public void Deleting_a_file()
        {
            Assert.True(Protocol.DeleteFile(@"\NANDFlash\TK16L\Quarerio.DM.UK.dll", false));
            Assert.False(File.Exists(ControllerFile(@"TK16L/Quarerio.DM.UK.dll")));
        }

        // P16 and P17: a new password, applied by the restart, is the one the kernel asks for next
        [Fact]
        public void A_password_set_with_a_restart_is_asked_for_by_the_kernel()
        {
            int shutdownTimeout = RemoteAdmin.Client.Settings.AppParams.SetPasswordShutdownTimeout;
            RemoteAdmin.Client.Settings.AppParams.SetPasswordShutdownTimeout = 0;
            try
            {
                Assert.True(Protocol.SetPassword(UserType.Admin, "secret1", true, false));
            }
            finally
            {
                RemoteAdmin.Client.Settings.AppParams.SetPasswordShutdownTimeout = shutdownTimeout;
            }
            Config.Params.Password = "secret1";
            Assert.True(ControllerStandIn.WaitFor(() => _standIn.Controller.Connect(false), 3000));
        }

        // P18: the controller's clock is set
        [Fact]
        public void Setting_the_date_and_time()
        {
            DateTime dateTime = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            Assert.True(Protocol.SetDateTime(dateTime, false));
            DateTime read;
            Assert.True(Protocol.GetDateTime(out read, true));
            Assert.InRange(read, dateTime, dateTime.AddSeconds(10));
        }
    }
}
