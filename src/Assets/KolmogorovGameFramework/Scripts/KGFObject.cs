using UnityEngine;

// The base of the managers and controls: registers itself with KGFAccessor when it wakes, so that
// KGFAccessor.GetObject<T>() finds it, and leaves the registry when it is destroyed.
public class KGFObject : MonoBehaviour
{
    protected virtual void Awake()
    {
        KGFAccessor.AddObject(this);
        KGFAwake();
    }

    protected virtual void KGFAwake()
    {
    }

    protected virtual void OnDestroy()
    {
        KGFAccessor.RemoveObject(this);
    }
}
