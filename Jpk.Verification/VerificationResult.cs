/*
 * Outcome of one verification: IsValid is set only on success, otherwise a reason plus errors or
 * details.
 */
namespace Jpk.Verification
{
    public class VerificationResult
    {
        public bool IsValid { get; set; }
        public VerificationFailureReason FailureReason { get; set; }
        public string[] Errors { get; set; }
        public string Details { get; internal set; }
    }
}
