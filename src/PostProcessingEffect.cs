/*
 * Blits the camera image through a material, after Start makes the camera also render a depth
 * texture for the shader.
 */
using UnityEngine;

[ExecuteInEditMode]
[ImageEffectAllowedInSceneView]
public class PostProcessingEffect : MonoBehaviour
{
    [SerializeField] private Material material;
    
    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Camera>().depthTextureMode |= DepthTextureMode.Depth;
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, material);
    }
}
