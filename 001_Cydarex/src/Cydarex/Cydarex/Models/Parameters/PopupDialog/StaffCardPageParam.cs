/*
 * Inputs for the staff card page: the profile image, the verification status, and whether the user
 * holds the claim.
 */
using Cydarex.Enums;
using Xamarin.Forms;

namespace Cydarex.Models.Parameters
{
	public class StaffCardPageParam
	{
		public ImageSource ProfileImage { get; set; }
		public ProfileVerificationStatus VerificationStatus { get; set; }
		public bool UserHasClaim { get; set; }
	}
}
