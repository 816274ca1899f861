/*
 * Tells the thanks page whether entries are still missing.
 */
namespace Cydarex.Models.Parameters
{
	public class ThanksPageParam
	{
		public bool HasMissingEntries { get; set; }
	}
}
