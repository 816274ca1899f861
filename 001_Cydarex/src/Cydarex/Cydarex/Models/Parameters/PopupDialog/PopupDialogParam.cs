/*
 * Title and messages for a popup. Messages starts as an empty list, so it is non-null unless set
 * to null.
 */
using System.Collections.Generic;

namespace Cydarex.Models.Parameters
{
	public class PopupDialogParam
	{
		public string Title { get; set; }

		public IEnumerable<string> Messages { get; set; } = new List<string>();
	}
}
