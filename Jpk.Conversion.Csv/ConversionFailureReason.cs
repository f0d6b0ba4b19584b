/*
 * Reasons a CSV-to-JPK conversion can fail; None means no recorded reason.
 */
namespace Jpk.Conversion.Csv
{
    public enum ConversionFailureReason
    {
        None,
        InvalidCsvHeader,
        MissingTransform
    }
}
