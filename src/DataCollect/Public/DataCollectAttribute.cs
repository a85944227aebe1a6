using System;

namespace DataCollect.Public
{
    /// <summary>
    /// Текст значения перечисления сбора данных.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class DataCollectAttribute : Attribute
    {
        private readonly string _text;

        public DataCollectAttribute(string text)
        {
            _text = text;
        }
    }
}
