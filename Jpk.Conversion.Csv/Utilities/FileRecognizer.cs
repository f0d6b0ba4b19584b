/*
 * Identifies a CSV's form type from the reader's header and its current row, which CsvConverter
 * positions on the first data row. Both kodSystemowy and wersjaSchemy must appear as header names
 * and hold non-empty values in that row. Otherwise an InvalidFormException is thrown.
 */
using System;
using System.Linq;

namespace Jpk.Conversion.Csv.Utilities
{
    public class FileRecognizer
    {
        private string[] requiredColumns;

        public FileRecognizer()
        {
            requiredColumns = new[] {"kodSystemowy", "wersjaSchemy"};
        }

        public FormType GetFormType(CsvHelper.CsvReader reader)
        {
            // Columns are checked in array order, so when both are absent only kodSystemowy is
            // named.
            var missingColumn = requiredColumns.FirstOrDefault(x => !reader.Context.HeaderRecord.Contains(x));

            if (missingColumn != null)
            {
                throw new InvalidFormException($"Missing '{missingColumn}' column.");
            }

            var formType = new FormType
            {
                Code = reader.GetField("kodSystemowy"),
                Version = reader.GetField("wersjaSchemy")
            };

            if (string.IsNullOrEmpty(formType.Code))
            {
                throw new InvalidFormException("Missing 'kodSystemowy' column value.");
            }

            if (string.IsNullOrEmpty(formType.Version))
            {
                throw new InvalidFormException("Missing 'wersjaSchemy' column value.");
            }

            return formType;
        }
    }
}
