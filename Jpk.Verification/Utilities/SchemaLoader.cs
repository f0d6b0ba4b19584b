/*
 * Locates and reads XSD files from a Schemas directory resolved against the current working
 * directory. Form schemas are named code.version.xsd: GetSchemaFileName builds that name from a
 * FormType, GetSchema loads the file, and GetSupportedFormTypes parses the same pattern back out
 * of the directory listing. A schema that cannot be found yields null rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Schema;

namespace Jpk.Verification.Utilities
{
    public class SchemaLoader
    {
        public XmlSchema GetSchema(FormType formType)
        {
            try
            {
                var schemaFile = GetSchemaFileName(formType);
                var schemaPath = GetSchemaPath(schemaFile);
                // Null from GetSchemaPath means the combined path resolved outside Schemas, for
                // example when the code contains ..\ segments; it is reported the same way as a
                // missing file.
                if (schemaPath == null)
                {
                    return null;
                }

                using (var fileStream = File.OpenRead(schemaPath))
                {
                    return XmlSchema.Read(fileStream, null);
                }
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        private static string GetSchemaPath(string schemaFile)
        {
            // Forcing exactly one trailing separator makes the prefix test reject siblings whose
            // names merely start with Schemas, such as SchemasOld.
            var baseDirectory = Path.GetFullPath("Schemas").TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine("Schemas", schemaFile));
            return fullPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }
        
        public XmlSchema GetMetadataSchema()
        {
            try
            {
                var schemaFile = "initupload.xsd";

                using (var fileStream = File.OpenRead($@"Schemas\{schemaFile}"))
                {
                    return XmlSchema.Read(fileStream, null);
                }
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        public string GetSchemaFileName(FormType formType)
        {
            // For example, code X and version 2-1 give X.2-1.xsd, the same shape the regex in
            // GetSupportedFormTypes expects.
            return $"{formType.Code}.{formType.Version}.xsd";
        }

        public List<FormType> GetSupportedFormTypes()
        {
            var result = new List<FormType>();

            var files = Directory.GetFiles("Schemas")
                .Select(x => Path.GetFileName(x));

            // The version must be digit-hyphen-digit, and code is greedy, so X.Y.1-0.xsd gives
            // code X.Y and version 1-0; a file that does not match, such as initupload.xsd, gives
            // empty groups and is skipped by the check below.
            var regex = new Regex(@"(?<code>.*)\.(?<version>\d-\d)\.xsd");

            foreach (var file in files)
            {
                var match = regex.Match(file);
                var code = match.Groups["code"].Value;
                var version = match.Groups["version"].Value;
                if (string.IsNullOrEmpty(code) == false && string.IsNullOrEmpty(version) == false)
                {
                    result.Add(new FormType(code, version));
                }
            }

            return result;
        }
    }
}
