/*
 * Declares a gesture handler type with no members of its own; all of its behavior comes from
 * TTGuiGestureHandler.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiSwipeModeSwitcher : TTGuiGestureHandler
{
}
