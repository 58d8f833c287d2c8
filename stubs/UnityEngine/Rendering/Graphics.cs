// A plain stand-in for Unity's Graphics.Blit: nothing is drawn; each blit of the current frame is recorded
// (source, destination, material, pass) so the host can see what the image effects did.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Graphics
    {
        public struct BlitRecord
        {
            public Texture source;
            public RenderTexture destination;
            public Material material;
            public int pass;
        }

        private static readonly List<BlitRecord> blits = new List<BlitRecord>();

        // The blits since the cameras last started rendering (cleared at the start of each frame's rendering).
        public static IReadOnlyList<BlitRecord> frameBlits => blits;

        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, null, -1);

        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest, mat, -1);

        // A pass of -1 means every pass of the material.
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            blits.Add(new BlitRecord { source = source, destination = dest, material = mat, pass = pass });
        }

        internal static void BeginFrame() => blits.Clear();
    }
}
