/*
 * Outcome of one conversion: success, output path, or a failure reason with details.
 */
namespace Jpk.Conversion.Csv
{
    public class ConversionResult
    {
        public bool Success { get; set; }
        public string OutputFilePath { get; set; }
        public ConversionFailureReason FailureReason { get; set; }
        public string Details { get; set; }
    }
}
