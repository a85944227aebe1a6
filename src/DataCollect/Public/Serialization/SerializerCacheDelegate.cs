/*
 * Declares a callback that takes the same five arguments as the XmlSerializer constructor overload
 * with overrides, extra types, a root and a default namespace.
 */
using System;
using System.Xml.Serialization;

namespace DataCollect.Public.Serialization
{
    public delegate void SerializerCacheDelegate(Type type, XmlAttributeOverrides overrides, Type[] types, XmlRootAttribute root, string defaultNamespace);
}
