using System;
using System.IO;
using System.Text;
using Quarerio.Common.Shared;

namespace Quarerio.TK_16L.Kernel
{
    /// <summary>
    /// Журнал событий контроллера. Каждое событие дописывается строкой в файл журнала в каталоге
    /// архива: дата и время, код события, подробности.
    /// </summary>
    public class JournalDevice
    {
        public const string JournalFileName = "journal.txt";

        private static readonly JournalDevice _this = new JournalDevice();
        private readonly object _syncObject = new object();

        /// <summary>
        /// Журнал контроллера
        /// </summary>
        public static JournalDevice This
        {
            get { return _this; }
        }

        /// <summary>
        /// Записать событие коррекции времени контроллера
        /// </summary>
        /// <param name="shiftTime">Коррекция, с</param>
        public static void WriteJournalCorrectTime(double shiftTime)
        {
            EventJournalCorrectTimeDevice journalEvent = new EventJournalCorrectTimeDevice();
            journalEvent.DateTime = DateTime.Now;
            journalEvent.ShiftTime = shiftTime;
            This.Write(journalEvent);
        }

        /// <summary>
        /// Записать событие. Ошибка записи попадает в трассировку и не прерывает вызывающего.
        /// </summary>
        public void Write(EventJournal journalEvent)
        {
            try
            {
                string line = string.Format("{0:dd.MM.yyyy HH:mm:ss};{1};{2}{3}", journalEvent.DateTime,
                    (int)journalEvent.EventType, journalEvent.DetailToStr(), Environment.NewLine);
                lock (_syncObject)
                {
                    string fileName = Path.Combine(Settings.AppParams.ModuleArchiveDirectory, JournalFileName);
                    File.AppendAllText(fileName, line, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                BelrilixDiagnose.WriteException("JournalDevice.Write", ex);
            }
        }
    }
}
