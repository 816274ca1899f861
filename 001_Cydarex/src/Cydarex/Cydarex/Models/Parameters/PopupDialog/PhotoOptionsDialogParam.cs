/*
 * Hands a popup the command to run when a photo option is chosen.
 */
using System.Windows.Input;

namespace Cydarex.Models.Parameters
{
	public class PhotoOptionsDialogParam
	{
		public ICommand SelectCommand { get; set; }
	}
}
