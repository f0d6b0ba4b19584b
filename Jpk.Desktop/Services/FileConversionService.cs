/*
 * Converts a CSV file with a single CsvConverter held by the service and exposes that converter's
 * supported form types. Read failures surface as a StorageException with a message for the user
 * that names the file.
 */
using System;
using System.IO;
using Jpk.Desktop.Contracts;
using Jpk.Conversion.Csv;

namespace Jpk.Desktop.Services
{
    public class FileConversionService : IFileConversionService
    {
        private readonly IStorageService storageService;
        private readonly CsvConverter converter;

        public FileConversionService(IStorageService storageService)
        {
            this.storageService = storageService;
            converter = new CsvConverter();
        }

        public ConversionResult ImportCsv(string filePath)
        {
            try
            {
                return converter.Convert(filePath);
            }
            catch (IOException ex)
            {
                // Only IOException is translated, with the original kept as the inner exception;
                // other converter exceptions propagate unchanged.
                var fileName = storageService.GetFileName(filePath);
                throw new StorageException($"Nie udało się odczytać pliku {fileName}.{Environment.NewLine}Upewnij się że plik istnieje i nie jest otwarty w innej aplikacji.", ex);
            }
        }

        public FormType[] GetSupportedFormTypes()
        {
            return converter.SupportedFormTypes;
        }
    }
}
