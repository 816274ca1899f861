/*
 * Holds the reminder notification ids and builds the notification text. Greetings_Message picks a
 * morning reminder by id and puts the user's first name into it. New_Message joins title, sender
 * and message as "title from user: message", and Update_Message returns the message text
 * unchanged.
 */
using Cydarex.Constants;
using System.Linq;

namespace Cydarex.Constants
{
    public static class LocalNotificationConstants
    {
        public const int SundayNotificationId = 10;
        public const int MondayNotificationId = 11;
        public const int TuesdayNotificationId = 12;

        public const string Greetings_Title = "Notification";
        public static string Greetings_Message(string userFirstName, int notificationId)
        {
            // The space is added only for a real name, so a blank name yields "Good Morning,"
            // without a stray space, while a name N gives "Good Morning N, ...".
            if (!string.IsNullOrWhiteSpace(userFirstName))
            {
                userFirstName = $" {userFirstName}";
            }

            string message = string.Empty;

            // Any id other than the three constants matches no case and returns an empty string;
            // the Monday and Tuesday ids share one text.
            switch (notificationId)
            {
                case SundayNotificationId:
                    message = $"Good Morning{userFirstName}, don't forget to enter your sales.";
                    break;

                case MondayNotificationId:
                case TuesdayNotificationId:
                    message = $"Good morning{userFirstName}, if you haven't already entered your sales, please enter them today.";
                    break;
            }

            return message;
        }

        public static string New_Message(string title, string user, string message)
        {
            if (!string.IsNullOrWhiteSpace(title) && !string.IsNullOrWhiteSpace(message))
            {
                title = $"{title}";
                message = $"{message}";
            }

            // Null parts interpolate as empty text, so title "Order", user null and message "Hi"
            // give "Order from : Hi".
            var notification = $"{title} from {user}: {message}";

            return notification;
        }

        public static string Update_Message(string message)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                message = $"{message}";
            }

            // A null message interpolates as an empty string, so the result is never null.
            var notification = $"{message}";

            return notification;
        }
    }
}
