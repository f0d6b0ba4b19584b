/*
 * Imports CSV files and lists the form types that this import supports.
 */
using Jpk.Conversion.Csv;

namespace Jpk.Desktop.Contracts
{
    public interface IFileConversionService
    {
        ConversionResult ImportCsv(string filePath);
        FormType[] GetSupportedFormTypes();
    }
}
