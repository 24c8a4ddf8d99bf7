// Stand-in for Unity (UnityEngine.Playables.PlayState): src/ imports the namespace and uses nothing from it.
namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1
    }
}
