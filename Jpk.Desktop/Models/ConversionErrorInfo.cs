/*
 * Turns a failed conversion result into user-facing text. The constructor maps the failure reason
 * to a fixed Polish message and copies the result's details, and GetDescription puts the two on
 * separate lines.
 */
using System;
using System.Linq;

using Jpk.Conversion.Csv;

namespace Jpk.Desktop.Models
{
    public class ConversionErrorInfo
    {
        public ConversionResult ConversionResult { get; }

        public string ReasonMessage { get; }

        public string ErrorMessage { get; }

        public ConversionErrorInfo(ConversionResult conversionResult)
        {
            this.ConversionResult = conversionResult;
            // Computed once here, so later changes to the result's failure reason are not
            // reflected.
            this.ReasonMessage = this.GetReasonMessage(conversionResult);
            this.ErrorMessage = conversionResult.Details;
        }

        private string GetReasonMessage(ConversionResult conversionResult)
        {
            switch (conversionResult.FailureReason)
            {
                case ConversionFailureReason.InvalidCsvHeader:
                    return "Nieprawidłowy plik CSV";
                case ConversionFailureReason.MissingTransform:
                    return "Nieobsługiwany rodzaj pliku JPK";
            }

            // Any other failure reason leaves ReasonMessage null.
            return null;
        }

        public string GetDescription()
        {
            // A null reason is joined as an empty string, so the text then starts with a blank
            // line followed by the details.
            return String.Join(Environment.NewLine, ReasonMessage, ErrorMessage);
        }
    }
}
