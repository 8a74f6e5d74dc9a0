/*
 * Names three playback states: stopped, paused and running, in that order.
 */
namespace MetatOGGer
{
    enum PlayState
    {
        Stopped,
        Paused,
        Running,
    }
}
