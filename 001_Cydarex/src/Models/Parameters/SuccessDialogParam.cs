/*
 * Success dialog inputs: the header, content and dismiss texts, and the command run on dismiss.
 */
using System.Windows.Input;

namespace Cydarex.Models.Parameters
{
	public class SuccessDialogParam
	{
		public string HeaderText { get; set; }
		public string ContentText { get; set; }
		public string DismissText { get; set; }
		public ICommand DismissCommand { get; set; }
	}
}
