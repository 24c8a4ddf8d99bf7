using System;
using UnityEngine;

// The base of a framework module: its version and the texts and checks the module shows.
public abstract class KGFModule : KGFObject, KGFIValidator
{
    private Version itsVersion;
    private Version itsMinimumCoreVersion;

    public KGFModule(Version theVersion, Version theMinimumCoreVersion)
    {
        itsVersion = theVersion;
        itsMinimumCoreVersion = theMinimumCoreVersion;
    }

    public abstract string GetName();

    public abstract Texture2D GetIcon();

    public abstract string GetDocumentationPath();

    public abstract string GetForumPath();

    public abstract KGFMessageList Validate();
}
