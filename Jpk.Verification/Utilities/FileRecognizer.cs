/*
 * Reads just enough of a JPK XML document to learn which form code and schema version it declares.
 * GetFormType skips to the first element and requires it to be named jpk (case-insensitive). It
 * then uses ReadToElement to walk forward to Naglowek and then KodFormularza in the root's
 * namespace, and returns their kodSystemowy and wersjaSchemy attributes as a FormType. Each
 * structural or parse problem surfaces as InvalidFormException, and the caller's reader is
 * advanced in place.
 */
using System;
using System.Xml;

namespace Jpk.Verification.Utilities
{
    public class FileRecognizer
    {
        public FormType GetFormType(XmlReader document)
        {
            try
            {
                // Skips the XML declaration, comments and other non-element nodes, so the first
                // element reached is treated as the root.
                while (document.NodeType != XmlNodeType.Element)
                {
                    document.Read();
                }

                if (!document.LocalName.Equals("jpk", StringComparison.CurrentCultureIgnoreCase))
                {
                    throw new InvalidFormException("Missing 'JPK' root element.");
                }
                
                // Header elements are looked up in whatever namespace the root uses, so a header
                // in a different namespace counts as missing.
                var ns = document.NamespaceURI;

                ReadToElement(document, "Naglowek", ns);
                if (document.EOF)
                {
                    throw new InvalidFormException("'JPK' element is missing 'Naglowek' child element.");
                }
                
                ReadToElement(document, "KodFormularza", ns);
                if (document.EOF)
                {
                    throw new InvalidFormException("'Naglowek' element is missing 'KodFormularza' child element.");
                }

                var formType = new FormType
                {
                    Code = document.GetAttribute("kodSystemowy")
                };

                if (formType.Code == null)
                {
                    throw new InvalidFormException("'KodFormularza' element is missing 'kodSystemowy' attribute.");
                }
                
                formType.Version = document.GetAttribute("wersjaSchemy");

                if (formType.Version == null)
                {
                    throw new InvalidFormException("'KodFormularza' element is missing 'wersjaSchemy' attribute.");
                }
                
                return formType;
            }
            catch (XmlException ex)
            {
                // XML parse errors become InvalidFormException so callers catch one type; only the
                // message text is carried over, not the original exception.
                throw new InvalidFormException($"XmlException: {ex.Message}");
            }
        }

        private void ReadToElement(XmlReader document, string localName, string namespaceName)
        {
            // Reads until the current node has the given local name (case-insensitive) in exactly
            // the given namespace, or until end of file; callers test EOF afterwards to tell the
            // two outcomes apart. A match may be at any depth, not only a direct child.
            while ((document.LocalName.Equals(localName, StringComparison.CurrentCultureIgnoreCase) &&
                document.NamespaceURI == namespaceName) == false &&
                document.EOF == false)
            {
                document.Read();
            }
        }
    }
}
