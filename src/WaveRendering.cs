/*
 * Runs a wave step on each rendered frame while the camera image passes through unchanged.
 * waveProcess is given the horizontal movement since the last frame, divided by 250. It writes
 * into outputTexture, which is then copied to bufferTexture. Start connects outputTexture to the
 * test material and to the ocean's _DynamicWaves. Origin shifts are added to lastPos.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WaveRendering : MonoBehaviour, IOnOriginShift
{
    [SerializeField] private Material waveProcess;
    [SerializeField] private Material testMaterial;
    [SerializeField] private Material ocean;
    private Vector2 lastPos;
    [SerializeField] private RenderTexture bufferTexture;
    [SerializeField] private RenderTexture outputTexture;

    private void Start()
    {
        Initialise();
    }

    private void OnEnable()
    {
        OriginShifting.AddShift(this);
    }

    private void OnDisable()
    {
        OriginShifting.RemoveShift(this);
    }

    private void Initialise()
    {
        testMaterial.mainTexture = outputTexture;
        ocean.SetTexture("_DynamicWaves", outputTexture);
    }

    private int deltaPosID = Shader.PropertyToID("_DeltaPos");
    protected void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Vector2 currentPos = new Vector2(transform.position.x, transform.position.z);
        
        // For example, moving 5 units along x gives (0.02, 0).
        waveProcess.SetVector(deltaPosID, (currentPos - lastPos) / 250);
        
        Graphics.Blit(source, destination);
        Graphics.Blit(source, outputTexture, waveProcess);
        Graphics.Blit(outputTexture, bufferTexture);

        lastPos = currentPos;
    }

    public void OnShift(Vector3 offset, Vector3 worldOrigin)
    {
        lastPos += new Vector2(offset.x, offset.z);
    }
}
