/*
 * Launches pooled rocks from a lava point toward a target, leading its motion, with eruption
 * effects. Initialise must supply the rock source and target before EruptRocks is called.
 */
using UnityEngine;

public class Volcano : MonoBehaviour
{
    [SerializeField] private Transform lava;
    [SerializeField] private Vector3 lavaPos;
    [SerializeField] private ParticleGroup onEruption;
    [SerializeField] private OneShotData eruptAudio;
    [SerializeField] private float height = 10f;
    [SerializeField] private float distance = 10f;
    [SerializeField, Range(0, 1)] private float variation = 0.6f;
    [SerializeField] private float minSize = 2.5f;
    [SerializeField] private float maxSize = 6f;
    [SerializeField] private float spread = 15f;
    [SerializeField] private float velocityAmount = 0.1f;
    private OctopusController controller;
    private Rigidbody target;

    public void Initialise(OctopusController controller, Rigidbody target)
    {
        this.controller = controller;
        this.target = target;
    }

    public void EruptRocks(int amount)
    {
        AudioPool.Instance.PopOneShot().PlayOneShot(eruptAudio, transform.position);
        TimeManager.DipTime(0.15f);
        MusicManager.Instance.DipMusic(0.2f);
        CameraShake.Instance.AddShake(1f);
        onEruption.Play();
        // Resets the lava to its serialized local position on each eruption.
        lava.localPosition = lavaPos;
        for (int a = 0; a < amount; a++)
        {
            Transform rock = controller.GetRock();
            // Spawns 10 units above the lava point, scattered within a 6-unit sphere.
            rock.position = transform.TransformPoint(lavaPos) + Vector3.up * 10f + Random.insideUnitSphere * 6f;
            rock.localScale = Vector3.one * Random.Range(minSize, maxSize);
            Vector3 aim = target.position - rock.transform.position;
            aim *= distance;
            aim += target.velocity * velocityAmount;
            // Aim is the offset to the target times distance plus a velocity lead, flattened so
            // height comes only from the upward term.
            aim.y = 0;
            // With variation 0.6 the aim and height factors each fall between 0.4 and 1, and
            // spread adds a random direction of that length.
            rock.GetComponent<RockProjectile>().Throw(Random.onUnitSphere * spread + aim * Random.Range(1 - variation, 1f) + Vector3.up * height * Random.Range(1 - variation, 1f));
        }
    }
}
