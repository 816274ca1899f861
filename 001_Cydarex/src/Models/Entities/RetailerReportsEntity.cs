/*
 * Binds a list of RetailerReportsData to the JSON key getRetailerReports as an
 * ObservableCollection.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Cydarex.Models.ItemModels;

namespace Cydarex.Models.Entities
{
    public class RetailerReportsEntity
    {
        [JsonProperty("getRetailerReports")]
        public ObservableCollection<RetailerReportsData> RetailerReportsData { get; set; }
    }
}
