// Stand-in for the export library of the controller panel (Quarerio.AsnPrj.Config.ExcelExporter),
// which cannot be had. Written from its one caller (ControllerControl.buttonExcel_Click) on the
// NPOI package: it writes the records to an .xls workbook, one row per record.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Quarerio.AsnPrj.Config
{
  /// <summary>
  /// Выгрузка описания контроллера и его счетчиков в файл Excel (.xls)
  /// </summary>
  public class ExcelExporter
  {
    /// <summary>
    /// Строка таблицы: контроллер, точка измерения, счетчик и линия связи.
    /// Столбцы идут в порядке свойств, заголовок столбца - имя свойства, разбитое на слова.
    /// </summary>
    public class Record
    {
      public string IpАдрес { get; set; }
      public string Заголовок { get; set; }
      public string СерийныйНомер { get; set; }
      public string ПараметрТочкиИзмеренияИдентификатор { get; set; }
      public string ПараметрТочкиИзмеренияОписание { get; set; }
      public string КоэффициентТрансформацииТокаВПервичнойСети { get; set; }
      public string КоэффициентТрансформацииТокаВВторичнойСети { get; set; }
      public string КоэффициентТрансформацииНапряженияВПервичнойСети { get; set; }
      public string КоэффициентТрансформацииНапряженияВВторичнойСети { get; set; }
      public string ПараметрСчётчикаТипСчётчика { get; set; }
      public string ПараметрСчётчикаСерийныйНомер { get; set; }
      public string ПараметрСчётчикаСвязнойНомер { get; set; }
      public string ОсновнаяЛинияТкТипЛинии { get; set; }
      public string ОсновнаяЛинияТкОписание { get; set; }
    }

    /// <summary>
    /// Столбцы контроллера (IP адрес, заголовок, серийный номер), которые сливаются у записей
    /// с одинаковым IP адресом
    /// </summary>
    private const int _controllerColumns = 3;

    private readonly List<Record> _records = new List<Record>();

    /// <summary>
    /// Группы подряд идущих записей с одинаковым IP адресом: первая строка и число строк
    /// </summary>
    private readonly List<KeyValuePair<int, int>> _merged = new List<KeyValuePair<int, int>>();

    public void AddRecord(Record record)
    {
      _records.Add(record);
    }

    /// <summary>
    /// Собирает записи с одинаковым IP адресом вместе (в порядке первого появления адреса);
    /// ячейки контроллера у них сливаются в одну при сохранении.
    /// </summary>
    public void MergeRecordsBySameIp()
    {
      var order = new List<string>();
      var groups = new Dictionary<string, List<Record>>();
      foreach (Record record in _records)
      {
        string ip = record.IpАдрес ?? string.Empty;
        List<Record> group;
        if (!groups.TryGetValue(ip, out group))
        {
          group = new List<Record>();
          groups.Add(ip, group);
          order.Add(ip);
        }
        group.Add(record);
      }
      _records.Clear();
      _merged.Clear();
      foreach (string ip in order)
      {
        if (groups[ip].Count > 1)
          _merged.Add(new KeyValuePair<int, int>(_records.Count, groups[ip].Count));
        _records.AddRange(groups[ip]);
      }
    }

    public void Save(string fileName)
    {
      PropertyInfo[] columns = typeof(Record).GetProperties();
      var workbook = new HSSFWorkbook();
      ISheet sheet = workbook.CreateSheet("Контроллер");

      ICellStyle headerStyle = workbook.CreateCellStyle();
      IFont font = workbook.CreateFont();
      font.Boldweight = (short) FontBoldWeight.Bold;
      headerStyle.SetFont(font);
      headerStyle.WrapText = true;

      IRow header = sheet.CreateRow(0);
      for (int c = 0; c < columns.Length; c++)
      {
        ICell cell = header.CreateCell(c);
        cell.SetCellValue(Title(columns[c].Name));
        cell.CellStyle = headerStyle;
        sheet.SetColumnWidth(c, 20*256);
      }

      for (int r = 0; r < _records.Count; r++)
      {
        IRow row = sheet.CreateRow(r + 1);
        for (int c = 0; c < columns.Length; c++)
          row.CreateCell(c).SetCellValue((string) columns[c].GetValue(_records[r], null) ?? string.Empty);
      }

      ICellStyle mergedStyle = workbook.CreateCellStyle();
      mergedStyle.VerticalAlignment = VerticalAlignment.Center;
      foreach (KeyValuePair<int, int> group in _merged)
      {
        for (int c = 0; c < _controllerColumns; c++)
        {
          sheet.AddMergedRegion(new CellRangeAddress(group.Key + 1, group.Key + group.Value, c, c));
          sheet.GetRow(group.Key + 1).GetCell(c).CellStyle = mergedStyle;
        }
      }

      using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
        workbook.Write(stream);
    }

    /// <summary>
    /// "КоэффициентТрансформацииТока" -> "Коэффициент трансформации тока"
    /// </summary>
    private static string Title(string name)
    {
      var sb = new StringBuilder();
      for (int i = 0; i < name.Length; i++)
      {
        char ch = name[i];
        if (i > 0 && char.IsUpper(ch) && !char.IsUpper(name[i - 1]))
          sb.Append(' ').Append(char.ToLower(ch));
        else
          sb.Append(ch);
      }
      return sb.ToString();
    }
  }
}
