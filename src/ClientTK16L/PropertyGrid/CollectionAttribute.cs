using System;
using System.Collections;
using System.Collections.Generic;

namespace ClientTK16L.PropertyGrid
{
    /// <summary>
    /// Связывает свойство со списком допустимых значений, зарегистрированным под ключом
    /// (AddCollection). Список читает CollectionConverter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CollectionAttribute : Attribute
    {
        private static readonly Dictionary<string, ICollection> _collections = new Dictionary<string, ICollection>();

        private readonly string _key;

        public CollectionAttribute(string key)
        {
            _key = key;
        }

        public string Key
        {
            get { return _key; }
        }

        /// <summary>
        /// Зарегистрировать список значений под ключом (заменяет прежний)
        /// </summary>
        public static void AddCollection(string key, ICollection collection)
        {
            lock (_collections)
            {
                _collections[key] = collection;
            }
        }

        /// <summary>
        /// Список значений по ключу или null
        /// </summary>
        public static ICollection GetCollection(string key)
        {
            lock (_collections)
            {
                ICollection collection;
                return _collections.TryGetValue(key, out collection) ? collection : null;
            }
        }
    }
}
