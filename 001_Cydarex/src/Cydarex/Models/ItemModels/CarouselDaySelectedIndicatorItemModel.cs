/*
 * Adds a DayIndicatorStatus, set through SetProperty, to the selectable carousel indicator item.
 */
using Cydarex.Enums;

namespace Cydarex.Models.ItemModels
{
	public class CarouselDaySelectedIndicatorItemModel : CarouselSelectedIndicatorItemModel
	{
		DayIndicatorStatus _status;

		public DayIndicatorStatus Status
		{
			get => _status;
			set => SetProperty(ref _status, value);
		}
	}
}
