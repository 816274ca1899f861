/*
 * Describes one entry field: its title, a numeric type, a data-type string, a sales period and
 * tolerance bounds. Only Value goes through SetProperty; every other property is a plain
 * auto-property.
 */
using System;
using Cydarex.Infrastructure;

namespace Cydarex.Models
{
	public class EntryEntity : NotifiableObject
	{
		private string _value;

		public string Value
		{
			get => _value;
			set => SetProperty(ref _value, value);
		}

		public string Title { get; set; }
		public string Description { get; set; }
		public int Type { get; set; }
		public string DataType { get; set; }
		public DateTime StartSalesPeriodDate { get; set; }
		public DateTime EndSalesPeriodDate { get; set; }
		/// <summary>
		/// Both bounds are decimals; nothing in this class compares Value, which is a string,
		/// against them.
		/// </summary>
		public decimal LowerToleranceValue { get; set; }
		public decimal UpperToleranceValue { get; set; }
	}
}
