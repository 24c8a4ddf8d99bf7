using System;
using UnityEngine;

// A deck item: a saved node (its draw commands in commands.dat, its preview in preview.png).
// Saved by TTFileIO with the BinaryFormatter (data.dat in the item folder): the texture, the deck
// and the delegates are set again when loading, so they are not part of the item's data.

[Serializable]
public class TTDeckItem
{
    // version of the deck item format written by this build
    public static int itsSerializerVersion = 1;

    public string itsID = "";
    public Guid itsRootCommandID;
    private int itsOrder;
    private bool itsIsMain;
    private int itsVersion;

    [NonSerialized] private TTDeck itsDeck;
    [NonSerialized] private Texture2D itsTexture;

    [NonSerialized] public Action<TTDeckItem, TTDeck> ActionDestroy;
    [NonSerialized] public Action<TTDeckItem, Vector2, TTDataStore.eLoadType> ActionSelect;
    [NonSerialized] public Action<TTDeckItem> ActionSetMain;

    public TTDeck GetDeck()
    {
        return itsDeck;
    }

    public void SetDeck(TTDeck theDeck)
    {
        itsDeck = theDeck;
    }

    public int GetOrder()
    {
        return itsOrder;
    }

    public void SetOrder(int theOrder)
    {
        itsOrder = theOrder;
    }

    public Texture2D GetTexture()
    {
        return itsTexture;
    }

    public void SetTexture(Texture2D theTexture)
    {
        itsTexture = theTexture;
    }

    public bool GetIsMain()
    {
        return itsIsMain;
    }

    /// <summary>
    /// Marks this item as the main item of its deck (or not). Becoming main is reported
    /// through ActionSetMain, so that the other items of the deck lose the mark.
    /// </summary>
    public void SetMain(bool theIsMain)
    {
        itsIsMain = theIsMain;
        if (theIsMain && ActionSetMain != null)
        {
            ActionSetMain(this);
        }
    }

    public int GetVersion()
    {
        return itsVersion;
    }

    public void SetVersion(int theVersion)
    {
        itsVersion = theVersion;
    }

    /// <summary>
    /// Load this item into the workspace at the given position.
    /// </summary>
    public void Select(Vector2 thePosition, TTDataStore.eLoadType theLoadType)
    {
        if (ActionSelect != null)
        {
            ActionSelect(this, thePosition, theLoadType);
        }
    }

    public void Destroy()
    {
        if (ActionDestroy != null)
        {
            ActionDestroy(this, itsDeck);
        }
    }
}
