// Converts decks saved in an older deck format into the current one.
// TTFileIO starts it when no My Deck exists yet. This build is the first to save decks,
// so there is no older format to read: nothing is converted and TTFileIO goes on to create My Deck.

public class TTDeckConverter : KGFObject
{
    public void StartConversion()
    {
    }
}
