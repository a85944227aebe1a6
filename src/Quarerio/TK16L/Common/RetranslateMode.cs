using System;
using Quarerio.Common.Shared;

namespace Quarerio.TK16L.Common {
    /// <summary>
    /// Режим ретрансляции данных 
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public enum RetranslateMode {
        /// <summary>
        /// Выкл
        /// </summary>
         [Settings("Выкл")]       
        None = 0,
        /// <summary>
        /// Основной (сбор данных)
        /// </summary>
        [Settings("Основной (сбор данных)")]
        MainDataRead = 1,
        /// <summary>
        /// Расширенный (сбор данных, удаленные порты)
        /// </summary>
        [Settings("Расширенный (сбор данных, удаленные порты)")]
        AdvancedDataReadVirtualPorts = 2,
        /// <summary>
        /// Сервисный
        /// </summary>
        [Settings("Сервисный")]
        Service = 3,
        
        /// <summary>
        /// Сервисный+РТУ
        /// </summary>
        [Settings("Сервисный+РТУ")]
        ServiceRtu = 4,
        /// <summary>
        /// Расширенный+РТУ
        /// </summary>
        [Settings("Расширенный+РТУ")]
        AdvancedDataReadVirtualPortsRtu = 5,
        /// <summary>
        /// Сервисный+РТУ+МЭК104
        /// </summary>
        [Settings("Сервисный+РТУ+МЭК104")]
        ServiceRtu104 = 6,
        /// <summary>
        /// Расширенный+РТУ+МЭК104
        /// </summary>
        [Settings("Расширенный+РТУ+МЭК104")]
        AdvancedDataReadVirtualPortsRtu104 = 7,
        /// <summary>
        /// Роутер 2.0
        /// </summary>
        [Settings("Роутер 2.0")]
        Router = 8,
    }
}
