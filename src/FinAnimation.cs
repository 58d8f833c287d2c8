/*
 * Swings a fin about its local X axis with a lagging motion.
 */
using UnityEngine;

public class FinAnimation : MonoBehaviour
{
    [SerializeField] private float amplitude = 45;
    [SerializeField] private float frequency = 1;
    private float phase;
    private Quaternion initRot;
    private Quaternion lastRot;

    private void Start()
    {
        initRot = transform.localRotation;
        // Int overload, so a whole number 0 to 99, which keeps fins with the same settings from
        // swinging in step.
        phase = Random.Range(0, 100);
        lastRot = transform.rotation;
    }

    private void Update()
    {
        // Restoring last frame's world rotation first stops the fin snapping round with its
        // parent, so it trails the body's motion.
        transform.rotation = lastRot;
        transform.localRotation = Quaternion.Slerp(transform.localRotation, initRot * Quaternion.AngleAxis(Mathf.Sin(phase + frequency * Time.time) * amplitude, Vector3.right), Time.deltaTime);
        lastRot = transform.rotation;
    }
}
