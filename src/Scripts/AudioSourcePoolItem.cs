/*
 * Wraps one AudioSource for reuse. Awake makes sure the component exists, and Play, Stop and Pause
 * use iTween volume fades for looping clips but act at once for one-shot clips. itsID marks the
 * item as taken until Stop, Reset or the end of a non-looping clip clears it. Every fade step goes
 * through VolumeUpdate, which scales by itsMaxVolume.
 */
using UnityEngine;

public class AudioSourcePoolItem : MonoBehaviour
{
    public KGFSoundManager.KGFAudioType itsType;
    private float itsMaxVolume = 1f;
    /// <summary>
    /// Seconds used for the fade-in on Play and the fade-out on Stop or Pause; only looping clips
    /// fade.
    /// </summary>
    private float itsFadeTime = 0.5f;
    public string itsID = "";

	void Awake()
    {
        Init();
	}

    public void Init()
    {
        if (GetComponent<AudioSource>() == null)
        {
            AudioSource aAudioSource = gameObject.AddComponent<AudioSource>();
            aAudioSource.playOnAwake = false;
        }
    }

    public void Play()
    {
        Play(GetComponent<AudioSource>().clip, GetComponent<AudioSource>().loop);
    }

    public void Play(AudioClip theClip, bool theLoop)
    {
        if (GetComponent<AudioSource>().clip != theClip)
        {
            GetComponent<AudioSource>().clip = theClip;
        }

        if (GetComponent<AudioSource>().loop != theLoop)
        {
            GetComponent<AudioSource>().loop = theLoop;
        }

        GetComponent<AudioSource>().volume = 0f;

        // Cancels a fade still running from an earlier Stop or Pause, whose oncomplete would
        // otherwise stop or pause the clip just started.
        iTween.Stop(gameObject);
        if (theLoop)
        {
            // iTween calls VolumeUpdate by name with values from 0 to 1, so the volume rises to
            // itsMaxVolume over itsFadeTime.
            iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1, "time", itsFadeTime, "onupdate", "VolumeUpdate"));
        }
        else
        {
            VolumeUpdate(1f);
        }

        KGFDebug.LogInfo("Play(ClipName: " + theClip.name + "/loop: " + theLoop + ")", "KGFSoundManager");

        GetComponent<AudioSource>().Play();
    }

    public void Stop()
    {
        // Cleared at once, before any fade ends, so the item counts as free while a looping clip
        // is still fading out.
        itsID = "";
        iTween.Stop(gameObject);
        if (GetComponent<AudioSource>().loop)
        {
            iTween.ValueTo(gameObject, iTween.Hash("from", 1, "to", 0, "time", itsFadeTime, "onupdate", "VolumeUpdate", "oncomplete", "OnStopped"));
        }
        else
        {
            OnStopped();
        }
    }

    public void Pause()
    {
        iTween.Stop(gameObject);
        if (GetComponent<AudioSource>().loop)
        {
            iTween.ValueTo(gameObject, iTween.Hash("from", 1, "to", 0, "time", itsFadeTime, "onupdate", "VolumeUpdate", "oncomplete", "OnPaused"));
        }
        else
        {
            OnPaused();
        }
    }

    public bool IsPlaying()
    {
        return GetComponent<AudioSource>().isPlaying;
    }

    private void OnStopped()
    {
        GetComponent<AudioSource>().Stop();
    }

    private void OnPaused()
    {
        GetComponent<AudioSource>().Pause();
    }

    private void VolumeUpdate(float theVolume)
    {
        GetComponent<AudioSource>().volume = theVolume * itsMaxVolume;
    }

    public void SetMaxVolume(float theVolume)
    {
        itsMaxVolume = theVolume;
        GetComponent<AudioSource>().volume = theVolume * itsMaxVolume;
    }

    public void Reset()
    {
        itsID = "";
        GetComponent<AudioSource>().Stop();
        GetComponent<AudioSource>().clip = null;
    }

    void Update()
    {
        // Frees the item once a one-shot clip has finished; looping clips keep their ID until Stop
        // or Reset.
        if (!IsPlaying() && !GetComponent<AudioSource>().loop)
        {
            itsID = "";
        }
    }

}
