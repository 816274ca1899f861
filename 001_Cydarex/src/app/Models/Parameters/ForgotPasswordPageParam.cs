/*
 * Passes an email address to the forgot-password page.
 */
namespace Cydarex.Models.Parameters
{
	public class ForgotPasswordPageParam
	{
		public string Email { get; set; }
	}
}
