using UnityEngine;

/// <summary>
/// Singleton that plays the boss songs. Each bar of the song raises CurrentSong.OnBeat, counted
/// from 0 at the start of the song. NextSegment moves the song on at the next bar, so the music
/// and the beat stay in step.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class MusicManager : MonoBehaviour
{
    [SerializeField] private CurrentSong currentSong;
    [SerializeField, Range(0, 1)] private float volume = 1f;
    /// <summary>
    /// Volume fraction at the bottom of a dip, and at full harpoon charge.
    /// </summary>
    [SerializeField, Range(0, 1)] private float dippedVolume = 0.2f;
    [SerializeField, Range(0, 1)] private float chargedVolume = 0.5f;
    [SerializeField] private float fadeOutTime = 2f;

    private static MusicManager instance;
    private AudioSource source;
    private DynamicSong song;
    private int segment;
    private int targetSegment;
    private int bar;
    private int barInClip;
    private float dip;
    private float dipLerp;
    private float fade;

    public static MusicManager Instance => instance;

    private void Awake()
    {
        instance = this;
        source = GetComponent<AudioSource>();
        source.loop = true;
    }

    private void Update()
    {
        if (song != null)
        {
            // Read from the playing clip rather than counted by frame time, so slowed game time
            // does not pull the beat away from the music.
            int clipBar = (int)(source.time / song.BarLength);
            // A looping clip wraps back to bar 0, which also starts a new bar.
            if (clipBar != barInClip)
            {
                if (targetSegment != segment)
                {
                    PlaySegment(targetSegment);
                    clipBar = 0;
                }

                barInClip = clipBar;
                currentSong.Beat(bar++);
            }
        }
        else if (fade > 0f)
        {
            fade = Mathf.MoveTowards(fade, 0f, Time.unscaledDeltaTime / fadeOutTime);
            if (fade == 0f)
            {
                source.Stop();
            }
        }

        dip = Mathf.Max(0f, dip - Time.unscaledDeltaTime);
        // A dip holds the music fully down until its last second, then lets it back up over that
        // second, e.g. 3 stays down for 2 s, while 0.25 starts a quarter of the way down.
        source.volume = volume * fade * Mathf.Lerp(1f, dippedVolume, dip) * Mathf.Lerp(1f, chargedVolume, dipLerp);
    }

    /// <summary>
    /// amount is the dip's length in seconds. Dips do not add up; the longer one wins.
    /// </summary>
    public void DipMusic(float amount)
    {
        dip = Mathf.Max(dip, amount);
    }

    /// <summary>
    /// t runs 0..1 with the harpoon charge, lowering the music towards chargedVolume.
    /// </summary>
    public void SetDipLerp(float t)
    {
        dipLerp = t;
    }

    /// <summary>
    /// Starts the song from its first segment. The song already playing is not restarted.
    /// </summary>
    public void SetDynamicSong(DynamicSong song)
    {
        if (song == this.song)
        {
            return;
        }

        this.song = song;
        bar = 0;
        fade = 1f;
        PlaySegment(0);
        // Makes the first Update raise bar 0.
        barInClip = -1;
    }

    /// <summary>
    /// The song fades out over fadeOutTime and no more beats are raised.
    /// </summary>
    public void StopDynamicSong()
    {
        song = null;
    }

    /// <summary>
    /// Past the last segment the song keeps looping its last one.
    /// </summary>
    public void NextSegment()
    {
        if (song != null)
        {
            targetSegment = Mathf.Clamp(targetSegment + 1, 0, song.SegmentCount - 1);
        }
    }

    private void PlaySegment(int index)
    {
        segment = index;
        targetSegment = index;
        source.clip = song.GetSegment(index);
        source.Play();
    }
}
