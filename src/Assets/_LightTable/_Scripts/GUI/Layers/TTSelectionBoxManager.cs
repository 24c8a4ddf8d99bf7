/*
 * Keeps a registry of selection boxes keyed by increasing int IDs, creating them through
 * TTSelectionBox.Create, updating their rectangles and removing them. Layer card boxes also drive
 * one instantiated UI prefab under the layer area, whose RectTransform copies the box rect on each
 * update. The list getters split the registry by the layer card flag.
 */
using System.Collections.Generic;
using SRF;
using UnityEngine;

public class TTSelectionBoxManager : KGFObject
{
	public GameObject itsLayerCardSelectionBoxPrefab;
	private GameObject itsLayerCardSelectionBoxInstance;

	private Dictionary<int, TTSelectionBox> itsDict = new Dictionary<int, TTSelectionBox>();
	/// <summary>
	/// Post-increment hands out 0, 1, 2 and so on; IDs are not reused.
	/// </summary>
	private int itsIDUnused = 0;
	private TTGuiLayerArea layerArea;
	
	
    // Start is called before the first frame update
    void Start()
    {
	    // Layer card boxes in AddBox need this lookup to have run.
	    layerArea = FindObjectOfType<TTGuiLayerArea>();
    }

    public int AddBox(Vector3 thePositionWorld, int theLayerID, bool layercardBox)
    {
	    int newID = itsIDUnused++;
	    itsDict[newID] = TTSelectionBox.Create(newID, this, theLayerID, thePositionWorld, layercardBox);

	    if (layercardBox)
	    {
		    // Parented to the layer area so the UI box lives in its space.
		    itsLayerCardSelectionBoxInstance = Instantiate(itsLayerCardSelectionBoxPrefab, layerArea.transform);
	    }
	    
	    
	    // Immediate update sets the rect at the given point.
	    UpdateBox(newID, thePositionWorld);
	    
	    return newID;
    }

    public void RemoveBox(int theID)
    {
	    if (itsDict.ContainsKey(theID))
	    {
		    // The shared UI instance is destroyed along with a layer card box.
		    if (itsDict[theID].IsLayercardBox()) Destroy(itsLayerCardSelectionBoxInstance);
		    
		    itsDict[theID].Destroy();
		    itsDict.Remove(theID);   
	    }
    }

    public Dictionary<int, TTSelectionBox> GetSelectionBoxes()
    {
	    // Returns the internal dictionary itself, not a copy.
	    return itsDict;
    }

    public List<TTSelectionBox> GetWorkspaceSelectionBoxes()
    {
	    List<TTSelectionBox> resultList = new List<TTSelectionBox>();
	    foreach (TTSelectionBox selBox in itsDict.Values)
	    {
		    if (!selBox.IsLayercardBox())
		    {
			    resultList.Add(selBox);
		    }
	    }

	    return resultList;
    }

    public List<TTSelectionBox> GetLayercardSelectionBoxes()
    {
	    List<TTSelectionBox> resultList = new List<TTSelectionBox>();
	    foreach (TTSelectionBox selBox in itsDict.Values)
	    {
		    if (selBox.IsLayercardBox())
		    {
			    resultList.Add(selBox);
		    }
	    }

	    return resultList;
    }

    /// <summary>
    /// Vector3 arguments convert to this Vector2 and lose z.
    /// </summary>
    public void UpdateBox(int theID, Vector2 thePos)
    {
	    if (itsDict.ContainsKey(theID))
        {
			TTSelectionBox box = itsDict[theID];
			box.UpdateRect(thePos);
	        
	        if (box.IsLayercardBox())
	        {
		        var itsLayerCardSelectionBox = this.itsLayerCardSelectionBoxInstance;
		        Rect refRect = box.GetRect();
				RectTransform srect = itsLayerCardSelectionBox.GetComponent<RectTransform>();
				// The rect from EnsurePositiveSize drives anchoredPosition and sizeDelta.
				Rect ernRect = box.EnsurePositiveSize(refRect);
				srect.anchoredPosition = ernRect.position;
				srect.sizeDelta = ernRect.size;
	        }
        }
    }
}
