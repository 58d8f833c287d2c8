/*
 * Renders clouds at a reduced resolution and blends them over the camera image. Start, OnValidate
 * and ChangeGraphics all derive the divisor down as 2 to the power downsamples. OnRenderImage runs
 * pass 0 of clouds into a small HDR target. It then doubles that target's size downsamples times,
 * blurring at each step with the two passes of blur. The result reaches clouds pass 1 through
 * _Clouds, which draws the source into the destination. ChangeGraphics switches the component on
 * or off and rewrites the step distances and downsample count.
 */
using UnityEngine;

[ExecuteInEditMode, ImageEffectAllowedInSceneView, ImageEffectOpaque]
public class CloudsPostProcess : MonoBehaviour, IGraphicsAffected
{
    [SerializeField, Range(0, 5)] private int downsamples = 1;
    [SerializeField] private int stepDistance = 5;
    [SerializeField] private int maxStepDistance = 120;
    [SerializeField] private int sunStepDistance = 60;
    [SerializeField] private int maxSunStepDistance = 60;

    [SerializeField] private Material clouds, blur;

    private Camera cam;
    private int down;

    private void Start()
    {
        cam = GetComponent<Camera>();
        // The OR keeps any depth texture modes the camera already had and adds depth.
        cam.depthTextureMode |= DepthTextureMode.Depth;
        // For example, downsamples 2 gives down 4, and downsamples 0 gives 1, which means full
        // resolution.
        down = Mathf.RoundToInt(Mathf.Pow(2, downsamples));
    }

    private void OnValidate()
    {
        down = Mathf.RoundToInt(Mathf.Pow(2, downsamples));
    }

    private static int camProjInvID = Shader.PropertyToID("_CameraInverseProjection"), cloudsID = Shader.PropertyToID("_Clouds");
    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        clouds.SetMatrix(camProjInvID, cam.projectionMatrix.inverse);

        // The size is the source size divided by down and rounded, so 1920x1080 with down 2 gives
        // 960x540.
        RenderTexture buffer = RenderTexture.GetTemporary(Mathf.RoundToInt((float)source.width / down), Mathf.RoundToInt((float)source.height / down), 0, RenderTextureFormat.DefaultHDR);
        Graphics.Blit(buffer, buffer, clouds, 0);
        buffer.filterMode = FilterMode.Bilinear;
        
        int width = buffer.width;
        int height = buffer.height;
        // Each step doubles the rounded size, so the final size can differ from the source. Width
        // 1366 with down 4 gives 342, then 684, then 1368.
        for (int i = 0; i < downsamples; i++)
        {
            width *= 2;
            height *= 2;

            RenderTexture upscaled = RenderTexture.GetTemporary(width, height, 0, buffer.format);
            Graphics.Blit(buffer, upscaled);
            
            RenderTexture blurred = RenderTexture.GetTemporary(width, height, 0, source.format);
            Graphics.Blit(upscaled, blurred, blur, 0);
            // The blur pass 0 writes into the scratch target and pass 1 writes back into upscaled,
            // so upscaled holds the blurred result.
            Graphics.Blit(blurred, upscaled, blur, 1);

            RenderTexture.ReleaseTemporary(blurred);
            // The smaller buffer is released only after it has been copied up, and the loop
            // continues with the larger texture.
            RenderTexture.ReleaseTemporary(buffer);
            buffer = upscaled;
        }

        clouds.SetTexture(cloudsID, buffer);
        RenderTexture.ReleaseTemporary(buffer);

        Graphics.Blit(source, destination, clouds, 1);
    }

    public void ChangeGraphics(GraphicsSO graphics)
    {
        enabled = graphics.RaytracedClouds;

        // Mathf.Lerp clamps CloudSteps to 0..1. A value of 0 gives maxStepDistance 120, 1 gives
        // stepDistance 5, and 0.5 gives 62.5.
        clouds.SetFloat("_StepDistance", Mathf.Lerp(maxStepDistance, stepDistance, graphics.CloudSteps));
        clouds.SetFloat("_SunStepDistance", Mathf.Lerp(maxSunStepDistance, sunStepDistance, graphics.CloudSteps));
        
        downsamples = graphics.CloudDownsamples;
        // The divisor is recomputed here because OnValidate runs only in the editor.
        down = Mathf.RoundToInt(Mathf.Pow(2, downsamples));
    }
}
