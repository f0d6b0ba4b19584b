/*
 * Validates one XML file against one XSD and returns all collected messages, an empty array
 * meaning valid. The XmlReader performs the schema checks while the loop merely reads through the
 * file, and the handler gathers the problems instead of letting them throw.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

namespace Jpk.Verification.Utilities
{
    public class FileSchemaVerifier
    {
        public string[] Verify(string filePath, XmlSchema schema)
        {
            var errors = new List<string>();

            var schemaSet = new XmlSchemaSet();
            schemaSet.Add(schema);

            var settings = new XmlReaderSettings
            {
                ValidationType = ValidationType.Schema,
                Schemas = schemaSet,
                IgnoreWhitespace = true,
                IgnoreComments = true
            };

            // With a handler attached, validation problems are recorded and reading continues, so
            // one pass can report many errors.
            settings.ValidationEventHandler += (sender, args) => errors.Add(args.Message);

            try
            {
                using (var reader = XmlReader.Create(filePath, settings))
                {
                    bool rootFound = false;

                    while (reader.Read())
                    {
                        // Only the first element is checked; if its namespace differs from the
                        // schema's target namespace, an explicit message is added alongside any
                        // validator messages.
                        if (!rootFound && reader.NodeType == XmlNodeType.Element)
                        {
                            string targetNamespace = schema.TargetNamespace;
                            if (reader.NamespaceURI != targetNamespace)
                            {
                                errors.Add($"Brak elementu przestrzeni nazw {targetNamespace}.");
                            }

                            rootFound = true;
                        }
                    }
                }
            }
            catch (XmlException ex)
            {
                // A well-formedness error stops reading; messages gathered up to that point are
                // kept and the parse error is appended to them.
                errors.Add(ex.Message);
            }

            return errors.ToArray();
        }
    }
}
