/*
 * Holds the URL for the document web-view dialog.
 */
namespace Cydarex.Models.Parameters
{
	public class DocumentWebViewDialogParam
	{
		public string Url { get; set; }
	}
}
