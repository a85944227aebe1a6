using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace DataCollect.Public.Serialization
{
    /// <summary>
    /// Keeps one XmlSerializer per type and set of extra types. Building an XmlSerializer with
    /// extra types generates a new assembly each time, so repeated Serialize calls reuse one.
    /// </summary>
    public class XmlSerializerCache
    {
        public static readonly XmlSerializerCache This = new XmlSerializerCache();

        readonly Dictionary<string, XmlSerializer> _cache = new Dictionary<string, XmlSerializer>();

        public XmlSerializer GetSerializer(Type type, Type[] extraTypes)
        {
            StringBuilder key = new StringBuilder(type.AssemblyQualifiedName);
            if (extraTypes != null)
            {
                foreach (Type extra in extraTypes)
                    key.Append('|').Append(extra.AssemblyQualifiedName);
            }

            lock (_cache)
            {
                XmlSerializer serializer;
                if (!_cache.TryGetValue(key.ToString(), out serializer))
                {
                    serializer = extraTypes == null ? new XmlSerializer(type) : new XmlSerializer(type, extraTypes);
                    _cache.Add(key.ToString(), serializer);
                }
                return serializer;
            }
        }
    }
}
