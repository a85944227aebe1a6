/*
 * Builds HTML reports from WinForms controls and saves them through a save dialog. MakeReport
 * takes a title and a file name from the parent parameter objects of the selected item. It tries
 * the energy-point/journal path first and the PLC path second, strips forbidden characters from
 * the name, and hands the grid to CreateHtmpDoc. MakeReportTopology walks a TreeView of meters
 * depth-first and writes one row per meter. Both fill the shared HtmlDocumentTemplate by plain
 * string replacement, write the result as UTF-16 text and offer to open the saved file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ClientTK16L.Modules.Energy;
using Quarerio.Common;
using Quarerio.Common.Shared;
using Quarerio.Energy.PLC.DM;

using MeterCommon = Quarerio.Energy.Common.Manage_Energy_Meter;

namespace ClientTK16L
{
	/// <summary>
	/// Every member is static, so the template and the character list are the only shared data.
	/// </summary>
	internal class HtmlTableExporter
	{
		/// <summary>
		/// {#DESC#} occurs twice, in the title and in the bold heading, and string.Replace fills
		/// both; {#TABLE_DATA#} receives the generated tr rows between the table tags.
		/// </summary>
		public const string HtmlDocumentTemplate =
		"<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">\n" +
		"<html>\n" +
		"<head><title>{#DESC#}</title></head>\n" +
		"<body><center>\n" +
		"<p><b>{#DESC#}</b></p><hr/>\n<table border = \"1\" align=\"center\" valign=\"center\">\n" +
		"{#TABLE_DATA#}\n" +
		"</table>\n</center></body><hr/>\n</html>";
		
		
		/// <summary>
		/// Characters replaced with '_' in suggested file names; the space is included, so "Энергия
		/// [5]" becomes "Энергия__5_".
		/// </summary>
		private static char[] ForbitSymbols = new char[] {'+', '=', '[', ']', ':', ';',
            '«', '<', '>', '|', '.', '/', '\\', '*', '?', ':', '?', ' ', '"' };
		                                                             
		/// <summary>
		/// Метод создает отчет и выводит таблицу данных на экран
		/// </summary>
		public static void MakeReport(IParams initParams, string info, DataGridView dataGridView, DateTime FromDt, DateTime ToDt)
		{
			// A null grid and an empty grid both end here with a message and no save dialog.
			if (dataGridView == null || dataGridView.Rows.Count == 0)
			{
				MessageBox.Show("Данных нет!", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}

			string ExportInfo;
			string ExportFileName;

			// The energy builder runs first, and the PLC builder runs only when it returns false;
			// if both fail the method exits without a message. Each builder resets both out values
			// to empty at its start, so the second call overwrites whatever the first left.
			if (!CreateExportInfoEnergy(initParams, info, FromDt, ToDt, out ExportInfo, out ExportFileName))
				if (!CreateExportInfoEnergyPLC(initParams, info, FromDt, ToDt, out ExportInfo, out ExportFileName))
					return;
            
            // Runs after both builders, so the cleaning covers whichever format produced the name;
            // hyphens in the dd-MM dates are not in the list and stay.
            for (int i = 0; i < ForbitSymbols.Length; i++ ) ExportFileName = ExportFileName.Replace(ForbitSymbols[i], '_');
			
			var save = new SaveFileDialog
			{
				DefaultExt = ".hml",
				Filter = @"html файлы|*.html",
				FileName = ExportFileName,
				InitialDirectory = System.IO.Directory.GetCurrentDirectory()
			};

			if (save.ShowDialog() != DialogResult.OK)
                return;

			// A false result covers any exception thrown while opening or writing the file.
			if (!CreateHtmpDoc(ExportInfo, save.FileName, dataGridView))
			{
				MessageBox.Show("Экспорт не удался!", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			if (MessageBox.Show("Данные успешно сохранены.\nОткрыть файл?", "Экспорт данных", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) ==
			    DialogResult.Yes)
				try
				{
					// Opens the saved file with the shell's associated program; a failure to
					// launch is ignored because the file already exists.
					System.Diagnostics.Process.Start(save.FileName);
				}
				catch
				{
				}
		}

		/// <summary>
		/// Метод создает отчет и выводит таблицу данных на экран
		/// </summary>
		public static void MakeReportTopology(TreeView treeView, string m225Type, string m225LinkAddr)
		{
			var save = new SaveFileDialog
			{
				DefaultExt = ".hml",
				Filter = @"html файлы|*.html",
				FileName = @"Topology" + m225LinkAddr,
				InitialDirectory = System.IO.Directory.GetCurrentDirectory()
			};

			if (save.ShowDialog() != DialogResult.OK)
				return;

			// The outer try swallows any exception from the tree walk, the table building, the
			// writing or the message box, so the method then ends without a message.
			try
			{
				// Passing false overwrites an existing file; Encoding.Unicode writes UTF-16
				// little-endian with a byte order mark.
				using (var sw = new StreamWriter(save.FileName, false, Encoding.Unicode))
				{
					try
					{
						string strDocument = HtmlDocumentTemplate
							.Replace("{#DESC#}", string.Format("Топология концетратора {0} адрес {1}h", m225Type, m225LinkAddr));


						string sTableData = string.Empty;

						var listMeters = new List<PlcTreeM225Meter>();
						// Only root nodes are iterated here; GetTreeMeter descends into each one,
						// so the list holds parents before their children.
						foreach (TreeNode node in treeView.Nodes)
						{
							GetTreeMeter(node, listMeters);
						}

						foreach (PlcTreeM225Meter m225 in listMeters)
						{
							// Meters at even list positions (first, third, ...) get the grey
							// background.
							sTableData += "<tr align=\"center\"" + (listMeters.IndexOf(m225)%2 == 0 ? " bgcolor=\"#DDDDDD\"" : "") + ">\n";
							// Non-negative serials print in decimal; negative ones use the
							// hexadecimal "X2" format instead.
							sTableData += "<td>" + (m225.Serial >= 0 ? m225.Serial.ToString() : m225.Serial.ToString("X2")) + "</td>\n";
							sTableData += "<td>" + SettingsAttribute.EnumToStr(m225.mType) + "</td>\n";
							sTableData += "<td>" + SettingsAttribute.EnumToStr(m225.Status) + "</td>\n";
							sTableData += "</tr>\n\n";
						}
						strDocument = strDocument.Replace("{#TABLE_DATA#}", sTableData);

						sw.Write(strDocument);
					}
					finally
					{
						sw.Close();
					}
				}

				if (MessageBox.Show("Данные успешно сохранены.\nОткрыть файл?", "Экспорт данных", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
					try
					{
						System.Diagnostics.Process.Start(save.FileName);
					}
					catch
					{
					}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Получить рекурсивно всех потомков
		/// </summary>
		/// <param name="node"></param>
		/// <param name="mList"></param>
		private static void GetTreeMeter(TreeNode node, List<PlcTreeM225Meter> mList)
		{
			// Every node's Tag is cast to PlcTreeM225Meter, so the tree must carry only such tags;
			// each node is added before its children (pre-order).
			mList.Add((PlcTreeM225Meter)node.Tag);
			
			foreach (TreeNode childNode in node.Nodes)
				GetTreeMeter(childNode, mList);
		}

		private static bool CreateExportInfoEnergyPLC(IParams initParams, string info, DateTime FromDt, DateTime ToDt, out string ExportInfo, out string ExportFileName)
		{
			ExportInfo = string.Empty;
			ExportFileName = string.Empty;

			// The PLC path needs a DevicePLC ancestor. Under it, a MeterPLC ancestor selects the
			// per-meter title; otherwise a WorkStorePLC ancestor is required for the
			// concentrator-level title.
			var deviceParams = (ClientTK16L.Modules.PLC.DevicePLCParams) Common.GetParentParams(initParams, ItemType.DevicePLC);
			if (deviceParams != null)
			{
				var meterParams = (ClientTK16L.Modules.PLC.MeterPLCParams)Common.GetParentParams(initParams, ItemType.MeterPLC);
				if (meterParams == null)
				{
					var m225Params = (ClientTK16L.Modules.PLC.WorkStorePLCParams)Common.GetParentParams(initParams, ItemType.WorkStorePLC);
					if (m225Params == null)
						return false;
					
					ExportInfo =
						string.Format("Экспорт {0} концентратор {1}[{2}] с {3:dd-MM-yyyy} по {4:dd-MM-yyyy}", info,
						              deviceParams.DeviceParams.Desc, deviceParams.DeviceParams.Id, FromDt, ToDt);

					ExportFileName =
						string.Format("{0} концентратор {1}[{2}] с {3:dd-MM-yyyy} по {4:dd-MM-yyyy}", info,
						              deviceParams.DeviceParams.Desc, deviceParams.DeviceParams.Id, FromDt, ToDt);
				}
				else
				{
					ExportInfo = string.Format("Экспорт {0} {1}[{2}] Меркурий [{3}] с {4:dd-MM-yyyy} по {5:dd-MM-yyyy}",
					                           info, deviceParams.DeviceParams.Desc, deviceParams.DeviceParams.Id,
					                           meterParams.DeviceParams.Serial, FromDt, ToDt);

					ExportFileName = string.Format("{0} {1}[{2}] Меркурий [{3}] с {4:dd-MM-yyyy} по {5:dd-MM-yyyy}",
					                               info, deviceParams.DeviceParams.Desc, deviceParams.DeviceParams.Id,
					                               meterParams.DeviceParams.Serial, FromDt, ToDt);
				}
				return true;
			}
			return false;
		}

		private static bool CreateExportInfoEnergy(IParams initParams, string info, DateTime FromDt, DateTime ToDt, out string ExportInfo, out string ExportFileName)
		{
			ExportInfo = string.Empty;
			ExportFileName = string.Empty;

			// With a PointEnergy ancestor, a MeterEnergy ancestor is mandatory; without a point, a
			// JournalUSPD ancestor gives a title that holds only the info text and the dates.
			var pointEnergyParams = (PointEnergyParams)Common.GetParentParams(initParams, ItemType.PointEnergy);
			if (pointEnergyParams != null)
			{
				var meterEnergyParams = (MeterEnergyParams)Common.GetParentParams(initParams, ItemType.MeterEnergy);
				if (meterEnergyParams == null)
				{
					return false;
				}

				string coefTransfI;
				// A zero denominator prints "?" instead of dividing; for example, CoefTransfI1 =
				// 100 and CoefTransfI2 = 5 give "20" through the "0" format.
				if(pointEnergyParams.CoefTransfI2 == 0)
				{
					coefTransfI = @"?";
				}
				else
				{
					var coef = pointEnergyParams.CoefTransfI1/pointEnergyParams.CoefTransfI2;
					coefTransfI = coef.ToString(@"0");
				}

				string coefTransfU;
				if (pointEnergyParams.CoefTransfU2 == 0)
				{
					coefTransfU = @"?";
				}
				else
				{
					var coef = pointEnergyParams.CoefTransfU1 / pointEnergyParams.CoefTransfU2;
					coefTransfU = coef.ToString(@"0");
				}

				ExportInfo =
					string.Format("Экспорт {0} {1}[{2} КТ={3} КН={4}] {5}[{6} связной {7}] с {8:dd-MM-yyyy} по {9:dd-MM-yyyy}", info,
								  pointEnergyParams.Description, pointEnergyParams.ID, 
								  coefTransfI, coefTransfU,
								  MeterCommon.MeterTypeToString((int)meterEnergyParams.MeterType),
								  meterEnergyParams.SerialNumber,
								  meterEnergyParams.LinkNumber,
								  FromDt, ToDt);

				// Uses only arguments 0–2, 5, 6, 8 and 9 of the same list, so the file name leaves
				// out КТ, КН and the link number and uses two-digit years; string.Format allows
				// unused arguments.
				ExportFileName =
					string.Format("{0} {1}[{2}] {5}[{6}] с {8:dd-MM-yy} {9:dd-MM-yy}", info,
								  pointEnergyParams.Description, pointEnergyParams.ID,
								  coefTransfI, coefTransfU,
								  MeterCommon.MeterTypeToString((int)meterEnergyParams.MeterType),
								  meterEnergyParams.SerialNumber,
								  meterEnergyParams.LinkNumber,
								  FromDt, ToDt);
			}
			else
			{
				var jurnalUspdParams = (JournalUspdParams)Common.GetParentParams(initParams, ItemType.JournalUSPD);
				if (jurnalUspdParams == null)
				{
					return false;
				}
				
				ExportInfo =
					string.Format("Экспорт {0} с {1:dd-MM-yyyy} по {2:dd-MM-yyyy}", info, 
								  FromDt, ToDt);

				ExportFileName =
					string.Format("{0} с {1:dd-MM-yy} {2:dd-MM-yy}", info,
								  FromDt, ToDt);			
			}

			return true;
		}

		/// <summary>
		/// Метод создает Html документ
		/// </summary>
		/// <param name="desc">Описание</param>
		/// <param name="file_path">Путь к документу</param>
		/// <param name="data">Данные</param>
		/// <returns>True если выполнилось, иначе false</returns>
		public static bool CreateHtmpDoc(string desc, string file_path, DataGridView data)
		{
			try
			{
				using (var sw = new StreamWriter(file_path, false, Encoding.Unicode))
				{
					try
					{
						//начало формирования HTML страницы
						string sDocument = HtmlDocumentTemplate
							.Replace("{#DESC#}", desc);

						// The header row takes each column's HeaderText in column order, with its
						// own darker background.
						string sTableData = "<tr bgcolor=\"#999999\" align=\"center\">\n";
						for (int index = 0; index < data.Columns.Count; index++)
							sTableData += "<th>" + data.Columns[index].HeaderText + "</th>\n";
						sTableData += "</tr>\n";

						foreach (DataGridViewRow rows in data.Rows)
						{
							// Striping follows the grid row index, so the first data row (index 0)
							// is grey.
							sTableData += "<tr align=\"center\"" + (rows.Index%2 == 0 ? " bgcolor=\"#DDDDDD\"" : "") + ">\n";
							foreach (DataGridViewCell cell in rows.Cells)
								sTableData += "<td>" + cell.Value + "</td>\n";
							sTableData += "</tr>\n\n";
						}
						sDocument = sDocument.Replace("{#TABLE_DATA#}", sTableData);

						sw.Write(sDocument);
					}
					finally
					{
						// Close runs before the using block disposes the writer; disposing a
						// writer that is already closed has no further effect.
						sw.Close();
					}
				}
			}
			catch
			{
				// Any exception from opening, building or writing reaches the caller only as this
				// false result.
				return false;
			}

			return true;
		}
	}
}
