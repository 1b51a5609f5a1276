// Stand-in for the MMControl audio library: raised when a recording has ended.
namespace MMControl
{
    public delegate void WaveFinishedHandler(object sender);
}
