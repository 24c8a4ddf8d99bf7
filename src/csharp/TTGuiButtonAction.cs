/*
 * Adds nothing to TTGuiButtonLongEvent; only the type name differs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class TTGuiButtonAction : TTGuiButtonLongEvent {}
