/*
 * Radar control: each use advances the radar, plays a click with randomised pitch and volume, and
 * reports the tutorial step done. A coroutine pings while the object is active. EMP hits swap the
 * shared material until recovery restores the one captured at Start.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class RadarInteraction : MonoBehaviour, IUseInteractable, IEMP, ITutorialFinish
{
    [SerializeField] private Radar radar;
    [SerializeField] private AudioSource clickSource;
    [SerializeField] private AudioClip click;

    [SerializeField] private MeshRenderer meshRenderer;
    [SerializeField] private Material empMaterial;

    [Space]
    [SerializeField] private OneShotData radarPing;
    [SerializeField] private Transform playerCamera;
    [SerializeField] private float frequency = 1f;

    private Material radarMaterial;

    private Action finish;

    private void Start()
    {
        // Captured before any EMP swap so EMPRecover can restore it.
        radarMaterial = meshRenderer.sharedMaterial;
        StartCoroutine(Ping());
    }

    public void Use(PlayerUseInteraction interaction, out bool focus)
    {
        radar.Increment();
        focus = false;
        
        clickSource.pitch = Random.Range(0.8f, 1.05f);
        clickSource.PlayOneShot(click, Random.Range(0.5f, 1f));
        
        finish?.Invoke();
    }

    private IEnumerator Ping()
    {
        while(isActiveAndEnabled)
        {
            OneShotAudio remote = AudioPool.Instance.PopOneShot();
            remote.transform.position = transform.position;
            remote.transform.parent = transform;
            
            // The last argument is 5 times the cosine between the camera's view and the direction
            // to the radar, minus 4: looking straight at it gives 1, side-on -4, directly away -9.
            remote.PlayOneShot(radarPing, transform.position, 5f * Vector3.Dot(playerCamera.forward, (transform.position - playerCamera.position).normalized) - 4f);

            yield return new WaitForSeconds(frequency);
        }
    }

    public void UnFocus(PlayerUseInteraction interaction)
    {
    }

    public void EMPHit()
    {
        meshRenderer.sharedMaterial = empMaterial;
    }

    public void EMPRecover()
    {
        meshRenderer.sharedMaterial = radarMaterial;
    }

    public Action OnFinishAction { get => finish; set => finish = value; }
}
