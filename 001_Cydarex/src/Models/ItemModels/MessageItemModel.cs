/*
 * Extends MessageData with display state for one chat message: owner, media flags, links and
 * computed text for the date and delivery status. Its computed properties are re-evaluated on
 * every read from the inherited Sent, Delivered, Seen, Replied, MessageType and Options values.
 */
using Cydarex.Extensions;
using Cydarex.Utitlities;
using System;
using Xamarin.Forms;

namespace Cydarex.Models.ItemModels
{
    public class MessageItemModel : MessageData
	{
        public string Owner { get; set; }
        public bool HasImage { get; set; }
        public bool HasVideo { get; set; }
        public bool HasAttachment { get; set; }
        public ImageSource Image { get; set; }
        public string VideoLink { get; set; }
        public string PdfLink { get; set; }
        public DateTime Date { get; set; }
        public bool ShowApprovalControls => MessageType == MessageUtils.MessageType.Question.ToString() && !Replied;
        /// <summary>
        /// A null Options compares as false, so the layout stays Horizontal; for example, three
        /// options give Vertical and two give Horizontal.
        /// </summary>
        public StackOrientation OptionsOrientation => Options?.Count > 2 ? StackOrientation.Vertical : StackOrientation.Horizontal;
        public string DateTimeText => SetDateText();
        public string Status => SetStatus();
        public bool IsMedia => SetMedia();

        private string SetDateText()
        {
            return Date.Friendly(true);
        }

        private bool SetMedia()
        {
            return HasImage || HasVideo || HasAttachment;
        }

        /// <summary>
        /// Seen wins over Delivered: Sent plus Seen gives Seen whatever Delivered holds, and any
        /// state with Sent false reads Not Sent.
        /// </summary>
        private string SetStatus()
        {
            string result = "Not Sent";
            if (Sent && Seen)
            {
                result = "Seen";
            }
            else if (Sent && Delivered && !Seen)
            {
                result = "Delivered";
            }
            else if (Sent && !Delivered && !Seen)
            {
                result = "Sent";
            }
            else if(!Sent && !Delivered && !Seen)
            {
                result = "Not Sent";
            }
            return result;
        }
    }
}
