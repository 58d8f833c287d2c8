/*
 * Drives the sound-effects mixer's exposed "Volume" parameter: the linear volume asset is
 * converted to decibels whenever it reports a change. While the player is charged, a coroutine
 * eases the mixer toward a shifted level and passes the same blend factor to MusicManager so the
 * music follows. SetCharged(true) restarts the ramp; clearing the flag lets the running coroutine
 * ease back.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    private static AudioManager instance;

    [SerializeField] private AudioMixer sfxMixer;
    [SerializeField] private FloatSO volume;
    [SerializeField] private float volumeDip = -5f;

    private float defaultVolume;
    private bool charged;

    public static AudioManager Instance => instance;

    private void Awake()
    {
        instance = this;
        SetVolume(0f);

        volume.ChangedByAmount += SetVolume;
    }

    private void OnDisable()
    {
        volume.ChangedByAmount -= SetVolume;
    }

    public void SetCharged(bool v)
    {
        charged = v;
        if (charged)
        {
            StopAllCoroutines();
            StartCoroutine(ConstantVolumeDip());
        }
    }

    public void SetVolume(float v)
    {
        // Linear to decibels: a value of 1 gives 0 dB and 0.5 about -6 dB.
        defaultVolume = Mathf.Log10(volume.Value) * 20;
        print(defaultVolume);
        sfxMixer.SetFloat("Volume", defaultVolume);

        sfxMixer.GetFloat("Volume", out float vol);
        print(vol);
    }

    private IEnumerator ConstantVolumeDip()
    {
        float t = 0f;
        // Rises at 1.5 per second, so about 0.67 s to full, then holds while charged and falls at
        // 4 per second once the flag clears; clearing it mid-rise skips straight to the fall from
        // the current t.
        while(t <= 1f && charged)
        {
            t += Time.deltaTime * 1.5f;

            sfxMixer.SetFloat("Volume", Mathf.Lerp(defaultVolume, defaultVolume - volumeDip, t));
            MusicManager.Instance.SetDipLerp(t);
            yield return null;
        }

        while(charged)
        {
            yield return null;
        }

        while(t > 0f && !charged)
        {
            t -= Time.deltaTime * 4f;
            sfxMixer.SetFloat("Volume", Mathf.Lerp(defaultVolume, defaultVolume - volumeDip, t));
            MusicManager.Instance.SetDipLerp(t);

            yield return null;
        }
    }
}
