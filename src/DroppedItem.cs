/*
 * Keeps a dropped fish floating every frame by snapping its height to the wave and tilting it to
 * the surface normal.
 */
using UnityEngine;

public class DroppedItem : MonoBehaviour
{
    [SerializeField] private FishData data;

    public FishData Fish => data;

    private void Update()
    {
        transform.position = new Vector3(transform.position.x, Ocean.Instance.GetHeightAtPos(transform.position), transform.position.z);
        transform.up = Ocean.Instance.GetNormalAtPos(transform.position);
    }
}
