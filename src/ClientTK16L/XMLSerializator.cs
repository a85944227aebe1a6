/*
 * Reads and writes one object as XML in a named file. The constructor fixes the object's runtime
 * type and builds an XmlSerializer for it. That serializer also knows every type in this assembly
 * marked with DataAttribute; these are gathered once and shared by all instances. Serialize writes
 * and then cuts the file at the end of the new content. Deserialize returns the object read, or
 * null on any failure. Both close the writer or reader and the stream in finally.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

using Quarerio.Public;

namespace ClientTK16L
{
    /// <summary>
    /// Класс отвечает за сериализацию/десериализацию в формате XML.
    /// </summary>
    public class XMLSerializator
    {
        #region Public members

        public object ObjectToSerialize;
        public Type CurrentType;

        public string FileName = string.Empty;

        #endregion

        #region Private members

        private BelrilixFileStream _stream;
        private XmlSerializer _serializer;

        private XmlTextWriter _writer;
        private XmlTextReader _reader;

        /// <summary>
        /// A static cache, filled by the first constructor call and reused by every later instance.
        /// </summary>
        private static Type[] _extraTypes;

        #endregion

        public XMLSerializator(string fileName, object objectToSerialize)
        {
            FileName = fileName;

            ObjectToSerialize = objectToSerialize;
            // Uses the runtime type rather than the declared one, so a subclass instance is
            // written as that subclass; objectToSerialize must not be null here.
            CurrentType = objectToSerialize.GetType();

            _stream = new BelrilixFileStream();
            InitExtraTypes();
            _serializer = new XmlSerializer(CurrentType, _extraTypes);
        }

        /// <summary>
        /// Сериализовать объект
        /// </summary>
        public void Serialize()
        {
            _writer = null;
            try
            {
                _stream.CreateFile(FileName, FileModeEx.OpenAlways, FileAccessEx.Write, FileShareEx.Read);
                _writer = new XmlTextWriter(_stream, Encoding.Default);
                _serializer.Serialize(_writer, ObjectToSerialize);
                // Cuts off any tail of longer earlier content. For example, if the old file held
                // 500 bytes and the new XML is 300 bytes, the file ends at 300 bytes.
                _stream.SetLength(_stream.Position);
            }
            finally
            {
                if (_writer != null) { _writer.Close(); }
                if (_stream.IsOpen) { _stream.Close(); }
            }
        }

        /// <summary>
        /// Десериализовать объект
        /// </summary>
        public object Deserialize()
        {
            object obj = null;
            _reader = null;
            try
            {
                _stream.CreateFile(FileName, FileModeEx.OpenAlways, FileAccessEx.Read, FileShareEx.Read);
                _reader = new XmlTextReader(_stream);
                // With no resolver, external DTDs or entities named in the file are not fetched.
                _reader.XmlResolver = null;
                obj = _serializer.Deserialize(_reader);
            }
            catch
            {
                // Every exception, including a missing or malformed file, becomes a null result;
                // the finally block still closes the reader and stream.
                obj = null;
                return null;
            }
            finally
            {
                if (_reader != null) { _reader.Close(); }
                if (_stream.IsOpen) { _stream.Close(); }
            }

            return obj;
        }

        /// <summary>
        /// Добавить наши типы-генераторы 
        /// </summary>
        private void InitExtraTypes()
        {
            // The type scan runs once per process and is skipped once the array exists.
            if (_extraTypes != null) return;
            List<Type> lExtraType = new List<Type>();
            Type[] types = Assembly.GetExecutingAssembly().GetTypes();
            if (types != null)
            {
                for (int i = 0; i < types.Length; i++)
                {
                    // Passing false counts only attributes declared on the type itself, not those
                    // inherited from base types.
                    object[] attr = types[i].GetCustomAttributes(typeof(DataAttribute), false);
                    if (attr != null)
                        if ((attr.Length > 0))
                            if (attr[0] is DataAttribute)
                                lExtraType.Add(types[i]);
                }
            }
            _extraTypes = lExtraType.ToArray();
        }
    }
}
