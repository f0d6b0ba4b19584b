/*
 * Category of problem that stopped verification; None is the default value.
 */
namespace Jpk.Verification
{
    public enum VerificationFailureReason
    {
        None,
        MalformedXml,
        InvalidJpkHeader,
        MissingSchema,
        InvalidJpkContent,
        InvalidMetadataContent
    }
}
