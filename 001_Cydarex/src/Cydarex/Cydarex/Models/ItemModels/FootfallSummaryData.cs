/*
 * JSON shape of a footfall summary. It has labels for the current week, the day and each
 * comparison, plus site, regional and national figures for three comparisons: week on week, year
 * on year, and against 2019. It also carries the last-updated time and a count.
 */
using System;
using Newtonsoft.Json;
namespace Cydarex.Models.ItemModels
{
	public class FootfallSummaryData
	{
		[JsonProperty("Country")]
		public string Country { get; set; }

		[JsonProperty("Region")]
		public string Region { get; set; }

		[JsonProperty("CurrentWeekLabel")]
		public string CurrentWeekLabel { get; set; }

		[JsonProperty("DayLabel")]
		public string DayLabel { get; set; }

		[JsonProperty("WoWLabel")]
		public string WoWLabel { get; set; }

		[JsonProperty("YoYLabel")]
		public string YoYLabel { get; set; }

		/// <summary>
		/// Keys with a lowercase "vs2019" are mapped onto PascalCase property names, so the
		/// attribute, not the property name, must match the payload.
		/// </summary>
		[JsonProperty("vs2019Label")]
		public string Vs2019Label { get; set; }

		/// <summary>
		/// Every comparison figure is a nullable double, so an absent or null value stays null
		/// instead of reading as 0.
		/// </summary>
		[JsonProperty("Site_WoW")]
		public double? Site_WoW { get; set; }

		[JsonProperty("Site_YoY")]
		public double? Site_YoY { get; set; }

		[JsonProperty("Site_vs2019")]
		public double? Site_Vs2019 { get; set; }

		[JsonProperty("RegionalBenchmark_WoW")]
		public double? RegionalBenchmark_WoW { get; set; }

		[JsonProperty("RegionalBenchmark_YoY")]
		public double? RegionalBenchmark_YoY { get; set; }

		[JsonProperty("RegionalBenchmark_vs2019")]
		public double? RegionalBenchmark_Vs2019 { get; set; }

		[JsonProperty("NationalBenchmark_WoW")]
		public double? NationalBenchmark_WoW { get; set; }

		[JsonProperty("NationalBenchmark_YoY")]
		public double? NationalBenchmark_YoY { get; set; }

		[JsonProperty("NationalBenchmark_vs2019")]
		public double? NationalBenchmark_Vs2019 { get; set; }

		/// <summary>
		/// Nullable, so a payload without LastUpdated leaves it null rather than DateTime.MinValue.
		/// </summary>
		[JsonProperty("LastUpdated")]
		public DateTime? LastUpdated { get; set; }

		/// <summary>
		/// Nullable here, while FootfallSummaryListData.FootfallCount is a plain int, so copying it
		/// across needs a choice for the null case.
		/// </summary>
		[JsonProperty("FootfallCount")]
		public int? FootfallCount { get; set; }
	}
}
