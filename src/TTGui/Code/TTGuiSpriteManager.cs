/*
 * Holds sprites assigned in the Inspector and hands them out through getter methods, so other code
 * can fetch shared icons from one object. Each getter returns its field as it is, so an unassigned
 * sprite comes back as null.
 */
using UnityEngine;

public class TTGuiSpriteManager : KGFObject
{
    public Sprite   itsSpriteDeck;
    public Sprite   itsSpriteWlan;
    public Sprite   itsSpritePerson;
    public Sprite   itsSpriteTrash;

    public Sprite   itsSpritePro;
    public Sprite   itsSpriteMessage;
    public Sprite   itsSpriteCheckmark;
    public Sprite   itsSpriteFullscreen;

    public Sprite   GetSpritePro()
    {
        return itsSpritePro;
    }

    public Sprite   GetSpriteDeck()
    {
        return itsSpriteDeck;
    }

    public Sprite   GetSpriteWlan()
    {
        return itsSpriteWlan;
    }

    public Sprite   GetSpritePerson()
    {
        return itsSpritePerson;
    }

    public Sprite   GetSpriteTrash()
    {
        return itsSpriteTrash;
    }
    
    public Sprite   GetSpriteMessage()
    {
        return itsSpriteMessage;
    }

    public Sprite   GetSpriteFullscreen()
    {
        return itsSpriteFullscreen;
    }
}
