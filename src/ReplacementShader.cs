using UnityEngine;

public class ReplacementShader : MonoBehaviour
{
    [SerializeField] private Shader replacement;
    [SerializeField] private Material setMaterial;
    [SerializeField] private RenderTexture output;

    private void OnValidate()
    {
        // This runs only when the inspector validates the component. A new texture at the current
        // screen size is made each time.
        if (replacement != null)
        {
            output = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGBHalf, RenderTextureReadWrite.Linear);
            GetComponent<Camera>().targetTexture = output;
            setMaterial.SetTexture("_Reflect", output);
            // Only objects whose RenderType tag matches a pass in the replacement shader are
            // drawn.
            GetComponent<Camera>().SetReplacementShader(replacement, "RenderType");
        }
    }
}
