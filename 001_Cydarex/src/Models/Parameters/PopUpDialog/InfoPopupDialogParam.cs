/*
 * Texts for the info popup: the user's email, centre, retailer and app version.
 */
namespace Cydarex.Models.Parameters
{
	public class InfoPopupDialogParam
	{
		public string UserEmail { get; set; }
		public string CentreName { get; set; }
		public string RetailerName { get; set; }
		public string AppVersion { get; set; }
	}
}
