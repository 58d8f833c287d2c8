/*
 * Shakes the camera with Perlin noise around a fixed local offset, using a strength kept between 0
 * and 1 that decays linearly. Other code reaches the most recently awakened instance through
 * Instance and adds shake. Strength is squared before use, so small amounts shake far less than
 * large ones.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    [SerializeField] private float dampen = 1;
    [SerializeField] private float frequency = 500;
    [SerializeField] private float translational = 0.2f;
    [SerializeField] private float rotational = 0.5f;
    [Space]
    [SerializeField] private Vector3 offset = Vector3.up;

    private static CameraShake instance;
    private float shakeAmount;

    public static CameraShake Instance => instance;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        // With dampen 1, full shake fades to zero in one second.
        shakeAmount = Mathf.MoveTowards(shakeAmount, 0, Time.deltaTime * dampen);
        // Squaring means a strength of 0.5 gives a quarter of the full displacement.
        float shake2 = shakeAmount * shakeAmount;
        // Each channel samples noise at a different fixed x so the axes move independently;
        // subtracting 0.5 centres them on zero.
        transform.localPosition = offset + new Vector3(Mathf.PerlinNoise(0, Time.time * frequency) - 0.5f, Mathf.PerlinNoise(12.25f, Time.time * frequency) - 0.5f, 0) * shake2 * translational;

        transform.localEulerAngles = new Vector3(
            Mathf.PerlinNoise(-25.2f, Time.time * frequency) - 0.5f,
            Mathf.PerlinNoise(112.25f, Time.time * frequency) - 0.5f,
            Mathf.PerlinNoise(172.1f, Time.time * frequency) - 0.5f)
            * shake2 * rotational;
    }

    public void AddShake(float amount)
    {
        shakeAmount = Mathf.Clamp01(shakeAmount + amount);
    }

    public void AddShake(float amount, Vector3 pos)
    {
        // Dividing by squared distance, floored at 1, weakens distant events: 0.5 at 10 units adds
        // 0.005, and within 1 unit the full amount applies.
        shakeAmount = Mathf.Clamp01(shakeAmount + amount / Mathf.Max(1, (pos - transform.position).sqrMagnitude));
    }
}
