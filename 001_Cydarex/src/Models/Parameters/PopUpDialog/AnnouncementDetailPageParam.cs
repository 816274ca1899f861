/*
 * Announcement detail inputs: the image plus the post, elapsed-time and date texts.
 */
using Xamarin.Forms;
namespace Cydarex.Models.Parameters
{
	public class AnnouncementDetailPageParam
	{
		public ImageSource ImageSource { get; set; }
		public string PostText { get; set; }
		public string ElapsedTimeText { get; set; }
		public string PostDateText { get; set; }
	}
}
