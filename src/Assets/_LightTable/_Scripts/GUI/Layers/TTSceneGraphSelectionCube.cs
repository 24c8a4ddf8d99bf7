/*
 * Trigger volume that reports which scene graph node each overlapping collider belongs to through
 * three Guid events. Enter and exit search the collider's object and its ancestors for
 * TTSceneGraphNodeComponent; stay checks only the direct parent and fires only while TTData
 * selection is active. The setters move and scale the transform cached in KGFAwake.
 */
using System;
using SRF;
using UnityEngine;

public class TTSceneGraphSelectionCube : KGFObject
{
    public Action<Guid> EventTriggerEntered;
    public Action<Guid> EventTriggerExit;
    public Action<Guid> EventTriggerStay;
    
    private Transform itsTransform;
    private TTData itsData;


    protected override void KGFAwake()
    {
        base.KGFAwake();

        // Cached once so the frequent setters skip the transform lookup.
        itsTransform = transform;
    }

    void Start()
    {
        itsData = KGFAccessor.GetObject<TTData>();
    }

    /// <summary>
    /// Collisions are only logged; selection runs through the trigger callbacks.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {

        Debug.Log("OnCollisionEnter " + collision.gameObject.name);
    }

    void OnCollisionExit(Collision collision)
    {
        Debug.Log("OnCollisionExit" + collision.gameObject.name);
    }

    void OnTriggerEnter(Collider theCollider)
    {
        if (EventTriggerEntered != null)
        {
            // GetComponentInParent searches the collider's own object and then its ancestors.
            TTSceneGraphNodeComponent node = theCollider.GetComponentInParent<TTSceneGraphNodeComponent>();
            if (node != null)
            {
                EventTriggerEntered(node.GetID());
                
                
            }
        }
    }

    void OnTriggerExit(Collider theCollider)
    {
        if (EventTriggerExit != null)
        {
            TTSceneGraphNodeComponent node = theCollider.GetComponentInParent<TTSceneGraphNodeComponent>();
            if (node != null)
            {
                EventTriggerExit(node.GetID());
            }
        }
    }

    void OnTriggerStay(Collider theCollider)
    {
        // Stay fires each physics step while overlapping, so it is gated on an active selection.
        if (itsData.GetSelectActive() && EventTriggerStay != null)
        {
            // Only the collider's direct parent is checked, unlike enter and exit.
            GameObject go = theCollider.gameObject.transform.parent.gameObject;
            if (go != null)
            {
                TTSceneGraphNodeComponent node = go.GetComponent<TTSceneGraphNodeComponent>();
                if (node != null)
                {
                    EventTriggerStay(node.GetID());
                }
            }
        }
    }


    public void SetPosition(Vector3 thePosition)
    {
        itsTransform.position = thePosition;
    }

    public void SetScale(Vector3 theScale)
    {
        itsTransform.localScale = theScale;
        
    }

    public float GetScale()
    {
        // Only x is returned; callers use it for both width and height.
        return itsTransform.localScale.x;
    }
}
