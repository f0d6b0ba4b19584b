/*
 * Maps the InitUpload metadata to classes for XmlSerializer. Every type sits in the
 * Namespaces.EDokumenty namespace, plain properties become child elements named after themselves,
 * and attributes and element text are marked explicitly. The request names the document type and
 * version, holds the encryption key, and lists the documents. Each document describes its
 * packaging and encryption and lists its encrypted parts in FileSignatureList.
 */
using System.Xml.Serialization;

namespace Jpk.Models.Xml
{
    /// <summary>
    /// The upload metadata (InitUpload) that is signed and sent to the gateway.
    /// </summary>
    [XmlRoot("InitUpload", Namespace = Namespaces.EDokumenty)]
    [XmlType(Namespace = Namespaces.EDokumenty)]
    public class InitUploadRequest
    {
        /// <summary>
        /// XmlSerializer leaves out any element whose property is null.
        /// </summary>
        public string DocumentType { get; set; }

        public string Version { get; set; }

        public EncryptionKey EncryptionKey { get; set; }

        /// <summary>
        /// Written as a DocumentList wrapper element that holds one Document element per entry.
        /// </summary>
        [XmlArrayItem("Document")]
        public Document[] DocumentList { get; set; }
    }

    /// <summary>
    /// A constant, because attribute arguments must be compile-time values.
    /// </summary>
    internal static class Namespaces
    {
        public const string EDokumenty = "http://e-dokumenty.mf.gov.pl";
    }

    [XmlType(Namespace = Namespaces.EDokumenty)]
    public class EncryptionKey
    {
        [XmlAttribute("algorithm")]
        public string Algorithm { get; set; }

        [XmlAttribute("mode")]
        public string Mode { get; set; }

        [XmlAttribute("padding")]
        public string Padding { get; set; }

        [XmlAttribute("encoding")]
        public string Encoding { get; set; }

        /// <summary>
        /// The key is the element's text, and the four properties above become attributes of that
        /// same element.
        /// </summary>
        [XmlText]
        public string Key { get; set; }
    }

    [XmlType(Namespace = Namespaces.EDokumenty)]
    public class Document
    {
        public FormCode FormCode { get; set; }

        public string FileName { get; set; }

        public long ContentLength { get; set; }

        public HashValue HashValue { get; set; }

        public FileSignatureList FileSignatureList { get; set; }
    }

    [XmlType(Namespace = Namespaces.EDokumenty)]
    public class FormCode
    {
        [XmlAttribute("systemCode")]
        public string SystemCode { get; set; }

        [XmlAttribute("schemaVersion")]
        public string SchemaVersion { get; set; }

        /// <summary>
        /// The code is the FormCode element's text, with systemCode and schemaVersion as its
        /// attributes.
        /// </summary>
        [XmlText]
        public string Code { get; set; }
    }

    [XmlType(Namespace = Namespaces.EDokumenty)]
    public class HashValue
    {
        [XmlAttribute("algorithm")]
        public string Algorithm { get; set; }

        [XmlAttribute("encoding")]
        public string Encoding { get; set; }

        /// <summary>
        /// The hash is the element's text, with algorithm and encoding as its attributes.
        /// </summary>
        [XmlText]
        public string Hash { get; set; }
    }

    [XmlType(Namespace = Namespaces.EDokumenty)]
    public class FileSignatureList
    {
        /// <summary>
        /// Serialised as it was set; XmlSerializer does not count FileSignatures to fill it.
        /// </summary>
        [XmlAttribute("filesNumber")]
        public int FilesNumber { get; set; }

        public Packaging Packaging { get; set; }

        public Encryption Encryption { get; set; }

        /// <summary>
        /// Each entry becomes a FileSignature element directly inside FileSignatureList, with no
        /// wrapper element, unlike DocumentList.
        /// </summary>
        [XmlElement("FileSignature")]
        public FileSignature[] FileSignatures { get; set; }
    }

    [XmlType(Namespace = Namespaces.EDokumenty)]
    public class Packaging
    {
        public SplitZip SplitZip { get; set; }
    }

    [XmlType(Namespace = Namespaces.EDokumenty)]
    public class SplitZip
    {
        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("mode")]
        public string Mode { get; set; }
    }

    [XmlType(Namespace = Namespaces.EDokumenty)]
    public class Encryption
    {
        public AES AES { get; set; }
    }

    [XmlType(Namespace = Namespaces.EDokumenty)]
    public class AES
    {
        [XmlAttribute("size")]
        public int Size { get; set; }

        [XmlAttribute("block")]
        public int Block { get; set; }

        [XmlAttribute("mode")]
        public string Mode { get; set; }

        [XmlAttribute("padding")]
        public string Padding { get; set; }

        public IV IV { get; set; }
    }

    [XmlType(Namespace = Namespaces.EDokumenty)]
    public class IV
    {
        [XmlAttribute("bytes")]
        public int Bytes { get; set; }

        [XmlAttribute("encoding")]
        public string Encoding { get; set; }

        /// <summary>
        /// The vector is the IV element's text, with bytes and encoding as its attributes.
        /// </summary>
        [XmlText]
        public string Vector { get; set; }
    }

    [XmlType(Namespace = Namespaces.EDokumenty)]
    public class FileSignature
    {
        public int OrdinalNumber { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// This is an int, so one part can describe at most 2,147,483,647 bytes, while
        /// Document.ContentLength is a long.
        /// </summary>
        public int ContentLength { get; set; }

        public HashValue HashValue { get; set; }

        /// <summary>
        /// The encrypted part on the local disk; never serialised.
        /// </summary>
        [XmlIgnore]
        public string FilePath { get; set; }
    }
}
