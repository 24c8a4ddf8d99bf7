// Stand-in for SRDebugger (SRDebug, SRDebugger.Services.IDebugService) and its SRF library: the in-game
// debug console is not shown; the service holds its trigger setting and logs when the panel is asked for.
using UnityEngine;

namespace SRDebugger.Services
{
    public interface IDebugService
    {
        bool IsTriggerEnabled { get; set; }
        bool IsDebugPanelVisible { get; }
        void ShowDebugPanel(bool requireEntryCode = true);
        void HideDebugPanel();
    }
}

namespace SRF
{
    /// <summary>SRF's base MonoBehaviour (the callers only import the namespace).</summary>
    public abstract class SRMonoBehaviour : MonoBehaviour
    {
    }
}

public static class SRDebug
{
    private static StandInDebugService itsInstance;

    public static SRDebugger.Services.IDebugService Instance
    {
        get
        {
            if (itsInstance == null)
            {
                itsInstance = new StandInDebugService();
            }
            return itsInstance;
        }
    }

    private class StandInDebugService : SRDebugger.Services.IDebugService
    {
        public bool IsTriggerEnabled { get; set; }
        public bool IsDebugPanelVisible { get; private set; }

        public void ShowDebugPanel(bool requireEntryCode = true)
        {
            IsDebugPanelVisible = true;
            Debug.Log("SRDebugger: debug panel shown");
        }

        public void HideDebugPanel()
        {
            IsDebugPanelVisible = false;
            Debug.Log("SRDebugger: debug panel hidden");
        }
    }
}
