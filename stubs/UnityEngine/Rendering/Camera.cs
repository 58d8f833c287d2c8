// A plain stand-in for Unity's Camera: real projection math over the Screen (or target texture) size, and
// each frame the render messages OnPreRender, OnRenderImage and OnPostRender. No pixels are drawn.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }

    public class Camera : Behaviour
    {
        private static RenderTexture screen;

        [SerializeField] private float fov = 60f;
        [SerializeField] private float near = 0.3f;
        [SerializeField] private float far = 1000f;
        [SerializeField] private RenderTexture target;
        [SerializeField] private DepthTextureMode depthMode;
        // The image this camera renders each frame, handed to the first OnRenderImage as its source.
        private RenderTexture frame;

        public float fieldOfView
        {
            get => fov;
            set => fov = value;
        }

        public float nearClipPlane
        {
            get => near;
            set => near = value;
        }

        public float farClipPlane
        {
            get => far;
            set => far = value;
        }

        public RenderTexture targetTexture
        {
            get => target;
            set => target = value;
        }

        public DepthTextureMode depthTextureMode
        {
            get => depthMode;
            set => depthMode = value;
        }

        public int pixelWidth => target != null ? target.width : Screen.width;

        public int pixelHeight => target != null ? target.height : Screen.height;

        public float aspect => (float)pixelWidth / pixelHeight;

        // OpenGL-style perspective, as Unity's: camera space z = -near maps to -1 and z = -far to +1.
        public Matrix4x4 projectionMatrix => Matrix4x4.Perspective(fov, aspect, near, far);

        // World to camera space, which looks down -z (OpenGL's convention, as Unity's); scale is ignored.
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        // x and y run 0..1 from the bottom left of the view; z is the distance in front of the camera,
        // negative behind it.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(c.x, c.y, c.z, 1f);
            return new Vector3((clip.x / clip.w + 1f) * 0.5f, (clip.y / clip.w + 1f) * 0.5f, -c.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);

        // Nothing is drawn, so there is nothing to replace.
        public void SetReplacementShader(Shader shader, string replacementTag)
        {
        }

        // Called by the frame loop after LateUpdate: every enabled camera on an active object renders.
        internal static void RenderAll()
        {
            Graphics.BeginFrame();
            foreach (Component c in EngineLoop.components.ToArray())
            {
                if (c is Camera cam && !cam.destroyed && cam.isActiveAndEnabled)
                {
                    cam.Render();
                }
            }
        }

        private void Render()
        {
            MonoBehaviour[] scripts = GetComponents<MonoBehaviour>();
            Send(scripts, "OnPreRender");

            // Image effects run in component order, [ImageEffectOpaque] ones first; each one's destination
            // is the next one's source, and the last one writes to the target texture or the screen.
            var effects = new List<MonoBehaviour>();
            foreach (bool opaque in new[] { true, false })
            {
                foreach (MonoBehaviour mb in scripts)
                {
                    if (Live(mb) && mb.HasMessage("OnRenderImage") && mb.GetType().IsDefined(typeof(ImageEffectOpaque), true) == opaque)
                    {
                        effects.Add(mb);
                    }
                }
            }
            RenderTexture source = Frame();
            for (int i = 0; i < effects.Count; i++)
            {
                RenderTexture destination = i == effects.Count - 1 ? Output() : RenderTexture.GetTemporary(pixelWidth, pixelHeight, 24, RenderTextureFormat.Default);
                RenderImage(effects[i], source, destination);
                if (source != frame)
                {
                    RenderTexture.ReleaseTemporary(source);
                }
                source = destination;
            }

            Send(scripts, "OnPostRender");
        }

        private static bool Live(MonoBehaviour mb) => !mb.destroyed && mb.started && mb.isActiveAndEnabled;

        private static void Send(MonoBehaviour[] scripts, string message)
        {
            foreach (MonoBehaviour mb in scripts)
            {
                if (Live(mb))
                {
                    mb.Message(message);
                }
            }
        }

        // OnRenderImage takes two arguments, so it is called here rather than through Message.
        private static void RenderImage(MonoBehaviour mb, RenderTexture source, RenderTexture destination)
        {
            MethodInfo m = MonoBehaviour.FindMessage(mb.GetType(), "OnRenderImage");
            m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, new object[] { source, destination }, null);
        }

        private RenderTexture Frame()
        {
            if (frame == null || frame.width != pixelWidth || frame.height != pixelHeight)
            {
                frame = new RenderTexture(pixelWidth, pixelHeight, 24);
            }
            return frame;
        }

        private RenderTexture Output()
        {
            if (target != null)
            {
                return target;
            }
            if (screen == null || screen.width != Screen.width || screen.height != Screen.height)
            {
                screen = new RenderTexture(Screen.width, Screen.height, 24);
            }
            return screen;
        }
    }
}
