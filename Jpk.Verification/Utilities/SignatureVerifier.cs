/*
 * Checks whether a file carries an XML-DSig signature and whether the content signed inside it
 * agrees with a separately supplied upload request. ContentMatches uses SignatureRemover to
 * extract the signed XML and deserializes it as InitUploadRequest. It then compares the document
 * hashes of the two requests pairwise by position.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Jpk.Models.Xml;

namespace Jpk.Verification.Utilities
{
    public class SignatureVerifier
    {
        private readonly SignatureRemover signatureRemover;

        public SignatureVerifier()
        {
            signatureRemover = new SignatureRemover();
        }

        public bool IsSigned(string filePath)
        {
            var xmlReaderSettings = new XmlReaderSettings()
            {
                IgnoreWhitespace = true
            };
            
            using (var reader = XmlReader.Create(filePath, xmlReaderSettings))
            {
                // Returns at the first node named Signature (any case) in the XML-DSig namespace,
                // wherever it sits in the document; reaching the end without one means unsigned.
                while(reader.Read())
                {
                    if (
                        reader.LocalName.Equals("signature", System.StringComparison.CurrentCultureIgnoreCase) &&
                        reader.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#"
                        )
                    {
                        return true;
                    }
                }
                
                return false;
            }
        }

        public bool ContentMatches(string filePath, InitUploadRequest metadata)
        {
            string jpkContent = signatureRemover.RemoveSignature(filePath);

            var serializer = new XmlSerializer(typeof(InitUploadRequest));
            var jpkMetadata = (InitUploadRequest)serializer.Deserialize(new StringReader(jpkContent));

            // Both lists must have the same length, and hashes are compared index by index, so the
            // same hashes in a different order give false.
            if (jpkMetadata.DocumentList.Length == metadata.DocumentList.Length)
            {
                for (int i = 0; i < jpkMetadata.DocumentList.Length; i++)
                {
                    if (jpkMetadata.DocumentList[i].HashValue.Hash != metadata.DocumentList[i].HashValue.Hash)
                        return false;
                }

                return true;
            }

            return false;
        }
    }
}
