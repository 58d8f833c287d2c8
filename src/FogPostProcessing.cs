/*
 * Applies a fog material as a full-screen pass over the camera's opaque image, giving the shader
 * the camera's inverse projection matrix first.
 */
using UnityEngine;

[ExecuteInEditMode]
[ImageEffectAllowedInSceneView]
[ImageEffectOpaque]
public class FogPostProcessing : MonoBehaviour
{
    [SerializeField] private Material fog;
    private int camProjInvID = Shader.PropertyToID("_CameraInverseProjection");
    
    private Camera cam;
    
    // Start is called before the first frame update
    void Start()
    {
        cam = GetComponent<Camera>();
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Set each frame so projection changes reach the shader.
        fog.SetMatrix(camProjInvID, cam.projectionMatrix.inverse);
        Graphics.Blit(source, destination, fog);
    }
}
