using UnityEngine;

// Counts the frames per second over the unscaled frame times of the last itsUpdateInterval seconds.
public class FPSCounter : MonoBehaviour
{
    public float itsUpdateInterval = 0.5f;

    private static FPSCounter itsInstance;

    private int itsFrames;
    private float itsTime;
    private float itsCurrentFPS;

    /// <summary>
    /// the counter of the scene; one is created when the scene holds none
    /// </summary>
    public static FPSCounter Instance
    {
        get
        {
            if (itsInstance == null)
            {
                itsInstance = new GameObject("FPSCounter").AddComponent<FPSCounter>();
            }
            return itsInstance;
        }
    }

    void Awake()
    {
        itsInstance = this;
    }

    void Update()
    {
        itsFrames++;
        itsTime += Time.unscaledDeltaTime;
        if (itsTime >= itsUpdateInterval)
        {
            itsCurrentFPS = itsFrames / itsTime;
            itsFrames = 0;
            itsTime = 0f;
        }
    }

    /// <summary>
    /// the frames per second of the last interval (of the frames so far, before the first interval is over)
    /// </summary>
    public float GetCurrentFPS()
    {
        if (itsCurrentFPS == 0f && itsTime > 0f)
        {
            return itsFrames / itsTime;
        }
        return itsCurrentFPS;
    }
}
