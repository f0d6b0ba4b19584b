/*
 * Extracts the signed content of an XML-DSig signed file as a one-line XML string. If the
 * Signature element has a parent, it is simply removed and the remaining root is returned. If
 * Signature is the document root, the content comes from the ds:Object that the document reference
 * points to, base64-decoded when either the Object or the Reference declares that encoding. The
 * namespace and attribute names are built once in the constructor.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Jpk.Verification.Utilities
{
    public class SignatureRemover
    {
        private readonly XNamespace _dsNamespace;
        private readonly XName _dsSignatureName;
        private readonly XName _dsReferenceName;
        private readonly XName _dsObjectName;
        private readonly XName _dsTransformName;
        private readonly XName _typeName;
        private readonly XName _uriName;
        private readonly XName _idName;
        private readonly XName _encodingName;
        private readonly XName _algorithmName;

        public SignatureRemover()
        {
            _dsNamespace = XNamespace.Get("http://www.w3.org/2000/09/xmldsig#");

            _dsSignatureName = _dsNamespace.GetName("Signature");
            _dsReferenceName = _dsNamespace.GetName("Reference");
            _dsObjectName = _dsNamespace.GetName("Object");
            _dsTransformName = _dsNamespace.GetName("Transform");

            _typeName = XName.Get("Type");
            _uriName = XName.Get("URI");
            _idName = XName.Get("Id");
            _encodingName = XName.Get("Encoding");
            _algorithmName = XName.Get("Algorithm");
        }

        public string RemoveSignature(string filePath)
        {
            var doc = XDocument.Load(filePath);
            // The file must contain a ds:Signature somewhere; First throws otherwise.
            var signatureElement = doc.Descendants(_dsSignatureName).First();

            if (signatureElement.Parent != null)
            {
                signatureElement.Remove();

                // Disabling formatting and stripping newlines give single-line output, and cutting
                // at the first '<' drops any leading text.
                string xml = doc.Root.ToString(SaveOptions.DisableFormatting).Replace(Environment.NewLine, string.Empty);
                return xml.Substring(xml.IndexOf('<'));
            }

            var references = signatureElement.Descendants(_dsReferenceName).ToArray();

            // A reference typed as ds:Object is preferred; only when none exists is the first
            // reference without a Type attribute used.
            var documentReference = references.FirstOrDefault(x => x.Attribute(_typeName)?.Value == "http://www.w3.org/2000/09/xmldsig#Object");
            if (documentReference == null)
            {
                documentReference = references.FirstOrDefault(x => x.Attribute(_typeName) == null);
            }

            // With neither kind of reference there is no URI either, which is reported below.
            var objectId = documentReference?.Attribute(_uriName)?.Value;

            if (objectId == null)
            {
                throw new Exception("Missing URI attribute of object reference.");
            }

            // A same-document URI has the form #id while the Object holds the bare Id, so #obj1 is
            // matched against obj1.
            if (objectId.StartsWith("#"))
            {
                objectId = objectId.Substring(1);
            }

            var objectElement = signatureElement.Descendants(_dsObjectName).FirstOrDefault(x => x.Attribute(_idName)?.Value == objectId);

            if (objectElement == null)
            {
                var inner = new Exception($"Missing object with ID {objectId}.");
                // A reference whose Object is missing from the signature is reported with its own
                // exception type, wrapping the specific missing-ID error as the inner exception.
                throw new ExternalSignatureException("Prawdopodobnie użyto podpisu zewnętrznego.", inner);
            }

            // Only the Object's first child node is used, either an embedded element or the base64
            // text node.
            string content = objectElement.FirstNode.ToString(SaveOptions.DisableFormatting);

            if (IsBase64Encoded(objectElement) || IsBase64Encoded(documentReference))
            {
                content = Encoding.UTF8.GetString(Convert.FromBase64String(content));
            }

            content = content.Replace(Environment.NewLine, string.Empty);
            return content.Substring(content.IndexOf('<'));
        }

        /// <summary>
        /// An Object declares base64 through its Encoding attribute, while a Reference does so
        /// through a base64 Transform; any other element throws NotSupportedException.
        /// </summary>
        private bool IsBase64Encoded(XElement element)
        {
            if (element.Name == _dsObjectName)
            {
                return element.Attribute(_encodingName)?.Value == "http://www.w3.org/2000/09/xmldsig#base64";
            }
            else if (element.Name == _dsReferenceName)
            {
                return element.Descendants(_dsTransformName).Any(x => x.Attribute(_algorithmName)?.Value == "http://www.w3.org/2000/09/xmldsig#base64");
            }
            throw new NotSupportedException();
        }
    }
}
