// Stand-in for the MMControl audio library: the wave-out player. Callers only hold one.
namespace MMControl
{
    public class Player
    {
    }
}
