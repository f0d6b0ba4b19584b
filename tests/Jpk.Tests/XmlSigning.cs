/*
 * Produces signed copies of a metadata file in three XML-signature layouts. Each copy is written
 * next to the file under its own suffix, and its path is returned. The enveloped and enveloping
 * forms are signed with SignedXml using a new 2048-bit RSA key on each call. The detached form is
 * written as fixed text that only names the metadata file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace Jpk.Tests
{
    /// <summary>
    /// Signs a metadata file as the user's signing software would, with a key made for the test.
    /// </summary>
    public static class XmlSigning
    {
        public static string Enveloped(string metadataPath)
        {
            // Whitespace is kept so the document is digested and saved with the same text.
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(metadataPath);

            var signedXml = new SignedXml(document) { SigningKey = new RSACryptoServiceProvider(2048) };
            // An empty URI references the whole document, and the enveloped transform leaves the
            // signature out of its own digest.
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.KeyInfo = new KeyInfo();
            // The public key goes into KeyInfo because the key is made on each call and is held
            // nowhere else.
            signedXml.KeyInfo.AddClause(new RSAKeyValue((RSA)signedXml.SigningKey));
            signedXml.ComputeSignature();

            // The signature element is imported and appended under the root, so the metadata stays
            // the root.
            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            return Save(document, metadataPath + ".xades");
        }

        /// <summary>
        /// The signature is the root and carries the metadata, base64-encoded, in a ds:Object.
        /// </summary>
        public static string EnvelopingBase64(string metadataPath)
        {
            // The holder element only serves to build the text node. Data takes its children, so
            // the object holds just the base64 text.
            var holder = new XmlDocument().CreateElement("holder");
            holder.AppendChild(holder.OwnerDocument.CreateTextNode(Convert.ToBase64String(File.ReadAllBytes(metadataPath))));
            var dataObject = new DataObject { Id = "metadata", Encoding = SignedXml.XmlDsigBase64TransformUrl, Data = holder.ChildNodes };

            var signedXml = new SignedXml { SigningKey = new RSACryptoServiceProvider(2048) };
            signedXml.AddObject(dataObject);
            // The reference points at the object by its Id, and no KeyInfo is added in this
            // layout.
            signedXml.AddReference(new Reference("#metadata"));
            signedXml.ComputeSignature();

            var document = new XmlDocument();
            document.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            return Save(document, metadataPath + ".enveloping.xades");
        }

        /// <summary>
        /// A detached signature: its reference names the metadata file, which is not inside it.
        /// </summary>
        public static string Detached(string metadataPath)
        {
            var xml = "<ds:Signature xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\"><ds:SignedInfo>" +
                "<ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/TR/2001/REC-xml-c14n-20010315\"/>" +
                "<ds:SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"/>" +
                $"<ds:Reference URI=\"{Path.GetFileName(metadataPath)}\"><ds:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>" +
                "<ds:DigestValue>AAAA</ds:DigestValue></ds:Reference></ds:SignedInfo><ds:SignatureValue>AAAA</ds:SignatureValue></ds:Signature>";
            // Encoding.UTF8 writes a byte-order mark before the text.
            File.WriteAllText(metadataPath + ".detached.xades", xml, Encoding.UTF8);
            return metadataPath + ".detached.xades";
        }

        /// <summary>
        /// Returns the path so callers can save and return in one expression.
        /// </summary>
        private static string Save(XmlDocument document, string path)
        {
            document.Save(path);
            return path;
        }
    }
}
