/*
 * Holds a URL for the web page and whether it is a report.
 */
namespace Cydarex.Models.Parameters
{
	public class WebPageParam
	{
		public string Url { get; set; }
		public bool IsReport { get; set; }
	}
}
