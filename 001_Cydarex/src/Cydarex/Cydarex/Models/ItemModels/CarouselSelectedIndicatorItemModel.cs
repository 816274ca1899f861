/*
 * Base item for a carousel indicator: a selected flag and a display text, both set through
 * SetProperty so bound views can follow changes.
 */
using Cydarex.Infrastructure;

namespace Cydarex.Models.ItemModels
{
	public class CarouselSelectedIndicatorItemModel : NotifiableObject
	{
		bool _isSelected;
		string _text;

		public bool IsSelected
		{
			get => _isSelected;
			set => SetProperty(ref _isSelected, value);
		}

		public string Text
		{
			get => _text;
			set => SetProperty(ref _text, value);
		}
	}
}
