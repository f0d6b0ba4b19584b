/*
 * Converts objects to and from XML text with XmlSerializer. It builds a new serializer on each
 * call, for the requested type when reading and for the value's runtime type when writing.
 */
using System.IO;
using System.Text;
using System.Xml;

using Jpk.Desktop.Client.Contracts;

namespace Jpk.Desktop.Services
{
    public class XmlSerializationService : IXmlSerializationService
    {
        public T Deserialize<T>(string value)
        {
            var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            // DTDs are refused and external resources are not resolved, so input with a DOCTYPE
            // fails with an XmlException.
            var readerSettings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
            };

            using (var reader = XmlReader.Create(new StringReader(value), readerSettings))
            {
                return (T)xmlSerializer.Deserialize(reader);
            }
        }

        public string Serialize(object value)
        {
            // Because the runtime type is used, a derived object is written with its own members.
            // A null value throws here.
            var xmlSerializer = new System.Xml.Serialization.XmlSerializer(value.GetType());
            var stringBuilder = new StringBuilder();

            using (var writer = new UTF8StringWriter(stringBuilder))
            {
                xmlSerializer.Serialize(writer, value);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// StringWriter reports UTF-16 by default, and the serializer copies that into the XML
        /// declaration. Overriding Encoding makes the declaration say utf-8.
        /// </summary>
        private class UTF8StringWriter : StringWriter
        {
            public UTF8StringWriter(StringBuilder stringBuilder) : base(stringBuilder)
            {
            }

            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
