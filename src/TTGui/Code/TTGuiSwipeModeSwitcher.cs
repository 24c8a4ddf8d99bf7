using UnityEngine;
using Conductor;
using UnityEngine.EventSystems;

public class TTGuiSwipeModeSwitcher : TTGuiGestureHandler
{
}
