/*
 * Shows an animation's timeline as a strip of repeated slot images that slides as the animation
 * plays. SetAnimation builds the strip through SetAnimationNew, then stores the animation and the
 * ratio of the maximum length to its clamped length. UpdateMethod moves only the root slot. Each
 * later slot is parented to the one before, so the whole chain follows. AdjustHeight stretches
 * every slot to this control's height.
 */
using UnityEngine;
using System.Collections.Generic;

public class TTGuiAnimation: TTGuiControl
{
	float itsSize = 0.1f;
	float itsMaxAnimationLenght = 10f;
	public Texture2D[] itsTextures;
    
    public float itsGuiPosition;
    public float itsGuiDuration = 5f;
    public float itsGuiSpeed = 1f;

    private TTSceneGraphAnimation itsAnimation;

    public RectTransform itsTimeSlotTemplate;
    List<RectTransform> itsTimeSlots = new List<RectTransform>();
    private RectTransform itsRootTimeSlot;

    private float itsTimeSlotWidth;

	public override void StartInternal () {
        base.StartInternal();
    }
	public void SetAnimation(TTSceneGraphAnimation theAnimation, float theMaximumLength)
	{
        SetAnimationNew(theAnimation, theMaximumLength);

        itsMaxAnimationLenght = theMaximumLength;
        itsAnimation = theAnimation;

        float aLenght = itsAnimation.GetAnimationLength();
        aLenght = Mathf.Clamp(aLenght, 0, itsMaxAnimationLenght);
        // Example: a maximum of 10 and an animation length of 4 give itsSize 2.5. A length above
        // the maximum is clamped, so itsSize is at least 1.
        itsSize = itsMaxAnimationLenght / aLenght;
    }

    public void SetAnimationNew(TTSceneGraphAnimation theAnimation, float theMaximumLength)
    {        
        float aLength = theAnimation.GetAnimationLength();

        // With a maximum of 10 and a length of 4, this gives ceil(2.5) + 3 = 6 slots.
        int aNumberOfSlots = Mathf.CeilToInt(theMaximumLength / aLength) + 3; //some overlap

        // One slot spans one animation loop in pixels. A 500 px wide control with a maximum of 10
        // and a length of 4 gives 200 px slots.
        itsTimeSlotWidth = GetRectTransform().rect.width / theMaximumLength * aLength;

       RectTransform aRT = null;

        for(int i = 0; i < aNumberOfSlots; i++)
        {
            //Instatiate a slot image
            RectTransform aTimeSlot = (RectTransform) (Instantiate(itsTimeSlotTemplate));
            aTimeSlot.gameObject.SetActive(true);

            //Set it as a child of either: this gameobject, or the last slot found
            if (aRT == null)
            {
                aTimeSlot.transform.SetParent(this.transform);
            }
            else
            {
                aTimeSlot.transform.SetParent(aRT.transform);
            }
            aRT = aTimeSlot;

            //Set transform
            aTimeSlot.transform.localPosition = Vector3.zero;
            aTimeSlot.transform.localRotation = Quaternion.identity;
            aTimeSlot.transform.localScale = Vector3.one;

            // Each non-root slot is inset one slot width from the left edge of its parent slot, so
            // the chain lies end to end.
            float aX = itsTimeSlotWidth;
            if(i == 0) //only the first slot spawns immediately touching the left edge of the parent
            {
                aX = 0;
                itsRootTimeSlot = aTimeSlot;
            }
            aTimeSlot.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, aX, itsTimeSlotWidth);

            itsTimeSlots.Add(aTimeSlot);
        }

    }

    public void AdjustHeight()
    {
        foreach(RectTransform aRT in itsTimeSlots)
        {
            aRT.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, GetRectTransform().rect.height);
        }
    }

    public void UpdateMethod()
	{
        if (itsAnimation != null)
        {
            float aLength = itsAnimation.GetAnimationLength();
            float aOffset = itsAnimation.GetAnimationTimeOffset();
            float aCurrent = itsAnimation.GetAnimationTimeCurrent();

            // Loop phase in 0..1. For example, offset 1, current 6 and length 4 give 7 % 4 / 4 =
            // 0.75, from which half of itsSize is then subtracted.
            float aTime = (aOffset + aCurrent) % aLength / aLength;
            aTime -= itsSize/2f;

            int aNumberOfSlotsFromRoot = Mathf.CeilToInt(itsTimeSlots.Count / 2f);
            // The root is pulled left by half the slot count. With 6 slots of 200 px, the base
            // shift is -600 px, plus -200 px times the phase.
            float aPosition = -itsTimeSlotWidth * aTime - itsTimeSlotWidth * aNumberOfSlotsFromRoot;

            itsRootTimeSlot.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, aPosition, itsTimeSlotWidth);
        }
	}
}
