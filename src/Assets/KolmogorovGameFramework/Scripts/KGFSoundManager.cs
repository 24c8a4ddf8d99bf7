// The sound manager of the framework; its audio types sort the pooled audio sources.
public class KGFSoundManager : KGFObject
{
    public enum KGFAudioType
    {
        Sound,
        Music
    }
}
