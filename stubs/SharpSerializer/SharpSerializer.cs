// Stand-in for Polenter.Serialization (SharpSerializer): Serialize and Deserialize of one object
// graph, with the work handed to the framework's XmlSerializer. The root's type is written
// beside the data so that Deserialize can return it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Polenter.Serialization
{
    /// <summary>
    /// Serializes one object graph with XmlSerializer, wrapped in a SharpSerializer element whose
    /// type attribute names the root type so that Deserialize can pick the matching serializer.
    /// Serializers are cached per type under a lock, and each is built with overrides that ignore
    /// properties marked ExcludeFromSerialization. The XML is XmlSerializer's, not the library's
    /// own format.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ExcludeFromSerializationAttribute : Attribute
    {
    }

    public class SharpSerializer
    {
        private static readonly Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();

        public void Serialize(object data, Stream stream)
        {
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartElement("SharpSerializer");
                writer.WriteAttributeString("type", data.GetType().FullName + ", " + data.GetType().Assembly.GetName().Name);
                SerializerFor(data.GetType()).Serialize(writer, data);
                writer.WriteEndElement();
            }
        }

        public object Deserialize(Stream stream)
        {
            using (var reader = XmlReader.Create(stream))
            {
                reader.MoveToContent();
                var type = FindType(reader.GetAttribute("type"));
                reader.ReadStartElement("SharpSerializer");
                reader.MoveToContent();
                return SerializerFor(type).Deserialize(reader);
            }
        }

        private static Type FindType(string name)
        {
            var type = Type.GetType(name);
            if (type != null)
            {
                return type;
            }
            var fullName = name.Split(',')[0];
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).First(t => t != null);
        }

        private static XmlSerializer SerializerFor(Type type)
        {
            lock (serializers)
            {
                if (!serializers.TryGetValue(type, out var serializer))
                {
                    var overrides = new XmlAttributeOverrides();
                    Exclude(type, overrides, new HashSet<Type>());
                    serializers[type] = serializer = new XmlSerializer(type, overrides);
                }
                return serializer;
            }
        }

        /// <summary>
        /// Marks every property with [ExcludeFromSerialization] anywhere in the type graph as ignored.
        /// </summary>
        private static void Exclude(Type type, XmlAttributeOverrides overrides, HashSet<Type> seen)
        {
            if (type == null || type.IsPrimitive || type == typeof(string) || !seen.Add(type))
            {
                return;
            }
            foreach (var argument in type.GetGenericArguments())
            {
                Exclude(argument, overrides, seen);
            }
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.IsDefined(typeof(ExcludeFromSerializationAttribute), true))
                {
                    overrides.Add(type, property.Name, new XmlAttributes { XmlIgnore = true });
                }
                else
                {
                    Exclude(property.PropertyType, overrides, seen);
                }
            }
        }
    }
}
