using System;
using System.Reflection;
using System.Windows.Forms;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// The main window as the program opens it (its Load event runs Main.Init), with no
    /// configuration file named, so nothing asks. It is shown only where a test needs it on screen:
    /// under Mono closing a shown window validates the panel in it, and the meter panel's
    /// ErrorProvider walk then never ends. Reflection on Main stays here.
    /// </summary>
    internal sealed class MainWindow : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public readonly Main Form;

        /// <param name="configFileName">the configuration Main.Init reopens (S2); none when empty</param>
        /// <param name="show">shown as the program shows it</param>
        public MainWindow(string configFileName = "", bool show = false)
        {
            Settings.AppParams.ConfigFileName = configFileName;
            Config.Params.RootItem.Items.Clear();
            Config.SaveEnabled = false;
            Form = new Main();
            if (show)
                Form.Show();
            else
                typeof(Form).GetMethod("OnLoad", Private).Invoke(Form, new object[] { EventArgs.Empty });
        }

        public TreeView Tree
        {
            get { return Get<TreeView>("tvItems"); }
        }

        /// <summary>
        /// The right pane, where the selected item's panel goes
        /// </summary>
        public Panel Info
        {
            get { return Get<Panel>("pnlInfo"); }
        }

        public ListBox Log
        {
            get { return Get<ListBox>("lbxLog"); }
        }

        public T Get<T>(string field)
        {
            return (T) typeof(Main).GetField(field, Private).GetValue(Form);
        }

        /// <summary>
        /// Runs a menu or context menu handler, e.g. "cmExpand_Click"
        /// </summary>
        public void Click(string handler)
        {
            Call(handler, Form, EventArgs.Empty);
        }

        public void Call(string method, params object[] args)
        {
            typeof(Main).GetMethod(method, Private).Invoke(Form, args);
        }

        /// <summary>
        /// Selects a node as a click does: the tree's AfterSelect handler (the hidden tree has no
        /// window that would raise it)
        /// </summary>
        public void Select(TreeNode node)
        {
            Tree.SelectedNode = node;
            Call("tvItems_AfterSelect", Tree, new TreeViewEventArgs(node));
        }

        /// <summary>
        /// A key pressed in the tree
        /// </summary>
        public void KeyDown(Keys keys)
        {
            typeof(Control).GetMethod("OnKeyDown", Private).Invoke(Tree, new object[] { new KeyEventArgs(keys) });
        }

        /// <summary>
        /// The tree node of the first item of this type
        /// </summary>
        public TreeNode Node(ItemType type)
        {
            return Find(Tree.Nodes, type);
        }

        private static TreeNode Find(TreeNodeCollection nodes, ItemType type)
        {
            foreach (TreeNode node in nodes)
            {
                if (((Item) node.Tag).ItemType == type)
                    return node;
                TreeNode child = Find(node.Nodes, type);
                if (child != null)
                    return child;
            }
            return null;
        }

        public void Dispose()
        {
            Config.SaveEnabled = false;
            // the panels are single shared instances: taken out so that they outlive this window
            Info.Controls.Clear();
            if (Form.Visible)
                Form.Close();
            Unhook(Form);
            Form.Dispose();
        }

        /// <summary>
        /// Main.Init hooked the static logs and the SaveEnabled event
        /// </summary>
        public static void Unhook(Main form)
        {
            Common.LogEvent -= (LogEventHandler) Delegate.CreateDelegate(typeof(LogEventHandler), form, "OnLog");
            RemoteAdmin.Client.Common.LogEvent = null;
            Config.SaveEnabledEvent -= (SaveEnabledHandler) Delegate.CreateDelegate(typeof(SaveEnabledHandler), form, "OnSaveEnabled");
        }
    }
}
