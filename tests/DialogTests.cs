using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Quarerio.AsnPrj.Config;
using Xunit;

namespace ClientTK16L.Tests
{
    public class DialogTests
    {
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
    }
}
