/*
 * Exception built on TMy_Exception with the fixed message "Invalid file format!".
 */
using Quarerio.Public.Exceptions;
using Quarerio.Common.Shared;

namespace Quarerio.Energy.IO
{
    [ExcludeObfuscation]
    public class EnergyXmlParserException : TMy_Exception
    {
        public EnergyXmlParserException() : base("Неверный формат файла!") { }
    }
}
