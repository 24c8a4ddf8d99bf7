using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

// A deck: a named, ordered collection of deck items.
// Saved by TTFileIO with the BinaryFormatter (data.dat in the deck folder); its items are
// saved in their own folders and added again when loading, so they are not part of the deck's data.

[Serializable]
public class TTDeck
{
    public string itsID = "";
    public string itsName = "";
    private int itsOrder;
    private bool itsIsMyDeck;

    [NonSerialized] private List<TTDeckItem> itsDeckItems = new List<TTDeckItem>();
    [NonSerialized] private bool itsSelected;

    [NonSerialized] public Action<TTDeck> ActionSelect;
    [NonSerialized] public Action<TTDeck> ActionDestroy;

    public bool IsMyDeck
    {
        get
        {
            return itsIsMyDeck;
        }
        set
        {
            itsIsMyDeck = value;
        }
    }

    [OnDeserialized]
    private void OnDeserialized(StreamingContext theContext)
    {
        itsDeckItems = new List<TTDeckItem>();
    }

    public string GetName()
    {
        return itsName;
    }

    public void SetName(string theName)
    {
        itsName = theName;
    }

    public int GetOrder()
    {
        return itsOrder;
    }

    public void SetOrder(int theOrder)
    {
        itsOrder = theOrder;
    }

    public List<TTDeckItem> GetDeckItems()
    {
        return itsDeckItems;
    }

    public void SetSelected()
    {
        itsSelected = true;
        if (ActionSelect != null)
        {
            ActionSelect(this);
        }
    }

    public void SetDeselected()
    {
        itsSelected = false;
    }

    public bool GetSelected()
    {
        return itsSelected;
    }

    public void Destroy()
    {
        if (ActionDestroy != null)
        {
            ActionDestroy(this);
        }
    }
}
