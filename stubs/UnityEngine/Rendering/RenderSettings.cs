// A plain stand-in for Unity's RenderSettings: the scene's fog, kept as state.
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static bool fog { get; set; }

        public static float fogDensity { get; set; } = 0.01f;

        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
    }
}
