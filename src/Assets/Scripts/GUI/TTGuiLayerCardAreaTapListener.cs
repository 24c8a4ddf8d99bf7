/*
 * Writes a debug log line when a pointer goes down or up on the layer card area, and changes no
 * state.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiLayerCardAreaTapListener : MonoBehaviour,IPointerDownHandler, IPointerUpHandler
{
    public void OnPointerDown(PointerEventData eventData)
    {
        Debug.Log("layer card area pointer down");
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Debug.Log("layer card area pointer up");
    }
}
