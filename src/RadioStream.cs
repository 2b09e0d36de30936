/*
 * Plays an internet audio stream through an AudioSource: assigning url restarts the download and
 * attaches a streaming clip, and each frame the clip is replayed whenever the source has gone
 * quiet and the clip is ready.
 */
using UnityEngine;

public class RadioStream : MonoBehaviour
{
    public AudioSource source;
    private string mUrl = "http://ai-radio.org:8000/128.mp3";
    private WWW mLoader = null;

    public string url
    {
        get { return mUrl; }
        // Stops playback and disposes the previous download before starting a new one; without a
        // source only the address is stored.
        set
        {
            Debug.Log("++++");
            mUrl = value;
            if (source != null)
            {
                Debug.Log("++++ source found");
                source.Stop();
                source.clip = null;
                if (mLoader != null) mLoader.Dispose();
                mLoader = new WWW(mUrl);
                source.clip = mLoader.GetAudioClip(false, true);
                Debug.Log("+++ clip " + source.clip.loadState.ToString());
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        // Uses a configured source, then one on this object, then adds one; assigning url to
        // itself then starts the first download.
        if (source == null) source = GetComponent<AudioSource>();
        if (source == null) source = gameObject.AddComponent<AudioSource>();
        url = mUrl;
    }

    // The stream's download ends with the component.
    void OnDestroy()
    {
        if (mLoader != null) mLoader.Dispose();
    }

    // Update is called once per frame
    void Update()
    {

        // Fetches the streaming clip again while nothing plays and starts it with PlayOneShot once
        // it reports ready to play.
        if (source != null && !source.isPlaying)
        {
            AudioClip audio_clip = mLoader.GetAudioClip(false, true);
            Debug.Log("+++ clip " + audio_clip.loadState.ToString());
            if (audio_clip.isReadyToPlay) source.PlayOneShot(audio_clip);
        }
    }
}
