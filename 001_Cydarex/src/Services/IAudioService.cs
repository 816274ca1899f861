/*
 * Plays a ringtone and returns a bool result.
 */
namespace Cydarex.Services
{
    public interface IAudioService
    {
        bool PlayRingtone();
    }
}
