// A plain stand-in for Post Processing v2's PostProcessRenderContext, PropertySheetFactory, PropertySheet
// and the BlitFullscreenTriangle extension: what an effect renders from and to. Nothing is drawn; the
// blit is recorded by Graphics.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessRenderContext
    {
        public RenderTexture source { get; set; }

        public RenderTexture destination { get; set; }

        public CommandBuffer command { get; set; } = new CommandBuffer();

        public PropertySheetFactory propertySheets { get; set; } = new PropertySheetFactory();
    }

    public sealed class PropertySheetFactory
    {
        private readonly Dictionary<Shader, PropertySheet> sheets = new Dictionary<Shader, PropertySheet>();

        // One sheet per shader, made on first ask.
        public PropertySheet Get(Shader shader)
        {
            if (!sheets.TryGetValue(shader, out PropertySheet sheet))
            {
                sheet = new PropertySheet(new Material(shader) { name = shader.name });
                sheets[shader] = sheet;
            }
            return sheet;
        }
    }

    public sealed class PropertySheet
    {
        internal PropertySheet(Material material)
        {
            properties = material;
        }

        // The material the sheet draws with; it keeps the properties set on the sheet.
        public Material properties { get; }
    }

    public static class RuntimeUtilities
    {
        public static void BlitFullscreenTriangle(this CommandBuffer cmd, RenderTexture source, RenderTexture destination, PropertySheet propertySheet, int pass)
        {
            Graphics.Blit(source, destination, propertySheet.properties, pass);
        }
    }
}
