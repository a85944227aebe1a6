using System;

namespace ClientTK16L.PropertyGrid
{
    /// <summary>
    /// Показывать свойство только при определенном значении другого свойства объекта.
    /// Например, [DynamicPropertyFilter("LineType", "IP485, TCPIP")] показывает свойство,
    /// пока LineType равен IP485 или TCPIP. Действует в классах, производных от
    /// FilterablePropertyBase.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class DynamicPropertyFilterAttribute : Attribute
    {
        private readonly string _propertyName;
        private readonly string _showOn;

        public DynamicPropertyFilterAttribute(string propertyName, string showOn)
        {
            _propertyName = propertyName;
            _showOn = showOn;
        }

        /// <summary>
        /// Имя управляющего свойства
        /// </summary>
        public string PropertyName
        {
            get { return _propertyName; }
        }

        /// <summary>
        /// Значения управляющего свойства (имена через запятую), при которых свойство видно
        /// </summary>
        public string ShowOn
        {
            get { return _showOn; }
        }
    }
}
