// Stand-in for the MMControl audio library: the recording formats.
namespace MMControl
{
    public enum SoundFormats
    {
        // 8 kHz, 16-bit, mono PCM.
        Recording
    }
}
