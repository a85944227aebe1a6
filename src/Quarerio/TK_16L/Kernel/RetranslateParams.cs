using System;
using Quarerio.Common.Shared;

namespace Quarerio.TK_16L.Kernel
{
    [Serializable]
#if UnitTest
#else
    [Settings ("TK16L[Ретрансляция]",
        ReadAccess = UserType.Admin | UserType.Support | UserType.User,
        WriteAccess = UserType.Admin)]
#endif
    [ExcludeObfuscation]
    public class RetranslateParams
    {
        readonly XPathXml _xpathXml;

        public RetranslateParams (XPathXml xpathXml)
        {
            _xpathXml = xpathXml;
        }

        /// <summary>
        /// Удалить все параметры из настроек
        /// </summary>
        public void RemoveSettings ()
        {
            try
            {
                _xpathXml.RemoveValues ("configuration/retranslateSettings");
                _xpathXml.SaveSettings ();
            }
            catch { }
        }
    }
}
