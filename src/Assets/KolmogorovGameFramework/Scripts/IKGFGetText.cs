using System.Collections.Generic;
using UnityEngine;

// An object that shows translatable texts (the keys that KGF.GetText translates).
public interface IKGFGetText
{
    List<string> GetTexts();

    Transform GetTransform();
}
