/*
 * One segment of a chained body. Each frame it turns its direction toward its parent's direction
 * with a damped spring, places itself one spacing behind the parent, and drives its bone to match.
 * It also compares its height with the ocean surface: entering a band up to two spacings below the
 * surface triggers a splash, sound, camera shake and looping foam particles, and leaving the band
 * stops them. Initialise must run before any update.
 */
using UnityEngine;

public class SerpentNode : MonoBehaviour
{
    [SerializeField] private Transform particleParent;
    [SerializeField] protected float adjustSpeed = 1f;
    [SerializeField] private float dampen = 2f;
    [SerializeField] private ParticleSystem[] loopParticles, oneShotParticles;
    [SerializeField] private GameObject foam;
    [SerializeField] private OneShotData splashSounds;

    private SerpentNode parent;

    private Transform controlBone;
    protected float nodeSpacing = 1;

    private Vector3 velo;


    protected Vector3 direction;
    protected Ocean ocean;

    public Vector3 Direction => direction;

    ParticleSystem.ShapeModule[] loopShapes;

    public void Initialise(Transform bone, float spacing, SerpentNode parent)
    {
        ocean = Ocean.Instance;
        direction = transform.forward;
        controlBone = bone;
        nodeSpacing = spacing;
        this.parent = parent;

        loopShapes = new ParticleSystem.ShapeModule[loopParticles.Length];
        for (int i = 0; i < loopParticles.Length; i++)
        {
            loopShapes[i] = loopParticles[i].shape;
        }
    }

    public virtual void UpdateDirection()
    {
        // Spring step: velo accelerates toward the parent's direction and is damped by dampen, so
        // the direction lags behind and then settles instead of snapping.
        velo += (parent.Direction - direction) * adjustSpeed * Time.deltaTime;
        velo = Vector3.Lerp(velo, Vector3.zero, dampen * Time.deltaTime);

        direction += velo * Time.deltaTime;
        // Kept at unit length so that nodeSpacing is the exact distance to the parent.
        direction.Normalize();

        transform.up = -direction;

        transform.position = parent.transform.position - direction * nodeSpacing;

        UpdateBone();
        UpdateParticles();
    }

    private void UpdateParticles()
    {
        float oceanDif = ocean.GetHeightAtPos(transform.position) - transform.position.y;

        // The first loop particle system stands for the whole group's playing state, so
        // loopParticles needs at least one entry.
        if (loopParticles[0].isPlaying)
        {
            // The band runs from 0 to 2·nodeSpacing below the surface; being above the water or
            // deeper than that stops the effect.
            if (oceanDif < 0 || oceanDif > nodeSpacing * 2)
            {
                foreach (ParticleSystem sys in loopParticles) sys.Stop();
                foam.SetActive(false);
                return;
            }

            // The radius peaks in the middle of the band: with oceanDif = nodeSpacing it is
            // sin(π/2)·spacing = spacing, and it shrinks to 0 at both edges.
            float rad = Mathf.Sin(Mathf.PI * oceanDif / (nodeSpacing * 2)) * nodeSpacing;

            for(int i = 0; i < loopShapes.Length; i++)
            {
                loopShapes[i].radius = rad;
            }

            // The particles sit on the water surface above the node and stay upright however the
            // body turns.
            particleParent.position = transform.position + Vector3.up * oceanDif;
            particleParent.rotation = Quaternion.identity;

            foam.transform.localScale = rad * Vector3.one * 2;
        }
        else
        {
            if(oceanDif > 0 && oceanDif < nodeSpacing * 2)
            {
                // Entering the band fires the one-time splash and starts the loop.
                CameraShake.Instance.AddShake(300, transform.position);
                OneShotAudio audio = AudioPool.Instance.PopOneShot();
                // Parenting the audio to this node carries the sound along with it.
                audio.transform.parent = transform;
                audio.PlayOneShot(splashSounds, transform.position);
                foreach(ParticleSystem sys in loopParticles) sys.Play();
                foreach (ParticleSystem sys in oneShotParticles) sys.Play();
                foam.SetActive(true);

                particleParent.position = transform.position + Vector3.up * oceanDif;
                particleParent.rotation = Quaternion.identity;

                float rad = Mathf.Sin(Mathf.PI * oceanDif / (nodeSpacing * 2)) * nodeSpacing;

                for (int i = 0; i < loopShapes.Length; i++)
                {
                    loopShapes[i].radius = rad;
                }

                foam.transform.localScale = rad * Vector3.one * 2;
                foam.transform.localEulerAngles = new Vector3(-90, 0, 0);
            }
        }
    }

    protected void UpdateBone()
    {
        controlBone.position = transform.position;

        Vector3 normal = -direction;

        if(parent != null)
        {
            // Builds a side axis perpendicular to both this node's axis and the parent bone's
            // right, then flips it to agree with the parent bone's forward so that neighbouring
            // bones don't flip against each other.
            Vector3 parentRight = Vector3.Cross(normal, parent.controlBone.right).normalized;
            parentRight *= Mathf.Sign(Vector3.Dot(parentRight, parent.controlBone.forward));

            controlBone.rotation = Quaternion.LookRotation(parentRight, normal);
        }
        else
        {
            // The head has no parent bone to line up with, so only its up axis is set.
            controlBone.up = normal;
        }
    }
}
