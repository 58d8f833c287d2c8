// A plain stand-in for Unity's Time, kept by the frame loop.
namespace UnityEngine
{
    public static class Time
    {
        private static float scaledDelta;

        internal static bool inFixedStep;
        internal static float frameTime;
        internal static float fixedTime;

        public static float time => inFixedStep ? fixedTime : frameTime;

        public static float deltaTime => inFixedStep ? fixedDeltaTime : scaledDelta;

        public static float unscaledDeltaTime { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // The frame's delta is not capped in this stub, unlike Unity, which limits deltaTime
            // to Time.maximumDeltaTime.
            scaledDelta = dt * timeScale;
            frameTime += scaledDelta;
        }

        internal static void Reset()
        {
            frameCount = 0;
            unscaledDeltaTime = 0f;
            unscaledTime = 0f;
            scaledDelta = 0f;
            frameTime = 0f;
            fixedTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }
}
