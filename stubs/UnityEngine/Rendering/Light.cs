// A plain stand-in for Unity's Light and Flare: intensity, colour, range and lens flare kept as state.
namespace UnityEngine
{
    public sealed class Flare : Object
    {
    }

    public class Light : Behaviour
    {
        [SerializeField] private float lightIntensity = 1f;
        [SerializeField] private Color lightColor = Color.white;
        [SerializeField] private float lightRange = 10f;
        [SerializeField] private Flare lightFlare;

        public float intensity
        {
            get => lightIntensity;
            set => lightIntensity = value;
        }

        public Color color
        {
            get => lightColor;
            set => lightColor = value;
        }

        public float range
        {
            get => lightRange;
            set => lightRange = value;
        }

        public Flare flare
        {
            get => lightFlare;
            set => lightFlare = value;
        }
    }
}
