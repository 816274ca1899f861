/*
 * Contact association payload. AreaIDs and IsManager are both strings, not a list and a bool.
 */
namespace Cydarex.Models.Parameters
{
	public class ContactAssociationParam
	{
		public string CentreGUID { get; set; }
		public string ContactEmail { get; set; }
		public string AreaIDs { get; set; }
		public string IsManager { get; set; }
	}
}
