using System;
using System.Runtime.Serialization;
using UnityEngine;


/// <summary>
/// Delete command for one or more nodes. The first id in itsNodeIDs also becomes the command's node
/// id.
/// </summary>
[Serializable]
public class TTDrawCommandNodeDelete : TTDrawCommandBase
{
    public bool itsRecursive;	// if recursive, this creates a dependency between this instruction and all the incremental commands prior to it

    // we need to use the list of node ids for deletion of SRF simulation ids, but traditional NodeIDs continue for aNodeID 
    // and all other DrawCommand compatibility
    public System.Collections.Generic.List<Guid> itsNodeIDs = new System.Collections.Generic.List<Guid>();

    /// <summary>
    /// Parameterless constructor used by Decode, which fills the command through Init.
    /// </summary>
    public TTDrawCommandNodeDelete ()
    {
       
    }

    /// <summary>
    /// theNodeIDs must be non-null and non-empty. Index 0 throws on an empty list. The list is kept
    /// by reference and not copied.
    /// </summary>
    public void Init(System.Collections.Generic.List<Guid> theNodeIDs, bool theRecursive)
    {
        SetNodeID(theNodeIDs[0]);
        itsNodeIDs = theNodeIDs;
        itsType = eDrawCommandType.eTTDrawCommandNodeDelete;
        itsRecursive = theRecursive;
    }

    // network serialisation
    public override byte[] GetBytes(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        // get the base commands data first
        DataConverter aConverter = theConverter;
        // The base fields go first into the shared converter, ahead of the id list.
        base.GetBytes(theConverter, theConvertForNetwork);
		
		// The count goes first, then every id as ShortGuid text in both modes. Decode reads the
		// ids with ShortGuid.Decode in both modes too.
		aConverter.Add(itsNodeIDs.Count);
        foreach (Guid aEachSimID in itsNodeIDs)
        {
            String aString = ShortGuid.Encode(aEachSimID);
            aConverter.Add(aString);
        }
		
        // add our params
        aConverter.Add(itsRecursive);

        return aConverter.GetBytes();
    }

    // de-serialising
    public static TTDrawCommandNodeDelete Decode(DataConverter theConverter, bool theConvertForNetwork = true)
    {
        DataConverter aConverter = theConverter;
		System.Collections.Generic.List<Guid> aSimIDs = new System.Collections.Generic.List<Guid>();
        // The control byte is only present on the network path. Skipping it keeps the following
        // reads aligned.
        if (theConvertForNetwork)
            aConverter.ReadByte();    // control byte

        // convert the strings back into guids
        string aNodeIDGuidString = aConverter.ReadString();

        // The node id is read before the list. It is ShortGuid text on the network path and plain
        // Guid text otherwise.
        Guid aNodeIDGuid = new Guid();
        if (theConvertForNetwork)
            aNodeIDGuid = ShortGuid.Decode(aNodeIDGuidString);
        else
            aNodeIDGuid = new Guid(aNodeIDGuidString);
		
		// A count of 0 or below leaves aSimIDs empty, and Init then throws when it reads index 0.
		int aCount = aConverter.ReadInt();
        for(int aIndex = 0; aIndex < aCount; aIndex++)
        {
            Guid aGuid = ShortGuid.Decode(aConverter.ReadString());
            aSimIDs.Add(aGuid);
        }
		

        // get recursive flag
        bool aRecursive = aConverter.ReadBool();

        // build it
        TTDrawCommandNodeDelete aCmd = new TTDrawCommandNodeDelete();

        // add the command type
        aCmd.itsType = eDrawCommandType.eTTDrawCommandNodeDelete;
        // Init below replaces this node id with the first id in aSimIDs.
        aCmd.SetNodeID(aNodeIDGuid);
		
        aCmd.Init(aSimIDs, aRecursive);
        return aCmd;
    }
	#region Serialisation Methods
    /// <summary>
    /// Ids are stored under "itsCount" plus the keys "0", "1", …; for example, three ids use "0",
    /// "1" and "2". The constructor must read exactly these keys.
    /// </summary>
    protected override void GetObjectDataInternal(SerializationInfo info, StreamingContext context) 
	{
        base.GetObjectDataInternal(info, context);
		
		// need to save the number of srfsimids
		info.AddValue("itsCount", itsNodeIDs.Count);
		// iterate across all the string ids
        int aCount = 0;
		foreach (Guid aEachSimID in itsNodeIDs)
        {
			// add string version of the id
			info.AddValue(aCount.ToString() ?? "", aEachSimID.ToString());
			aCount++;
        }
		
		// add our extra values
		info.AddValue("itsRecursive", itsRecursive);
    }
	
	public TTDrawCommandNodeDelete(SerializationInfo info, StreamingContext context): base() 
	{
		System.Collections.Generic.List<Guid> aSimIDs = new System.Collections.Generic.List<Guid>();
        // SerializationConstructor restores the base fields before the id list is read.
        SerializationConstructor(info, context);
		
		// now the other params
		int aCount = (int)info.GetValue("itsCount", typeof(int));
		// iterate across all the ids
        for(int aIndex = 0; aIndex < aCount; aIndex++)
        {
			// The key is the plain index, matching GetObjectDataInternal.
			string aString = (string)info.GetValue(aIndex.ToString() ?? "", typeof(string));
			Guid aGuid = new Guid(aString);
			aSimIDs.Add(aGuid);
        }

        bool aRecursive = (bool)info.GetValue("itsRecursive", typeof(bool));

        // A stored count of 0 leaves the list empty, and Init then throws when it reads index 0.
        Init(aSimIDs, aRecursive);
	}
	#endregion
}
