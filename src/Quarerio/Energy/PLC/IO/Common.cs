/*
 * Helpers shared by the PLC file stores: they build the dataRoot/concentratorID/meterID folder
 * path, name month files as year_month with an optional version suffix, and find the month files
 * for a date range. They also compare file names with year_month bounds and turn a file name back
 * into a date. The conversion pair writes and reads the six common command fields in one fixed
 * order through DataUtils, so data written by CommandToData can only be read back by DataToCommand
 * with the same firstHigh value.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Quarerio.Energy.PLC.ConsumerData;
using Quarerio.Common.Shared;
using Quarerio.Public;

namespace Quarerio.Energy.PLC.IO
{
    /// <summary>
    /// Общие полезные функции
    /// </summary>
    public static class Common
    {
        #region Public Methods
        /// <summary>
        /// Получить путь к данным концентратора
        /// </summary>
        /// <param name="dataRoot"></param>
        /// <param name="concentratorID"></param>
        /// <returns></returns>
        public static string GetConcentratorPath(string dataRoot, string concentratorID)
        {
            return System.IO.Path.Combine(dataRoot, concentratorID);
        }

        /// <summary>
        /// Получить путь к данным потребителя
        /// </summary>
        /// <param name="dataRoot"></param>
        /// <param name="concentratorID"></param>
        /// <param name="meterID"></param>
        /// <returns></returns>
        public static string GetMeterPath(string dataRoot, string concentratorID, string meterID)
        {
            // Example: root R, concentrator C and meter M give R/C/M with the platform separator.
            string concPath = GetConcentratorPath(dataRoot, concentratorID);
            concPath = System.IO.Path.Combine(concPath, meterID);
            return concPath;
        }

        /// <summary>
        /// Проверка находится ли имя файла в заданном промежутке
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="startFileName"></param>
        /// <param name="endFileName"></param>
        /// <returns></returns>
        public static bool FileNameInRange(string fileName, string startFileName, string endFileName)
        {
            // Any null argument counts as out of range.
            if (fileName == null || startFileName == null || endFileName == null)
            {
                return false;
            }
            fileName = Path.GetFileNameWithoutExtension(fileName);
            startFileName = Path.GetFileNameWithoutExtension(startFileName);
            endFileName = Path.GetFileNameWithoutExtension(endFileName);
            // All three names are cut to the shortest one, so a version suffix after year_month is
            // ignored. Example: file 0987_03_v2 against 0987_01 and 0987_06 compares 0987_03 and
            // returns true.
            int length = fileName.Length;
            if (startFileName.Length < length)
            {
                length = startFileName.Length;
            }
            if (endFileName.Length < length)
            {
                length = endFileName.Length;
            }
            if (fileName.Length > length)
            {
                fileName = fileName.Substring(0, length);
            }
            if (startFileName.Length > length)
            {
                startFileName = startFileName.Substring(0, length);
            }
            if (endFileName.Length > length)
            {
                endFileName = endFileName.Substring(0, length);
            }
            // Both bounds are inclusive; zero-padded year_month strings compare in date order.
            if (String.Compare(fileName, startFileName) < 0 ||
                String.Compare(fileName, endFileName) > 0)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Возвращает список файлов для чтения з учётом Date
        /// </summary>
        /// <param name="dataPath"></param>
        /// <param name="dateStart"></param>
        /// <param name="dateEnd"></param>
        /// <returns></returns>
        public static string[] GetFiles(string dataPath, string extension, string version, DateTime dateStart, DateTime dateEnd)
        {
            string[] result = null;
            // Returns null, not an empty array, when the folder is missing.
            if (dataPath == null || !System.IO.Directory.Exists(dataPath))
            {
                return result;
            }
            // Ranges of at most twelve months in ascending order probe each month's expected file
            // name. Wider or reversed ranges list every file matching the naming pattern,
            // including the MinValue to MaxValue span used for full reads.
            if (dateStart <= dateEnd && dateStart.AddMonths(12) >= dateEnd)
            {
                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                DateTime current = dateStart;
                // Moving the end one month later makes the loop include the end month. Example:
                // start on day 15 of month 1 and end on day 10 of month 3 probe months 1, 2 and 3.
                // Start on day 10 and end on day 15 probe month 4 as well.
                dateEnd = dateEnd.AddMonths(1);
                do
                {
                    string filePath = System.IO.Path.Combine(dataPath, GetFileName(current, extension, version));
                    if (BelrilixFileStream.Exists(filePath))
                    {
                        list.Add(filePath);
                    }
                    current = current.AddMonths(1);
                } while (current < dateEnd);
                result = list.ToArray();
            }
            else
            {
                // Pattern ????_??.ext without a version, or ????_??_vVERSION.ext with one, so
                // files of other versions are not listed.
                string filter = String.Empty;
                if (version.Length == 0)
                {
                    filter = String.Format("????_??.{0}", extension);
                }
                else
                {
                    filter = String.Format("????_??_v{0}.{1}", version, extension);
                }
                result = System.IO.Directory.GetFiles(dataPath, filter);
            }
            if (DataUtils.Length(result) > 0)
            {
                // Sorting the names orders the files by month, which CommandStore.Read relies on
                // to keep the latest copy of duplicate commands.
                Array.Sort(result);
            }
            return result;
        }

        /// <summary>
        /// Получение имени файла со всеми параметрами
        /// </summary>
        /// <param name="dateTime"></param>
        /// <param name="extension">расширение файла</param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static string GetFileName(DateTime dateTime, string extension, string version)
        {
            // Year padded to four digits and month to two. Example: year 987, month 3, extension
            // cms and version 2 give 0987_03_v2.cms; an empty or null version gives 0987_03.cms.
            if (string.IsNullOrEmpty(version))
            {
                return String.Format("{0:D4}_{1:D2}.{2}", dateTime.Year, dateTime.Month, extension);
            }
            return String.Format("{0:D4}_{1:D2}_v{2}.{3}", dateTime.Year, dateTime.Month, version, extension);
        }

		/// <summary>
        /// Получить дату по имени файла
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static DateTime GetFileDate(string fileName)
        {
            fileName = Path.GetFileNameWithoutExtension(fileName);
            string[] split = fileName.Split('_');
            // A name without an underscore cannot hold both year and month.
            if (split.Length < 2)
            {
                return DateTime.MinValue;
            }
            try
            {
                // Example: 0987_03_v2 gives the first day of month 3 of year 987, ignoring the
                // suffix. Parse failures and invalid months both reach the catch and give
                // DateTime.MinValue.
                int year = int.Parse(split[0]);
                int month = int.Parse(split[1]);
				return new DateTime(year, month, 1);
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        #endregion

        #region Функции конвертации

        /// <summary>
        /// Конвертирование команды в массив данных
        /// </summary>
        /// <param name="value"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="firstHigh"></param>
        public static void CommandToData(ConsumerMeterCommand value, ref byte[] data, ref int offset, bool firstHigh)
        {
            if (value == null)
            {
                return;
            }
            // Field order is CmdDt, ServerId, Tag, LifeTimeDt, Status as Int32, DoneDt;
            // DataToCommand reads in the same order.
            DataUtils.DateTime2000ToData(value.CmdDt, ref data, ref offset, firstHigh);
            DataUtils.Int32ToData(value.ServerId, ref data, ref offset, firstHigh);
            DataUtils.Int32ToData(value.Tag, ref data, ref offset, firstHigh);
            DataUtils.DateTime2000ToData(value.LifeTimeDt, ref data, ref offset, firstHigh);
            DataUtils.Int32ToData((int)value.Status, ref data, ref offset, firstHigh);
            DataUtils.DateTime2000ToData(value.DoneDt, ref data, ref offset, firstHigh);
        }

        public static bool DataToCommand(byte[] data, ref int offset, bool firstHigh, ref ConsumerMeterCommand value)
        {
            // A null value is replaced by a new base command, while a subclass instance passed in
            // is filled in place. Reading stops with false at the first field that cannot be read.
            if (value == null)
            {
                value = new ConsumerMeterCommand();
            }
            if (!DataUtils.DataToDateTime2000(data, ref offset, firstHigh, out value.CmdDt))
            {
                return false;
            }
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out value.ServerId))
            {
                return false;
            }
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out value.Tag))
            {
                return false;
            }
            if (!DataUtils.DataToDateTime2000(data, ref offset, firstHigh, out value.LifeTimeDt))
            {
                return false;
            }
            int status = 0;
            if (!DataUtils.DataToInt32(data, ref offset, firstHigh, out status))
            {
                return false;
            }
            // Status is stored as its Int32 value and cast back with no range check.
            value.Status = (EConsumerMeterCommandStatus)status;
            if (!DataUtils.DataToDateTime2000(data, ref offset, firstHigh, out value.DoneDt))
            {
                return false;
            }
            return true;
        }
        #endregion


    }

}
