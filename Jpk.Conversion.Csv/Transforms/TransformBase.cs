/*
 * Shared plumbing for transforms that turn a semicolon-delimited CSV into an XML JPK file. The
 * public Transform opens both files and consumes the CSV header row. It builds a name-to-index map
 * of the columns and hands the subclass a reader positioned before the first data row. Subclasses
 * then read rows with Read and fetch values by column name through GetField and its variants,
 * which need that map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Jpk.Conversion.Csv.Transforms
{
    internal abstract class TransformBase : ICsvToJpkTransform
    {
        /// <summary>
        /// Rebuilt on every public Transform call; GetField cannot work until MapHeaders has run.
        /// </summary>
        private Dictionary<string, int> fieldMap;

        public abstract FormType SupportedFormType { get; }

        protected TransformBase()
        {
            
        }

        protected abstract void Transform(CsvHelper.CsvReader reader, XmlWriter writer);

        public void Transform(string csvFilePath, string jpkFilePath)
        {
            // WriteEndDocumentOnClose makes disposing the writer close any elements a subclass
            // left open, so an early return still yields a closed document.
            var settings = new XmlWriterSettings
            {
                CloseOutput = true,
                Encoding = Encoding.UTF8,
                Indent = false,
                NamespaceHandling = NamespaceHandling.OmitDuplicates,
                WriteEndDocumentOnClose = true
            };

            using (var inputReader = File.OpenText(csvFilePath))
            {
                using (var outputWriter = XmlWriter.Create(jpkFilePath, settings))
                {
                    var csv = new CsvHelper.CsvReader(inputReader);
                    csv.Configuration.Delimiter = ";";
                    csv.Read();
                    csv.ReadHeader();
                    
                    MapHeaders(csv.Context.HeaderRecord);

                    Transform(csv, outputWriter);
                }
            }
        }

        private void MapHeaders(string[] fieldHeaders)
        {
            fieldMap = new Dictionary<string, int>();

            for (int i = 0; i < fieldHeaders.Length; i++)
            {
                try
                {
                    // Dictionary.Add throws on a repeated key, so two columns with the same header
                    // name stop the conversion.
                    fieldMap.Add(fieldHeaders[i], i);
                }
                catch (ArgumentException exception)
                {
                    throw new DuplicatedColumnException($"Kolumna '{fieldHeaders[i]}' występuje więcej niż raz.", exception);
                }
            }
        }

        protected static bool Read(CsvHelper.CsvReader reader)
        {
            // A read that yields no record counts as the end of input.
            return reader.Read() && reader.Context.Record != null;
        }

        protected string GetField(CsvHelper.CsvReader reader, string name)
        {
            try
            {
                // Lookup is by exact, case-sensitive header name.
                int fieldIndex = fieldMap[name];
                return reader.GetField(fieldIndex);
            }
            catch (KeyNotFoundException exception)
            {
                throw new MissingColumnException($"Nie znaleziono kolumny o nazwie '{name}'.", exception);
            }
        }

        /// <summary>
        /// Turns a decimal comma into a point, e.g. "1234,56" becomes "1234.56"; null passes
        /// through.
        /// </summary>
        protected string GetDecimalField(CsvHelper.CsvReader reader, string name)
        {
            return GetField(reader, name)?.Replace(',', '.');
        }

        protected string GetDateField(CsvHelper.CsvReader reader, string name)
        {
            var value = GetField(reader, name);

            if (!string.IsNullOrEmpty(value))
            {
                DateTime parsedValue;

                // Values parsed under the current culture are rewritten as yyyy-MM-dd; unparseable
                // text is returned unchanged.
                if (DateTime.TryParse(value, out parsedValue))
                {
                    value = parsedValue.ToString("yyyy-MM-dd");
                }
            }

            return value;
        }
    }
}
