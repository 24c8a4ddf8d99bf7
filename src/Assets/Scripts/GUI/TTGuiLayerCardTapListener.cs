/*
 * On pointer down, selects the scene-graph tree of the layer card above this object, using the
 * same rules as the card's OnTap: the selection is replaced outside select mode and the root's
 * tree is toggled inside it. This acts on press rather than on tap, and it skips the checks for
 * pointers held on other buttons.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiLayerCardTapListener : MonoBehaviour,IPointerDownHandler, IPointerUpHandler
{
    private TTSceneGraph _sceneGraph;
    private TTData _data;
    private TTGuiLayerCard _layerCard;
    private void Awake()
    {
        _sceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        _data = KGFAccessor.GetObject<TTData>();
        // GetComponentInParent also checks this object itself, so the listener can sit on the card
        // or on any child of it.
        _layerCard = GetComponentInParent<TTGuiLayerCard>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Debug.Log("pointer down");

        TTSceneGraphNode aSceneGraphNode = _sceneGraph.GetSceneGraphNode(_layerCard.itsLayerID);
        TTSceneGraphNode aRootNode = _sceneGraph.GetRootNode(aSceneGraphNode);
        
        if (!_data.GetSelectActive())
        {
            _sceneGraph.DeselectNodesSelected();

            _sceneGraph.SetTreeSelected(aRootNode, true);
        }
        else
        {
            bool aIsNodeSelected = _sceneGraph.GetSceneGraphNodesSelected().Contains(aRootNode);
            _sceneGraph.SetTreeSelected(aRootNode, !aIsNodeSelected);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Debug.Log("pointer up");
    }
}
