/*
 * Declares a KGFObject component that has no members of its own.
 */
using KGF;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using static TTDrawCommandLineAddPoint;

public class TTSceneGraphLineManager : KGFObject
{
}
