/*
 * Adds a completion flag and separate month and year labels to the selectable carousel indicator.
 * All three go through SetProperty, as the base class's fields do.
 */
namespace Cydarex.Models.ItemModels
{
	public class CarouselMonthSelectedIndicatorItemModel : CarouselSelectedIndicatorItemModel
	{
		bool _isCompleted;
		string _monthText;
		string _yearText;

		public bool IsCompleted
		{
			get => _isCompleted;
			set => SetProperty(ref _isCompleted, value);
		}

		public string MonthText
		{
			get => _monthText;
			set => SetProperty(ref _monthText, value);
		}

		public string YearText
		{
			get => _yearText;
			set => SetProperty(ref _yearText, value);
		}
	}
}
