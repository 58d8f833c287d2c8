// A plain stand-in for Post Processing v2's PostProcessEffectRenderer: an effect's Render, called with a
// PostProcessRenderContext the host builds.
namespace UnityEngine.Rendering.PostProcessing
{
    public abstract class PostProcessEffectRenderer
    {
        public abstract void Render(PostProcessRenderContext context);
    }

    public abstract class PostProcessEffectRenderer<T> : PostProcessEffectRenderer where T : PostProcessEffectSettings
    {
        public T settings { get; set; }
    }
}
