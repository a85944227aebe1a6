using System;
using System.Collections.Generic;
using System.Reflection;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Описание настройки: текст для пользователя, права доступа, границы значения и фильтр показа.
    /// На значении перечисления текст служит его строковым представлением (EnumToStr/StrToEnum).
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    [ExcludeObfuscation]
    public class SettingsAttribute : Attribute
    {
        /// <summary>
        /// Проверка значения при изменении настройки
        /// </summary>
        public enum CheckSettings
        {
            None = 0,
            /// <summary> Настройка занимает COM порт </summary>
            ComPort = 1,
            /// <summary> Строка инициализации модема </summary>
            ModemInitString = 2
        }

        private string _text = string.Empty;
        private UserType _readAccess = UserType.Admin | UserType.Support | UserType.User;
        private UserType _writeAccess = UserType.Admin | UserType.Support | UserType.User;
        private CheckSettings _check = CheckSettings.None;

        public SettingsAttribute()
        {
        }

        public SettingsAttribute(string text)
        {
            _text = text;
        }

        /// <summary> Текст настройки </summary>
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        /// <summary> Кто может читать настройку (по умолчанию все) </summary>
        public UserType ReadAccess
        {
            get { return _readAccess; }
            set { _readAccess = value; }
        }

        /// <summary> Кто может изменять настройку (по умолчанию все) </summary>
        public UserType WriteAccess
        {
            get { return _writeAccess; }
            set { _writeAccess = value; }
        }

        /// <summary> Минимальное значение; равные MinValue и MaxValue означают "без границ" </summary>
        public int MinValue { get; set; }

        /// <summary> Максимальное значение </summary>
        public int MaxValue { get; set; }

        /// <summary> Имя члена, от значения которого зависит показ настройки </summary>
        public string FilterParam { get; set; }

        /// <summary> Значения члена FilterParam, при которых настройка показывается </summary>
        public object[] FilterValues { get; set; }

        /// <summary> Проверка значения </summary>
        public CheckSettings Check
        {
            get { return _check; }
            set { _check = value; }
        }

        /// <summary> Значение - пароль (показывается звездочками) </summary>
        public bool Password { get; set; }

        #region Статические методы

        /// <summary>
        /// Текст значения перечисления из его атрибута Settings.
        /// Пустая строка, если значение не перечисление, не описано в нем или не имеет атрибута.
        /// </summary>
        public static string EnumToStr(object value)
        {
            if (value == null)
                return string.Empty;
            Type type = value.GetType();
            if (!type.IsEnum)
                return string.Empty;
            string name = Enum.GetName(type, value);
            if (name == null)
                return string.Empty;
            SettingsAttribute attr = GetAttribute(type.GetField(name));
            if (attr == null || attr.Text == null)
                return string.Empty;
            return attr.Text;
        }

        /// <summary>
        /// Значение перечисления type, текст атрибута Settings которого равен text.
        /// Если такого нет - нулевое значение перечисления.
        /// </summary>
        public static object StrToEnum(string text, Type type)
        {
            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Static);
            for (int i = 0; i < fields.Length; i++)
            {
                SettingsAttribute attr = GetAttribute(fields[i]);
                if (attr != null && attr.Text == text)
                    return fields[i].GetValue(null);
            }
            return Enum.ToObject(type, 0);
        }

        /// <summary>
        /// Значения перечисления type, имеющие атрибут Settings, в порядке описания.
        /// </summary>
        public static object[] GetValues(Type type)
        {
            List<object> values = new List<object>();
            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Static);
            for (int i = 0; i < fields.Length; i++)
            {
                if (GetAttribute(fields[i]) != null)
                    values.Add(fields[i].GetValue(null));
            }
            return values.ToArray();
        }

        /// <summary>
        /// Копирует в target из source значения открытых полей и свойств, помеченных атрибутом Settings.
        /// Остальные члены target (и сам экземпляр) не меняются.
        /// </summary>
        public static void SetValues(object target, object source)
        {
            if (target == null || source == null)
                return;
            Type type = target.GetType();
            if (!type.IsInstanceOfType(source))
                return;
            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            for (int i = 0; i < fields.Length; i++)
            {
                if (fields[i].IsInitOnly || GetAttribute(fields[i]) == null)
                    continue;
                fields[i].SetValue(target, fields[i].GetValue(source));
            }
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            for (int i = 0; i < properties.Length; i++)
            {
                if (!properties[i].CanRead || !properties[i].CanWrite || properties[i].GetIndexParameters().Length > 0 ||
                    GetAttribute(properties[i]) == null)
                    continue;
                properties[i].SetValue(target, properties[i].GetValue(source, null), null);
            }
        }

        private static SettingsAttribute GetAttribute(MemberInfo member)
        {
            if (member == null)
                return null;
            object[] attributes = member.GetCustomAttributes(typeof(SettingsAttribute), false);
            if (attributes == null || attributes.Length == 0)
                return null;
            return attributes[0] as SettingsAttribute;
        }

        #endregion
    }
}
