/*
 * Converts a CSV file to a JPK file for one form type.
 */
namespace Jpk.Conversion.Csv.Transforms
{
    public interface ICsvToJpkTransform
    {
        FormType SupportedFormType { get; }
        void Transform(string csvFilePath, string jpkFilePath);
    }
}
