/*
 * Converts one semicolon-delimited CSV file into a JPK file placed next to it. Convert first reads
 * only the header and the first data row, so that FileRecognizer can recognize the form type, and
 * then closes that reader. It then asks TransformLoader for a transform that matches the type and
 * runs it on the same path; the transform opens the file again from the start. A stage that fails
 * records a reason and details in the ConversionResult and stops the chain. Exceptions thrown
 * inside the transform are not caught here and reach the caller.
 */
using Jpk.Conversion.Csv.Transforms;
using Jpk.Conversion.Csv.Utilities;
using System.IO;

namespace Jpk.Conversion.Csv
{
    public class CsvConverter
    {
        private readonly TransformLoader transformLoader;
        private readonly FileRecognizer fileRecognizer;

        public FormType[] SupportedFormTypes { get; }

        public CsvConverter()
        {
            transformLoader = new TransformLoader();
            fileRecognizer = new FileRecognizer();
            // Taken once at construction from the loader's fixed transform list.
            SupportedFormTypes = transformLoader.GetSupportedFormTypes().ToArray();
        }

        public ConversionResult Convert(string filePath)
        {
            var result = new ConversionResult();
            FormType formType = null;

            using (var reader = new StreamReader(filePath))
            {
                var csv = new CsvHelper.CsvReader(new CsvHelper.CsvParser(reader) { Configuration = { Delimiter = ";" } });

                // An empty file, or a header with no data row, leaves formType null, so the result
                // stays unsuccessful with FailureReason None.
                if (csv.Read() && csv.ReadHeader() && csv.Read())
                {
                    formType = GetFormType(csv, result);
                }
            }

            if (formType != null)
            {
                var transform = GetTransform(formType, result);

                if (transform != null)
                {
                    var outputFilePath = Transform(filePath, transform, result);

                    if (!string.IsNullOrEmpty(outputFilePath))
                    {
                        result.OutputFilePath = outputFilePath;
                        result.Success = true;
                    }
                }
            }

            return result;
        }

        private FormType GetFormType(CsvHelper.CsvReader reader, ConversionResult result)
        {
            FormType formType = null;

            try
            {
                // Any InvalidFormException is reported as InvalidCsvHeader, including one raised
                // for an empty kodSystemowy or wersjaSchemy value.
                formType = fileRecognizer.GetFormType(reader);
            }
            catch (InvalidFormException exception)
            {
                result.FailureReason = ConversionFailureReason.InvalidCsvHeader;
                result.Details = exception.Message;
            }

            return formType;
        }

        private ICsvToJpkTransform GetTransform(FormType formType, ConversionResult result)
        {
            var transform = transformLoader.GetTransform(formType);

            if (transform == null)
            {
                result.FailureReason = ConversionFailureReason.MissingTransform;
                result.Details = $"Kod: {formType.Code}, wersja: {formType.Version}";
            }

            return transform;
        }

        private string Transform(string csvFilePath, ICsvToJpkTransform transform, ConversionResult result)
        {
            var jpkFilePath = Path.ChangeExtension(csvFilePath, "jpk");
            transform.Transform(csvFilePath, jpkFilePath);
            return jpkFilePath;
        }
    }
}
