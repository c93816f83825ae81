/*
 * Platform hook that turns background audio playback on or off.
 */
namespace NorsaLia.Services
{
    public interface IAudioFunctions
    {
        void SetAudioOnBackground(bool isEnabled);
    }
}
