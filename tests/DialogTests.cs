using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Quarerio.AsnPrj.Config;
using Xunit;

namespace ClientTK16L.Tests
{
    public class DialogTests
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        private static void Enter(Form form, string control, string text)
        {
            ((Control) form.GetType().GetField(control, Private).GetValue(form)).Text = text;
        }

        /// <summary>
        /// Presses OK through the dialog's own handler; true when it accepted the entries.
        /// </summary>
        private static bool PressOK(Form form)
        {
            form.DialogResult = DialogResult.None;
            form.GetType().GetMethod("btnOK_Click", Private).Invoke(form, new object[] { null, EventArgs.Empty });
            return form.DialogResult == DialogResult.OK;
        }

        // A dialog keeps itself open on a wrong entry and closes with OK on a right one
        [Fact]
        public void DialogsRefuseWrongEntries()
        {
            // The serial number is required only in factory mode, where it is written.
            using (var form = new ClientTK16L.Controller.SetDeviceInfo(string.Empty, "h", "c", true))
                Assert.False(PressOK(form));
            using (var form = new ClientTK16L.Controller.SetDeviceInfo(string.Empty, "h", "c", false))
                Assert.True(PressOK(form));
        }

        // Ctrl+F search of the configuration tree: the next matching node after the selected
        // one, wrapping round; no text finds nothing
        [Fact]
        public void SearchFormFindsNextNodeAndWraps()
        {
            var tree = new TreeView();
            TreeNode root = tree.Nodes.Add("Конфигурация");
            TreeNode first = root.Nodes.Add("Счетчик 1");
            root.Nodes.Add("Точка учета");
            TreeNode second = root.Nodes.Add("счетчик 2");
            using (var form = new SearchForm(tree))
            {
                Assert.False(form.FindNext());
                Enter(form, "tbxText", "СЧЕТЧИК");
                Assert.True(form.FindNext());
                Assert.Same(first, tree.SelectedNode);
                Assert.True(form.FindNext());
                Assert.Same(second, tree.SelectedNode);
                Assert.True(form.FindNext());
                Assert.Same(first, tree.SelectedNode);
            }
        }

        private static ExcelExporter.Record Meter(string ip, string serial)
        {
            return new ExcelExporter.Record { IpАдрес = ip, Заголовок = "К" + ip, ПараметрСчётчикаСерийныйНомер = serial };
        }

        // The controller panel's export: one row per meter, rows of one IP brought together with the
        // controller cells merged over them
        [Fact]
        public void ExcelExportWritesOneRowPerMeterAndMergesSameIp()
        {
            var excel = new ExcelExporter();
            excel.AddRecord(Meter("127.0.0.1", "1"));
            excel.AddRecord(Meter("127.0.0.2", "2"));
            excel.AddRecord(Meter("127.0.0.1", "3"));
            excel.MergeRecordsBySameIp();
            string file = Path.Combine(Path.GetTempPath(), "export-test.xls");
            excel.Save(file);

            ISheet sheet;
            using (var stream = File.OpenRead(file))
                sheet = new HSSFWorkbook(stream).GetSheetAt(0);
            Assert.Equal(3, sheet.LastRowNum);
            Assert.Equal("1", sheet.GetRow(1).GetCell(10).StringCellValue);
            Assert.Equal("3", sheet.GetRow(2).GetCell(10).StringCellValue);
            Assert.Equal("127.0.0.2", sheet.GetRow(3).GetCell(0).StringCellValue);
            Assert.Equal(3, sheet.NumMergedRegions);
            Assert.Equal("B2:B3", sheet.GetMergedRegion(1).FormatAsString());
            File.Delete(file);
        }

        // The main window's designer code loads its icons from ClientTK16L.Main.resources: the
        // tree's image list needs an image for each index it names (0..22)
        [Fact]
        public void MainWindowResourcesLoadUnderTheirClassName()
        {
            Assembly program = typeof(Quarerio.AsnPrj.Config.ExcelExporter).Assembly;
            var resources = new ResourceManager("ClientTK16L.Main", program);
            using (var images = new ImageList())
            {
                images.ImageStream = (ImageListStreamer) resources.GetObject("imageTree.ImageStream");
                Assert.Equal(23, images.Images.Count);
            }
            Assert.IsType<Icon>(resources.GetObject("$this.Icon"));
            Assert.IsType<Bitmap>(resources.GetObject("toolSave.Image"));
        }
    }
}
