/*
 * XML error body with root element Error and child elements Code and Message, joined by a space
 * into one description line.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Jpk.Desktop.Models.Xml
{
    [XmlRoot(ElementName = "Error")]
    public class CloudErrorInfo
    {
        [XmlElement]
        public string Code { get; set; }

        [XmlElement]
        public string Message { get; set; }

        public string GetDescription()
        {
            return String.Join(" ", this.Code, this.Message);
        }
    }
}
