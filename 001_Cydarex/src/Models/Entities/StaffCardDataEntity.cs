/*
 * Holds a staff card photo as raw bytes with its profile verification status.
 */
using Cydarex.Enums;

namespace Cydarex.Models.Entities
{
    public class StaffCardDataEntity
    {
        public byte[] PhotoBytes { get; set; }
        public ProfileVerificationStatus VerificationStatus { get; set; }
    }
}
