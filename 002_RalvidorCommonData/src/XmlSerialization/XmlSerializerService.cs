/*
 * Wraps XmlSerializer for round trips through text: SerializeObject writes an object to an XML
 * string, and TryDeserialize reads one back and reports failure as false instead of throwing. Both
 * GetXmlSerializer overloads build a new serializer on every call.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Ralvidor.CommonData.XmlSerialization
{
    public static class XmlSerializerService
    {
        public static XmlSerializer GetXmlSerializer<T>()
        {
            return new XmlSerializer(typeof(T));
        }

        public static XmlSerializer GetXmlSerializer(Type _type)
        {
            return new XmlSerializer(_type);
        }

        /// <summary>
        /// Extension method on any T; the serializer is built for the static type T, not for the
        /// runtime type of the object passed in.
        /// </summary>
        public static string SerializeObject<T>(this T toSerialize)
        {
            XmlSerializer xmlSerializer = GetXmlSerializer<T>();
            using (StringWriter textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, toSerialize);
                return textWriter.ToString();
            }
        }

        public static bool TryDeserialize<T>(string toDeserialize, out T obj)
        {
            obj = default(T);
            try
            {
                XmlSerializer xmlSerializer = GetXmlSerializer<T>();
                // The string is encoded to UTF-8 bytes and read back through a UTF-8 reader, so
                // the serializer sees the same text; any exception, including malformed XML,
                // yields false with obj at its default.
                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(toDeserialize));
                StreamReader ts = new StreamReader(ms, Encoding.UTF8);
                obj = (T)xmlSerializer.Deserialize(ts);
                return true;
            }
            catch (Exception ex)
            {
                // Do Nothing
                return false;
            }
        }
    }
}
