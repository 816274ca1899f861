/*
 * Extends EntryEntity with the editing state of one sales input. The flags record whether the day
 * is closed, whether the input can be changed, whether the amount is outside tolerance, whether
 * there was an earlier amount and whether it changed, plus the validation text to show. Each flag
 * is set through SetProperty, so bound views can refresh on change.
 */
using Cydarex.Constants;
namespace Cydarex.Models.ItemModels
{
	public class EntryInputItemData : EntryEntity
	{
		bool _isClosed;
		bool _canModify;
		bool _isOutToleranceSaleAmount;
		string _validationText;
		bool _hasPreviousSaleAmount;
		bool _hasChangedSaleAmount;

		public bool IsClosed
		{
			get => _isClosed;
			set => SetProperty(ref _isClosed, value);
		}

		public bool CanModify
		{
			get => _canModify;
			set => SetProperty(ref _canModify, value);
		}

		/// <summary>
		/// Only stored here; the tolerance bounds inherited from EntryEntity are not checked inside
		/// this class.
		/// </summary>
		public bool IsOutToleranceSaleAmount
		{
			get => _isOutToleranceSaleAmount;
			set => SetProperty(ref _isOutToleranceSaleAmount, value);
		}

		public string ValidationText
		{
			get => _validationText;
			set => SetProperty(ref _validationText, value);
		}

		public bool HasPreviousSaleAmount
		{
			get => _hasPreviousSaleAmount;
			set => SetProperty(ref _hasPreviousSaleAmount, value);
		}

		public bool HasChangedSaleAmount
		{
			get => _hasChangedSaleAmount;
			set => SetProperty(ref _hasChangedSaleAmount, value);
		}
	}
}
