using System;
using Quarerio.Public.Exceptions;

namespace Quarerio.Public.TK_16L
{
    /// <summary>
    ///     Класс исключения, возникающего в ядре модуля ТК-16L
    /// </summary>
    public class TK16L_Kernel_Module_Exception : TMy_Exception
    {
        /// <summary>
        ///     Конструктор класса исключения, возникающего в ядре модуля ТК-16L
        /// </summary>
        /// <param name="exc_message">Сообщение об ошибке</param>
        /// <param name="Exc_class">Вид исключения</param>
        /// <param name="Exc_code">Код исключения</param>
        /// <param name="original_exc">Вложенное исключение</param>
        public TK16L_Kernel_Module_Exception(string exc_message, ExceptionClass Exc_class, int Exc_code,
                                              Exception original_exc) :
                                                  base(exc_message, Exc_class, Exc_code, original_exc)
        {
        }
    }
}
