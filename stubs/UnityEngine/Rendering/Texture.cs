// A plain stand-in for Unity's Texture and RenderTexture: sizes, formats and filter modes kept as state,
// with the pool of temporary render textures. No pixels are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum RenderTextureFormat
    {
        Default,
        DefaultHDR,
        ARGBHalf
    }

    public enum RenderTextureReadWrite
    {
        Default,
        Linear
    }

    public class Texture : Object
    {
        public int width { get; set; }

        public int height { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class RenderTexture : Texture
    {
        // Released temporaries, handed out again to a request of the same size and format.
        private static readonly List<RenderTexture> released = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            RenderTexture found = released.Find(t => t.width == width && t.height == height && t.depth == depthBuffer && t.format == format);
            if (found == null)
            {
                return new RenderTexture(width, height, depthBuffer, format, RenderTextureReadWrite.Default);
            }
            released.Remove(found);
            return found;
        }

        public static void ReleaseTemporary(RenderTexture temp) => released.Add(temp);

        // Frees the texture's memory on the GPU, of which there is none here.
        public void Release()
        {
        }
    }
}
