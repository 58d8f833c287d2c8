/*
 * Draws light shafts from the sun. OnRenderImage copies the source into an HDR buffer and halves
 * its size downsampling times. It runs pass 0 of rayMaterial on the small copy, using the sun's
 * screen position. It then doubles the size back up, applying the two-pass blur at each step. The
 * result is given to pass 1 as _Light, and pass 1 draws the source into the destination.
 * ChangeGraphics switches the effect and sets the downsampling and the step count.
 */
using UnityEngine;

[ExecuteInEditMode, ImageEffectAllowedInSceneView, ImageEffectOpaque]
public class GodRays : MonoBehaviour, IGraphicsAffected
{
    [SerializeField] private Light sun;
    [SerializeField] private Material rayMaterial;
    [SerializeField] private int downsampling = 1;
    [SerializeField] private float steps = 100;
    [SerializeField] private Material blur;
    private Camera cam;
    private void Start()
    {
        cam = GetComponent<Camera>();
        cam.depthTextureMode |= DepthTextureMode.Depth;
    }

    private int sunPositionID = Shader.PropertyToID("_SunPosition");
    private int lightID = Shader.PropertyToID("_Light");
    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Start may not have run yet when an image is first rendered in the editor, so the camera
        // is fetched here if it is missing.
        if (cam == null)
        {
            cam = GetComponent<Camera>();
        }

        int wid = source.width;
        int hei = source.height;
        RenderTexture buffer = RenderTexture.GetTemporary(wid, hei, source.depth, RenderTextureFormat.DefaultHDR);
        buffer.filterMode = FilterMode.Bilinear;
        Graphics.Blit(source, buffer);

        for (int i = 0; i < downsampling; i++)
        {
            // Integer halving truncates, so 1080 becomes 540 and then 270, and 1081 also becomes
            // 540. After doubling back, the size can therefore be short of the source size.
            wid        /=  2;
            hei        /=  2;
            RenderTexture downsample = RenderTexture.GetTemporary(wid, hei, source.depth, RenderTextureFormat.DefaultHDR);
            Graphics.Blit(buffer, downsample);
            RenderTexture.ReleaseTemporary(buffer);
            buffer = downsample;
        }

        // This samples a point one unit from the camera in the direction opposite the sun's
        // forward. It is the screen position toward the sun, in viewport coordinates that run 0..1
        // across the screen.
        Vector3 pos = cam.WorldToViewportPoint(transform.position - sun.transform.forward);
        // z is replaced by how directly the camera faces the sun. It is 1 when the camera looks
        // straight at the sun, and it clamps to 0 when the camera faces sideways or away.
        pos.z = Mathf.Clamp01(Vector3.Dot(cam.transform.forward, -sun.transform.forward));
        rayMaterial.SetVector(sunPositionID, pos);

        // The ray pass reads the small buffer into a fresh one of the same size, which replaces it.
        RenderTexture rays = RenderTexture.GetTemporary(wid, hei, source.depth, RenderTextureFormat.DefaultHDR);
        Graphics.Blit(buffer, rays, rayMaterial, 0);
        RenderTexture.ReleaseTemporary(buffer);
        buffer = rays;

        for (int i = 0; i < downsampling; i++)
        {
            wid *= 2;
            hei *= 2;
            
            RenderTexture upsample = RenderTexture.GetTemporary(wid, hei, source.depth, RenderTextureFormat.DefaultHDR);
            Graphics.Blit(buffer, upsample);
            
            RenderTexture blurTexture = RenderTexture.GetTemporary(wid, hei, source.depth, RenderTextureFormat.DefaultHDR);
            Graphics.Blit(upsample, blurTexture, blur, 0);
            Graphics.Blit(blurTexture, upsample, blur, 1);
            RenderTexture.ReleaseTemporary(blurTexture);
            
            RenderTexture.ReleaseTemporary(buffer);
            buffer = upsample;
        }

        rayMaterial.SetTexture(lightID, buffer);
        
        // The final buffer is read by this pass through _Light, so it is released only afterwards.
        Graphics.Blit(source, destination, rayMaterial, 1);
        RenderTexture.ReleaseTemporary(buffer);
    }

    public void ChangeGraphics(GraphicsSO graphics)
    {
        enabled = graphics.GodRays;
        downsampling = graphics.GodRayDownsamples;
        // For example, steps 100 with GodRaySteps 0.5 sends 50.
        rayMaterial.SetFloat("_Steps", steps * graphics.GodRaySteps);
    }
}
