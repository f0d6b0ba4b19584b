/*
 * XmlWriter helpers that write an element only when its value is non-null and non-empty. Optional
 * schema elements are therefore left out rather than written empty; one overload also takes a
 * namespace.
 */
using System.Xml;

namespace Jpk.Conversion.Csv.Transforms
{
    public static class TransformExtensions
    {
        public static void WriteOptionalElementString(this XmlWriter writer, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                writer.WriteElementString(name, value);
            }
        }

        public static void WriteOptionalElementString(this XmlWriter writer, string name, string ns, string value)
        {

            if (!string.IsNullOrEmpty(value))
            {
                writer.WriteElementString(name, ns, value);
            }
        }
    }
}
