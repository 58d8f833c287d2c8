/*
 * Turns a needle about its local vertical axis toward world forward as seen from this object's
 * frame; an object facing world +x gives -90 degrees.
 */
using UnityEngine;

public class Compass : MonoBehaviour
{
    [SerializeField] private Transform needlePivot;

    private void Update()
    {
        Vector3 forward = transform.InverseTransformDirection(Vector3.forward);
        needlePivot.localEulerAngles = new Vector3(0, Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg, 0);
    }
}
