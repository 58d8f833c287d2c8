/*
 * Draws the source to the destination as one full-screen triangle, using pass 0 of the
 * PostProcessing/OneBit shader, which is looked up on each render.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public sealed class OneBitRenderer : PostProcessEffectRenderer<OneBit>
{
    public override void Render(PostProcessRenderContext context)
    {
        var sheet = context.propertySheets.Get(Shader.Find("PostProcessing/OneBit"));
        context.command.BlitFullscreenTriangle(context.source, context.destination, sheet, 0);
    }
}
