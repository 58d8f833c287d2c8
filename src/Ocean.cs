using UnityEngine;

/// <summary>
/// CPU copy of the ocean's wave function: a sum of Gerstner waves moving with Time.time. Each wave
/// lifts the water by a sine and pushes it sideways by a cosine, so the water found above a world
/// xz comes from a point beside it; the iteration count refines that point.
/// </summary>
public class Ocean : MonoBehaviour, IOnOriginShift
{
    private static readonly int waveDirectionsID = Shader.PropertyToID("_WaveDirections");
    private static readonly int waveShapesID = Shader.PropertyToID("_WaveShapes");
    private static readonly int waveOriginID = Shader.PropertyToID("_WaveOrigin");

    private static Ocean instance;

    /// <summary>
    /// The defaults make a swell of about 2 units from +z, with shorter waves across it.
    /// </summary>
    [SerializeField]
    private Wave[] waves =
    {
        new Wave(0f, 80f, 1.2f, 11f, 0.8f),
        new Wave(35f, 45f, 0.6f, 8.4f, 0.7f),
        new Wave(-50f, 22f, 0.3f, 5.9f, 0.6f),
        new Wave(80f, 11f, 0.12f, 4.1f, 0.5f)
    };
    /// <summary>
    /// Used by the forms without an iteration count.
    /// </summary>
    [SerializeField, Range(0, 8)] private int defaultIterations = 3;
    /// <summary>
    /// Optional: the ocean shader gets the same waves, so the drawn water matches this one.
    /// </summary>
    [SerializeField] private Material oceanMaterial;

    private Vector3 worldOrigin;

    public static Ocean Instance => instance;

    private void Awake()
    {
        instance = this;
        if (oceanMaterial != null)
        {
            Vector4[] directions = new Vector4[waves.Length];
            Vector4[] shapes = new Vector4[waves.Length];
            for (int i = 0; i < waves.Length; i++)
            {
                directions[i] = new Vector4(waves[i].Direction.x, waves[i].Direction.y, waves[i].Steepness, 0f);
                shapes[i] = new Vector4(waves[i].Wavelength, waves[i].Amplitude, waves[i].Speed, 0f);
            }
            oceanMaterial.SetVectorArray(waveDirectionsID, directions);
            oceanMaterial.SetVectorArray(waveShapesID, shapes);
        }
    }

    private void OnEnable()
    {
        OriginShifting.AddShift(this);
    }

    private void OnDisable()
    {
        OriginShifting.RemoveShift(this);
    }

    public float GetHeightAtPos(Vector3 pos)
    {
        return GetHeightAtPos(pos, defaultIterations);
    }

    /// <summary>
    /// The water surface height above pos.xz. More iterations find the lifted water more exactly:
    /// with the default waves 0 is off by up to 0.3, 2 by 0.002 and 3 by 0.0002.
    /// </summary>
    public float GetHeightAtPos(Vector3 pos, int iterations)
    {
        Vector2 source = FindSource(pos, iterations);
        float height = 0f;
        foreach (Wave wave in waves)
        {
            height += wave.Amplitude * Mathf.Sin(wave.Phase(source));
        }

        return transform.position.y + height;
    }

    public Vector3 GetNormalAtPos(Vector3 pos)
    {
        return GetNormalAtPos(pos, defaultIterations);
    }

    /// <summary>
    /// The surface normal above pos.xz: the cross product of the surface's slopes along x and z,
    /// so it tilts with the same waves the height comes from.
    /// </summary>
    public Vector3 GetNormalAtPos(Vector3 pos, int iterations)
    {
        Vector2 source = FindSource(pos, iterations);
        Vector3 alongX = new Vector3(1f, 0f, 0f);
        Vector3 alongZ = new Vector3(0f, 0f, 1f);
        foreach (Wave wave in waves)
        {
            float phase = wave.Phase(source);
            float ka = wave.Amplitude * 2f * Mathf.PI / wave.Wavelength;
            // Sideways push is steepness * amplitude * cos, so its slope is steepness * ka * sin.
            float push = wave.Steepness * ka * Mathf.Sin(phase);
            float lift = ka * Mathf.Cos(phase);
            Vector2 d = wave.Direction;
            alongX += new Vector3(-push * d.x * d.x, lift * d.x, -push * d.x * d.y);
            alongZ += new Vector3(-push * d.x * d.y, lift * d.y, -push * d.y * d.y);
        }

        return Vector3.Cross(alongZ, alongX).normalized;
    }

    public void OnShift(Vector3 offset, Vector3 worldOrigin)
    {
        // The waves stay put in absolute space, so a shift does not move the water under anything.
        this.worldOrigin = worldOrigin;
        if (oceanMaterial != null)
        {
            oceanMaterial.SetVector(waveOriginID, worldOrigin);
        }
    }

    /// <summary>
    /// The absolute xz whose water ends up above pos: a fixed-point search that starts at pos and
    /// takes back the sideways push found at the current guess.
    /// </summary>
    private Vector2 FindSource(Vector3 pos, int iterations)
    {
        Vector2 target = new Vector2(pos.x + worldOrigin.x, pos.z + worldOrigin.z);
        Vector2 source = target;
        for (int i = 0; i < iterations; i++)
        {
            Vector2 push = Vector2.zero;
            foreach (Wave wave in waves)
            {
                push += wave.Direction * (wave.Steepness * wave.Amplitude * Mathf.Cos(wave.Phase(source)));
            }
            source = target - push;
        }

        return source;
    }

    [System.Serializable]
    private struct Wave
    {
        /// <summary>
        /// Degrees from +z toward +x that the wave travels.
        /// </summary>
        [SerializeField] private float direction;
        [SerializeField] private float wavelength;
        [SerializeField] private float amplitude;
        /// <summary>
        /// Units a second; deep water of wavelength L runs at about sqrt(1.56 L).
        /// </summary>
        [SerializeField] private float speed;
        /// <summary>
        /// Sideways push as a fraction of the amplitude; higher makes sharper crests.
        /// </summary>
        [SerializeField, Range(0, 1)] private float steepness;

        public Wave(float direction, float wavelength, float amplitude, float speed, float steepness)
        {
            this.direction = direction;
            this.wavelength = wavelength;
            this.amplitude = amplitude;
            this.speed = speed;
            this.steepness = steepness;
        }

        public Vector2 Direction => new Vector2(Mathf.Sin(direction * Mathf.Deg2Rad), Mathf.Cos(direction * Mathf.Deg2Rad));
        public float Wavelength => wavelength;
        public float Amplitude => amplitude;
        public float Speed => speed;
        public float Steepness => steepness;

        public float Phase(Vector2 source)
        {
            Vector2 d = Direction;
            return 2f * Mathf.PI / wavelength * (d.x * source.x + d.y * source.y - speed * Time.time);
        }
    }
}
