/*
 * Checks JPK files and upload-metadata files against XSD schemas. Verify opens the file once to
 * read the header and choose a schema, then validates it in a separate full read; VerifyMetadata
 * skips recognition and uses the fixed metadata schema. Failures are not thrown but recorded on
 * the returned VerificationResult, which the private helpers fill in with the reason and details.
 * SupportedFormTypes is a snapshot of the Schemas directory taken at construction.
 */
using System.Xml;
using System.Xml.Schema;
using Jpk.Verification.Utilities;

namespace Jpk.Verification
{
    public class Verifier
    {
        private readonly FileRecognizer fileRecognizer;
        private readonly FileSchemaVerifier fileSchemaVerifier;
        private readonly SchemaLoader schemaLoader;
        
        public FormType[] SupportedFormTypes { get; }

        public Verifier()
        {
            fileRecognizer = new FileRecognizer();
            fileSchemaVerifier = new FileSchemaVerifier();
            schemaLoader = new SchemaLoader();

            // Computed once, so schema files added later can still be loaded by Verify but are not
            // listed here.
            SupportedFormTypes = schemaLoader.GetSupportedFormTypes().ToArray();
        }
        
        public VerificationResult Verify(string jpkFilePath)
        {
            var result = new VerificationResult();
            XmlSchema schema = null;

            // Recognition needs only the header, so this reader is disposed before the schema
            // verifier opens its own reader on the same path.
            using (var reader = XmlReader.Create(jpkFilePath))
            {
                var formType = GetFormType(reader, result);
                // A null form type means the header check already set InvalidJpkHeader, so no
                // schema lookup happens and IsValid stays false.
                if (formType != null)
                {
                    schema = GetSchema(formType, result);
                }
            }

            // A null schema covers both a header failure and MissingSchema; in either case the
            // result already carries its reason and is returned unchanged.
            if (schema != null)
            {
                string[] errors = fileSchemaVerifier.Verify(jpkFilePath, schema);
                if (errors.Length > 0)
                {
                    result.FailureReason = VerificationFailureReason.InvalidJpkContent;
                    result.Errors = errors;
                }
                else
                {
                    result.IsValid = true;
                }
            }
            
            return result;
        }
        
        public VerificationResult VerifyMetadata(string metadataFilePath)
        {
            var result = new VerificationResult();
            XmlSchema schema = GetMetadataSchema(result);

            if (schema != null)
            {
                string[] errors = fileSchemaVerifier.Verify(metadataFilePath, schema);
                if (errors.Length > 0)
                {
                    result.FailureReason = VerificationFailureReason.InvalidMetadataContent;
                    result.Errors = errors;
                }
                else
                {
                    result.IsValid = true;
                }
            }

            return result;
        }

        private XmlSchema GetSchema(FormType formType, VerificationResult result)
        {
            XmlSchema schema = schemaLoader.GetSchema(formType);
            if (schema == null)
            {
                result.FailureReason = VerificationFailureReason.MissingSchema;
                result.Details = $"Kod: {formType.Code}, wersja: {formType.Version}";
            }

            return schema;
        }
        
        private XmlSchema GetMetadataSchema(VerificationResult result)
        {
             XmlSchema schema = schemaLoader.GetMetadataSchema();
             if (schema == null)
             {
                 result.FailureReason = VerificationFailureReason.MissingSchema;
             }
            
             return schema;
        }

        private FormType GetFormType(XmlReader reader, VerificationResult result)
        {
            FormType formType = null;
            try
            {
                formType = fileRecognizer.GetFormType(reader);
            }
            catch (InvalidFormException ex)
            {
                // The recognizer turns XML parse errors into InvalidFormException, so a header
                // that fails to parse is also reported as InvalidJpkHeader, with the message as
                // Details.
                result.FailureReason = VerificationFailureReason.InvalidJpkHeader;
                result.Details = ex.Message;
            }

            return formType;
        }
    }
}
