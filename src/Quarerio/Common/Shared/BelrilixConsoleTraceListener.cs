using System;
using System.Diagnostics;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Слушатель протоколирующий информацию в консоль.
    /// </summary>
    public class BelrilixConsoleTraceListener : TraceListener
    {
        #region Конственые методы

        /// <summary>
        /// Открывает новый экземпляр слушателя протоколирующих данных в консоль.
        /// </summary>
        public BelrilixConsoleTraceListener()
            : base("TextWriter")
        {
        }

        /// <summary>
        /// Закрывает файл, поток или процесс вывода.
        /// </summary>
        public override void Close()
        {
        }

        /// <summary>
        /// Освобождает данные.
        /// </summary>
        /// <param name="disposing">Признак вызова метода Dispose.</param>
        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                if (disposing)
                    Close();

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Сбрасывает буфер вывода, заставляя его записать все буферизированные данные в хранилище данных.
        /// </summary>
        public override void Flush()
        {
        }

        /// <summary>
        /// Запись сообщения в конец файла или потока.
        /// </summary>
        /// <param name="message">Запись сообщения.</param>
        public override void Write(string message)
        {
            lock (this)
            {
                // NeedIndent and WriteIndent come from TraceListener. The indent is written only
                // before the first text of a line.
                if (NeedIndent)
                    WriteIndent();

                Console.Write(message);
            }
        }

        /// <summary>
        /// Записывает сообщение, за которым следует признак конца строки, в конец файла или потока.
        /// </summary>
        /// <param name="message">Запись сообщения.</param>
        public override void WriteLine(string message)
        {
            lock (this)
            {
                if (NeedIndent)
                    WriteIndent();

                Console.WriteLine(message);

                // Marks the next call as the start of a new line, so it is indented again.
                NeedIndent = true;
            }
        }
        #endregion
    }    
}
