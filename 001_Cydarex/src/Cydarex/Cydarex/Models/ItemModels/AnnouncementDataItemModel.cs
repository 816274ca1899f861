/*
 * Item model for one announcement in a list. The four plain properties carry the fetched post, and
 * the four SetProperty-backed ones carry display state: the shortened text, whether to offer "read
 * more", the elapsed-time label and the image-loaded flag.
 */
using Cydarex.Infrastructure;

namespace Cydarex.Models.ItemModels
{
	public class AnnouncementDataItemModel:NotifiableObject
	{
		string _listItemPostText;
		bool _showReadMore;
		string _elapsedTimeText;
		bool _imageLoaded;

		public string CentreGuid { get; set; }
		public string PostText { get; set; }
		public string CreatedDateTime { get; set; }
		public string ImageUrl { get; set; }

		/// <summary>
		/// Kept apart from PostText so the full text stays available while the list shows the
		/// shortened version.
		/// </summary>
		public string ListItemPostText
		{
			get => _listItemPostText;
			set => SetProperty(ref _listItemPostText, value);
		}

		public bool ShowReadMore
		{
			get => _showReadMore;
			set => SetProperty(ref _showReadMore, value);
		}

		public string ElapsedTimeText
		{
			get => _elapsedTimeText;
			set => SetProperty(ref _elapsedTimeText, value);
		}

		public bool ImageLoaded
		{
			get => _imageLoaded;
			set => SetProperty(ref _imageLoaded, value);
		}
	}
}
