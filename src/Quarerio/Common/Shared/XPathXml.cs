using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Quarerio.Common.Shared
{
    /// <summary>
    /// Файл настроек XML, значения которого адресуются путями XPath вида
    /// "configuration/appSettings/param[@key=\"Name\"]/@value".
    /// Значения хранятся строками в инвариантной культуре.
    /// </summary>
    public class XPathXml
    {
        private readonly string _fileName;
        private XmlDocument _document = new XmlDocument();

        public XPathXml(string fileName)
        {
            _fileName = fileName;
            LoadSettings();
        }

        /// <summary> Имя файла настроек </summary>
        public string FileName
        {
            get { return _fileName; }
        }

        /// <summary> Если true, SetValue не записывает файл (пакетное изменение, затем SaveSettings) </summary>
        public bool DisableSaveFile { get; set; }

        /// <summary> Перечитать файл. Если файла нет - документ пуст. </summary>
        public void LoadSettings()
        {
            XmlDocument document = new XmlDocument();
            if (File.Exists(_fileName))
                document.Load(_fileName);
            _document = document;
        }

        /// <summary> Записать документ в файл </summary>
        public void SaveSettings()
        {
            string directory = Path.GetDirectoryName(_fileName);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = new UTF8Encoding(false);
            using (XmlWriter writer = XmlWriter.Create(_fileName, settings))
            {
                _document.Save(writer);
            }
        }

        /// <summary>
        /// Значение по пути xpath, приведенное к type. defaultValue, если узла нет или значение не приводится.
        /// </summary>
        public object GetValue(string xpath, Type type, object defaultValue)
        {
            XmlNode node = GetNode(xpath, false);
            if (node == null)
                return defaultValue;
            string text = node.NodeType == XmlNodeType.Element ? node.InnerText : node.Value;
            try
            {
                if (type.IsEnum)
                    return Enum.Parse(type, text);
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary> Записать значение по пути xpath (узлы создаются) и сохранить файл </summary>
        public void SetValue(string xpath, object value)
        {
            SetValue(xpath, value, true);
        }

        /// <summary> Записать значение по пути xpath; файл сохраняется, если saveFile и не DisableSaveFile </summary>
        public void SetValue(string xpath, object value, bool saveFile)
        {
            XmlNode node = GetNode(xpath, true);
            string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
            if (node.NodeType == XmlNodeType.Element)
                node.InnerText = text;
            else
                node.Value = text;
            if (saveFile && !DisableSaveFile)
                SaveSettings();
        }

        /// <summary> Узлы по пути xpath </summary>
        public XmlNodeList GetNodes(string xpath)
        {
            return _document.SelectNodes(xpath);
        }

        /// <summary> Удалить все узлы по пути xpath (файл не сохраняется) </summary>
        public void RemoveValues(string xpath)
        {
            XmlNodeList nodes = _document.SelectNodes(xpath);
            if (nodes == null)
                return;
            List<XmlNode> list = new List<XmlNode>();
            foreach (XmlNode node in nodes)
                list.Add(node);
            foreach (XmlNode node in list)
            {
                XmlAttribute attribute = node as XmlAttribute;
                if (attribute != null)
                {
                    if (attribute.OwnerElement != null)
                        attribute.OwnerElement.Attributes.Remove(attribute);
                }
                else if (node.ParentNode != null)
                    node.ParentNode.RemoveChild(node);
            }
        }

        /// <summary>
        /// Узел по пути xpath. Если его нет и create - путь создается по шагам: элемент с условиями
        /// [@атрибут="значение"] создается с этими атрибутами, шаг @имя - атрибутом.
        /// </summary>
        public XmlNode GetNode(string xpath, bool create)
        {
            XmlNode node = _document.SelectSingleNode(xpath);
            if (node != null || !create)
                return node;

            XmlNode current = _document;
            foreach (string step in SplitPath(xpath))
            {
                XmlNode next = current.SelectSingleNode(step);
                if (next == null)
                    next = CreateStep(current, step);
                current = next;
            }
            return current;
        }

        private XmlNode CreateStep(XmlNode parent, string step)
        {
            if (step.StartsWith("@"))
            {
                XmlAttribute attribute = _document.CreateAttribute(step.Substring(1));
                ((XmlElement)parent).Attributes.Append(attribute);
                return attribute;
            }
            int bracket = step.IndexOf('[');
            string name = bracket < 0 ? step : step.Substring(0, bracket);
            XmlElement element = _document.CreateElement(name);
            // Условия вида [@key="value"] становятся атрибутами нового элемента
            int position = bracket;
            while (position >= 0 && position < step.Length)
            {
                int end = FindClose(step, position);
                string condition = step.Substring(position + 1, end - position - 1).Trim();
                int equal = condition.IndexOf('=');
                if (condition.StartsWith("@") && equal > 0)
                {
                    string key = condition.Substring(1, equal - 1).Trim();
                    string value = condition.Substring(equal + 1).Trim();
                    if (value.Length >= 2 && (value[0] == '"' || value[0] == '\''))
                        value = value.Substring(1, value.Length - 2);
                    element.SetAttribute(key, value);
                }
                position = step.IndexOf('[', end);
            }
            parent.AppendChild(element);
            return element;
        }

        /// <summary> Разбивает путь по '/', не заходя в условия [...] и строки в кавычках </summary>
        private static List<string> SplitPath(string xpath)
        {
            List<string> steps = new List<string>();
            StringBuilder step = new StringBuilder();
            int depth = 0;
            char quote = '\0';
            foreach (char c in xpath)
            {
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '"' || c == '\'') quote = c;
                else if (c == '[') depth++;
                else if (c == ']') depth--;
                else if (c == '/' && depth == 0)
                {
                    if (step.Length > 0) steps.Add(step.ToString());
                    step.Length = 0;
                    continue;
                }
                step.Append(c);
            }
            if (step.Length > 0) steps.Add(step.ToString());
            return steps;
        }

        private static int FindClose(string step, int open)
        {
            char quote = '\0';
            for (int i = open + 1; i < step.Length; i++)
            {
                char c = step[i];
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '"' || c == '\'') quote = c;
                else if (c == ']') return i;
            }
            return step.Length - 1;
        }
    }
}
