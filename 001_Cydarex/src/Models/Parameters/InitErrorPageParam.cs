/*
 * Holds the error messages for the initialisation error page.
 */
using System.Collections.Generic;
namespace Cydarex.Models.Parameters
{
	public class InitErrorPageParam
	{
		public List<string> ErrorMessageList { get; set; }
	}
}
