/*
 * Keeps a feedback texture that scrolls with a followed object. Before each render the camera
 * moves to follow plus offset. OnRenderImage collects the horizontal movement divided by 250 and
 * sends it to the loop material only once it passes one texel. It then copies the processed frame
 * into buffer. Origin shifts are added to lastPos.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RenderLoop : MonoBehaviour, IOnOriginShift
{
    [SerializeField] private RenderTexture buffer;
    [SerializeField] private Material loop;
    [SerializeField] private Transform follow;
    [SerializeField] private Vector3 offset = Vector3.zero;
    private Vector2 lastPos;
    private Vector2 deltaPos;

    private void OnEnable()
    {
        OriginShifting.AddShift(this);
    }

    private void OnDisable()
    {
        OriginShifting.RemoveShift(this);
    }

    private void OnPreRender()
    {
        transform.position = follow.position + offset;
    }

    private int deltaPosID = Shader.PropertyToID("_DeltaPos");
    protected void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Vector2 currentPos = new Vector2(transform.position.x, transform.position.z);

        // Take a 256-wide buffer, where a texel is about 0.0039. A move of 0.5 units adds 0.002,
        // which is held back. A second such move brings the total to 0.004, which is sent, and the
        // total is then reset.
        deltaPos += (currentPos - lastPos) / 250;
        Vector2 pos = Vector3.zero;
        if (Mathf.Abs(deltaPos.x) > (1f / buffer.width) || Mathf.Abs(deltaPos.y) > (1f / buffer.height))
        {
            pos = deltaPos;
            deltaPos = Vector3.zero;
        }
        loop.SetVector(deltaPosID, pos);
        
        Graphics.Blit(source, destination, loop);
        Graphics.Blit(destination, buffer);

        lastPos = currentPos;
    }

    public void OnShift(Vector3 offset, Vector3 worldOrigin)
    {
        // lastPos moves with the shift offset, so the jump in world position is not counted as
        // movement next frame.
        lastPos += new Vector2(offset.x, offset.z);
    }
}
