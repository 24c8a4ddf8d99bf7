/*
 * Drag-selects layer cards by depth. Each root node that has a card gets a card top, computed from
 * its animated depth converted to card position plus a quarter of the card height. When that top
 * lies within the pointer range, the node's whole tree is selected, otherwise it is deselected.
 * Changes are applied only when a root's current selection differs from the wanted state, and each
 * deselection sends the active nodes over the network.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TTGuiSelectionLayerArea : TTGuiSelection
{
	#region FIELDS
	//
	//FIELDS
	//
	private TTSceneGraph itsSceneGraph;
	private TTDataStoreNodeDepthManager itsDataStoreDepthManager;
	private TTGuiLayerArea itsLayerArea;
	private TTNetworkClient itsNetworkClient;
	#endregion

	#region PUBLIC_METHODS
	//
	//PUBLIC
	//
	public override void Start()
	{
		base.Start();
		itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
		itsDataStoreDepthManager = KGFAccessor.GetObject<TTDataStoreNodeDepthManager>();
		itsLayerArea = KGFAccessor.GetObject<TTGuiLayerArea>();
		itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
	}

	protected override void UpdateSelection(float theDepth1, float theDepth2)
	{
		// Depths are negative, so the smaller value is the deeper end of the range.
		float aPointerDepthMax = Mathf.Min(theDepth1, theDepth2);//works since we are working with negative depth values
		float aPointerDepthMin = Mathf.Max(theDepth1, theDepth2);

		List<TTSceneGraphNode> aTTRootNodes = itsSceneGraph.GetSceneGraphRootNodes();
		// sin(pi/6)/2 equals 0.25, so a card 200 high adds 50.
		float aCardDepthShift = Mathf.Sin((float)Math.PI/6f) / 2f;

		foreach (TTSceneGraphNode aRootNode in aTTRootNodes)
		{
			if (itsLayerArea.GetLayerCardByNode(aRootNode) == null)
			{
				continue;
			}
			Guid aRootNodeID = aRootNode.GetID();
			float aRootNodeDepth = itsDataStoreDepthManager.GetNodeDepthModyfiedByAnimations(aRootNodeID);
			float aRootNodeCardPosition = itsLayerArea.ConvertToCardDepth(aRootNodeDepth);
			float aRootNodeCardHeight = itsLayerArea.GetLayerCardByNode(aRootNode).gameObject.GetComponent<RectTransform>().sizeDelta.y * aCardDepthShift;
			float aRootNodeCardMax = aRootNodeCardPosition + aRootNodeCardHeight;
			// An inclusive range check. Example: a card at -300 with a 200 height has its top at
			// -250, which is selected for the range -400 to -100.
			bool aSelectInArea = (aRootNodeCardMax >= aPointerDepthMax && aRootNodeCardMax <= aPointerDepthMin);
			// Acting only on a mismatch avoids rewriting the whole tree on every drag step.
			if (itsSceneGraph.GetSceneGraphNodesSelected().Contains(aRootNode) != aSelectInArea)
			{
				List<TTSceneGraphNode> aTTNodeTree = new List<TTSceneGraphNode>();
				itsSceneGraph.GetNodeTree(aRootNode, ref aTTNodeTree);
				//for recorded nodes
				foreach (TTSceneGraphNode aTTNodeTreeNode in aTTNodeTree)
				{
					bool aNodeTreeNodeIsViewport = aTTNodeTreeNode as TTSceneGraphViewport != null;
					// Viewport nodes in the tree change selection only when the pro build and the
					// EnableViewports setting are both on. Other nodes always change.
					bool aEnableViewportsIsActive = (TTGlobals.GetIsPro() == true)&&(TTGlobals.GetSetting(TTSetting.EnableViewports) == true);
					if ((aNodeTreeNodeIsViewport == false) || (aEnableViewportsIsActive == true))
					{
						itsSceneGraph.SetNodeSelected(aTTNodeTreeNode, aSelectInArea);
					}
				}
				//notify others if a node gets deselected
				if (aSelectInArea == false)
				{
					// just use current active nodes. doesnt contain recorded node but deselecting should always lead to a previous change
					itsNetworkClient.SendNodesLockActive(itsSceneGraph.GetSceneGraphNodesActive());
				}
			}
		}

	}
	#endregion

	#region PRIVATE_METHODS
	//
	//PRIVATE
	//
	#endregion
}
