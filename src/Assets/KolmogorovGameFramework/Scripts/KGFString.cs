using UnityEngine;

// A localized string asset; KGFLocalizedContent finds it by its name.
public class KGFString : ScriptableObject
{
}
