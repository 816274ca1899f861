/*
 * One day's row in a sales summary. It turns the nullable gross sale and transaction count into
 * text and into background and text colours. Every computed property is evaluated again on each
 * read, and the colours are looked up by resource key through App.GetResource.
 */
using System;
using Xamarin.Forms;

namespace Cydarex.Models
{
	public class SummaryItemModel
	{
		public DateTime EntryDate { get; set; }

		public double? GrossSale { get; set; }

		public int? Transaction { get; set; }

		public string Comment { get; set; }

		public bool IsClosed { get; set; }
		public bool IsOutOfTolerance { get; set; }
		/// <summary>
		/// A value wins over the closed state: 1234.5 formats as currency with two decimals in the
		/// current culture. With no value, a closed day shows "Closed" and an open day shows an
		/// empty string.
		/// </summary>
		public string GrossSaleText => GrossSale.HasValue ? GrossSale.Value.ToString("C2") : IsClosed ? "Closed" : string.Empty;

		/// <summary>
		/// "#,0" groups thousands with no decimals: 12345 becomes "12,345" under a culture that
		/// uses commas.
		/// </summary>
		public string TransactionText => Transaction.HasValue ? Transaction.Value.ToString("#,0") : IsClosed ? "Closed" : string.Empty;

		 public Color GrossSaleBGColor => GetGrossSaleBGColor();

		/// <summary>
		/// The text turns Red2 only for out-of-tolerance rows. A missing gross sale alone keeps
		/// black text.
		/// </summary>
		public Color GrossSaleTextColor => IsOutOfTolerance ? App.GetResource<Color>("Red2") : App.GetResource<Color>("Black");

		/// <summary>
		/// A missing sale, or one out of tolerance, makes the background Red2 unless the day is
		/// closed. For example, a value present but out of tolerance on an open day gives Red2, and
		/// the same case on a closed day gives White.
		/// </summary>
		Color GetGrossSaleBGColor()
		{
			if (!GrossSale.HasValue || IsOutOfTolerance)
			{
				return IsClosed ? App.GetResource<Color>("White") : App.GetResource<Color>("Red2");
			}

			return App.GetResource<Color>("White");
		}

		public Color TransactionBGColor => GetTransactionBGColor();

		/// <summary>
		/// Tolerance plays no part here: only a missing count on an open day gives Red2.
		/// </summary>
		Color GetTransactionBGColor()
		{
			if (!Transaction.HasValue)
			{
				return IsClosed ? App.GetResource<Color>("White") : App.GetResource<Color>("Red2");
			}

			return App.GetResource<Color>("White");
		}
	}
}
