/*
 * Writes an object's marked properties to a stream as XML and reads them back into a new instance.
 * Write stores the object's assembly-qualified type name on the root, then adds one child element
 * per marked property that is not null: byte arrays as Base64 text and other values through their
 * type converter's invariant string. Read uses that type name to pick the type, creates the
 * instance and sets each property that has a matching child element.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace GarteTo.Framework.Serialization
{
    /// <summary>
    /// Writes an object's <see cref="XSerializableAttribute"/> properties to a stream as XML, and reads them back.
    /// </summary>
    public static class XSerializationManager
    {
        public static void Write(object value, Stream stream)
        {
            var root = new XElement("Object", new XAttribute("Type", value.GetType().AssemblyQualifiedName));
            // Only public instance properties carrying XSerializableAttribute, directly or
            // inherited, are written, each as an element named after the property.
            foreach (PropertyInfo property in GetProperties(value.GetType()))
            {
                object item = property.GetValue(value, null);
                // Null values are left out, so after Read such a property keeps whatever value the
                // constructor gave it.
                if (item != null)
                    root.Add(new XElement(property.Name, item is byte[] ? Convert.ToBase64String((byte[])item)
                        : TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(item)));
            }
            root.Save(stream);
        }

        public static object Read(Stream stream)
        {
            XElement root = XElement.Load(stream);
            // Throws if the stored type name cannot be resolved; the true argument to
            // CreateInstance lets a non-public parameterless constructor be used.
            Type type = Type.GetType((string)root.Attribute("Type"), true);
            object result = Activator.CreateInstance(type, true);
            foreach (PropertyInfo property in GetProperties(type))
            {
                // Elements are found by property name, so their order in the XML does not matter.
                XElement element = root.Element(property.Name);
                if (element != null)
                    property.SetValue(result, property.PropertyType == typeof(byte[]) ? Convert.FromBase64String(element.Value)
                        : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(element.Value), null);
            }
            return result;
        }

        private static PropertyInfo[] GetProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.IsDefined(typeof(XSerializableAttribute), true)).ToArray();
        }
    }
}
