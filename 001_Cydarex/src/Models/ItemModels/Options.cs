/*
 * Wraps a single option text string.
 */
namespace Cydarex.Models.ItemModels
{
    public class Options
	{
        public string Text{ get; set; }
	}
}
