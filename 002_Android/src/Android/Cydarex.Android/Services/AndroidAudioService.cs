/*
 * Plays the device's default notification sound once and reports whether it started: false when no
 * ringtone comes back for that URI, or when any exception is thrown along the way.
 */
using System;
using Android.Media;
using Cydarex.Services;

namespace Cydarex.Droid.Services
{
    public class AndroidAudioService : IAudioService
    {
        public bool PlayRingtone()
        {
            try
            {
                var notificationUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
                var ringtone = RingtoneManager.GetRingtone(Android.App.Application.Context, notificationUri);
                if (ringtone == null)
                {
                    return false;
                }

                ringtone.Play();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
