/*
 * Flattened footfall row for a list: site, location and benchmark texts as strings, labels, an
 * optional last-updated time and a non-nullable count.
 */
using System;
namespace Cydarex.Models.ItemModels
{
	public class FootfallSummaryListData
	{
		public string Site { get; set; }
		public string Location { get; set; }
		public string RegionalBenchmark { get; set; }
		public string Region { get; set; }
		public string NationalBenchmark { get; set; }
		public string Country { get; set; }
		public string Label { get; set; }
		public string CurrentWeekLabel { get; set; }
		public string DayLabel { get; set; }
		public DateTime? LastUpdated { get; set; }
		public int FootfallCount { get; set; }
	}
}
