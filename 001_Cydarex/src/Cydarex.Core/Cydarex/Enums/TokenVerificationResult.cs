/*
 * Lists token verification outcomes: Verified, then five distinct failure cases.
 */
namespace Cydarex.Enums
{
    public enum TokenVerificationResult
    {
        Verified,
        Expired,
        InValidAudience,
        InvalidSignature,
        KeyIdNotFound,
        UnknownError
    }
}
