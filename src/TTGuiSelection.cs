/*
 * Provides rubber-band selection on a UI rect. Pointer down takes a snapshot of the selected
 * root-node IDs and, if select mode is on, creates a box at the pointer's local position. Drag
 * clamps the pointer into the rect, resizes the box and passes the start and current local y
 * values to UpdateSelection, which subclasses override. Pointer up, or TTData's box-select-end
 * event, removes the box and compares the selection against the snapshot. A non-null itsBoxID
 * marks a selection in progress.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiSelection : MonoBehaviour
{
	#region FIELDS
	//
	//FIELDS
	//
	private TTSelectionBoxManager itsSelectionBoxManager;
	private TTDataStore itsDataStore;
	public Canvas itsCanvas;
	private TTData itsData;
	private RectTransform itsRectTransform;
	/// <summary>
	/// Null when no box exists. Drag and GetIsSelectionActive test this value.
	/// </summary>
	private int? itsBoxID;
	private float itsPointTouchStart;
	#endregion

	#region PUBLIC_METHODS
	//
	//PUBLIC
	//
	public virtual void Start()
	{
		itsData = KGFAccessor.GetObject<TTData>();
		itsData.EventBoxSelectEnd += HandleEventBoxSelectionEnd;
		itsSelectionBoxManager = KGFAccessor.GetObject<TTSelectionBoxManager>();
		itsDataStore = KGFAccessor.GetObject<TTDataStore>();
		itsCanvas = GetComponentInParent<Canvas>();
		itsRectTransform = GetComponent<RectTransform>();
	}

	public void OnPointerDown(PointerEventData theData, Vector2 theNormalizedPosition)
	{
		// The snapshot is taken even when select mode is off, so EndSelection always has a
		// starting state to compare against.
		itsDataStore.SaveSelectedRootNodeIDsAtStart();
		//if there was a previous selection -> remove
		if (itsBoxID != null)
		{
			itsSelectionBoxManager.RemoveBox(itsBoxID.Value);
			itsBoxID = null;
		}

		if (itsData.GetSelectActive() == true)
		{
			Vector2 aLocalPoint;
			// A null camera gives coordinates for a screen-space-overlay canvas.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(itsRectTransform, theData.position, null, out aLocalPoint);

			itsBoxID = itsSelectionBoxManager.AddBox(aLocalPoint, LayerMask.NameToLayer("UI"), true);
			// Only the start y is kept, because subclasses treat the selection as a vertical
			// range.
			itsPointTouchStart = aLocalPoint.y;
		}

	}
	public void OnPointerUp(PointerEventData theData)
	{
		EndSelection();
	}
	void HandleEventBoxSelectionEnd()
	{
		EndSelection();
	}
	void EndSelection()
	{
		ClearBox();
		// The comparison runs after the box is removed, and also when no box existed.
		itsDataStore.CompareSelectedRootNodeIDsAtEnd();
	}
	public void OnPointerDrag(PointerEventData theData, Vector2 theNormalizedPosition)
	{
		if (itsBoxID != null)
		{
			Vector2 aLocalPoint;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(itsRectTransform, theData.position, null, out aLocalPoint);

			//clamp
			if (aLocalPoint.x < itsRectTransform.rect.xMin)
			{
				aLocalPoint.x = itsRectTransform.rect.xMin;
			}
			if (aLocalPoint.x > itsRectTransform.rect.xMax)
			{
				aLocalPoint.x = itsRectTransform.rect.xMax;
			}
			if (aLocalPoint.y < itsRectTransform.rect.yMin)
			{
				aLocalPoint.y = itsRectTransform.rect.yMin;
			}
			if (aLocalPoint.y > itsRectTransform.rect.yMax)
			{
				aLocalPoint.y = itsRectTransform.rect.yMax;
			}

			// UpdateSelection gets the clamped y, so depths stay within the rect's vertical
			// extent.
			itsSelectionBoxManager.UpdateBox(itsBoxID.Value, aLocalPoint);
			
			UpdateSelection(itsPointTouchStart, aLocalPoint.y);
		}
	}
	protected virtual void UpdateSelection(float theDepth1, float theDepth2)
	{

	}
	public bool GetIsSelectionActive()
	{
		return (itsBoxID != null);
	}

	public void ClearBox()
	{
		if (itsBoxID != null)
		{
			itsSelectionBoxManager.RemoveBox(itsBoxID.Value);
			itsBoxID = null;
		}
	}
	#endregion

	#region PRIVATE_METHODS
	//
	//PRIVATE
	//
	#endregion
}
