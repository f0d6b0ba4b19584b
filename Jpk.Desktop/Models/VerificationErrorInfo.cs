/*
 * Turns a failed verification result into user-facing text. The constructor maps the failure
 * reason to one of five fixed Polish messages, and GetDescription puts that message on the first
 * line, above the lines the result itself supplies. The original result stays available for
 * callers that need more than the text.
 */
using System;
using System.Linq;

using Jpk.Verification;

namespace Jpk.Desktop.Models
{
    public class VerificationErrorInfo
    {
        public VerificationResult VerificationResult { get; }

        public string ReasonMessage { get; }

        public VerificationErrorInfo(VerificationResult verificationResult)
        {
            this.VerificationResult = verificationResult;
            // Computed once, so later changes to the result's failure reason are not reflected.
            this.ReasonMessage = this.GetReasonMessage(verificationResult);
        }

        private string GetReasonMessage(VerificationResult verificationResult)
        {
            switch (verificationResult.FailureReason)
            {
                case VerificationFailureReason.MalformedXml:
                    return "Nieprawidłowy plik XML";
                case VerificationFailureReason.InvalidJpkHeader:
                    return "Nieprawidłowy plik JPK";
                case VerificationFailureReason.MissingSchema:
                    return "Nieobsługiwany rodzaj pliku JPK";
                case VerificationFailureReason.InvalidJpkContent:
                    return "Zawartość pliku JPK niezgodna ze schematem";
                case VerificationFailureReason.InvalidMetadataContent:
                    return "Zawartość pliku metadanych niezgodna ze schematem";
            }
            
            // Any other failure reason leaves ReasonMessage null, which GetDescription writes as
            // an empty first line.
            return null;
        }

        public string GetDescription()
        {
            // Each error goes on its own line after the reason line; a result with no errors
            // (a header or missing-schema failure) gives its details instead.
            var errors = String.Join(Environment.NewLine, this.VerificationResult.Errors ?? new[] { this.VerificationResult.Details });

            // For example, reason "R" with errors "a" and "b" gives three lines: R, a, b. With a
            // null reason, the text instead begins with a blank line.
            return String.Join(Environment.NewLine, ReasonMessage, errors);
        }
    }
}
