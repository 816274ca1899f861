/*
 * Profile verification states; NotVerified is zero, the default value.
 */
namespace Cydarex.Enums
{
    public enum ProfileVerificationStatus
    {
        NotVerified,
        Pending,
        Verified
    }
}
