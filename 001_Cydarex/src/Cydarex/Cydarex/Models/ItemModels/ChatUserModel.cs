/*
 * Reuses the ChatData shape unchanged, under its own type name for chat users.
 */
namespace Cydarex.Models.ItemModels
{
	public class ChatUserModel : ChatData
	{
	}
}
