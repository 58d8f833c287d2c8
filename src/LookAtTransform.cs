/*
 * Yaws the object, in edit mode too, so its forward axis points straight away from t; pitch and
 * roll are set to zero.
 */
using UnityEngine;
using UnityEngine.Events;

[ExecuteInEditMode]
public class LookAtTransform : MonoBehaviour
{
    [SerializeField] private Transform t;

    private void Update()
    {
        if(t != null)
        {
            Vector3 diff = -t.position + transform.position;

            transform.eulerAngles = new Vector3(0, Mathf.Atan2(diff.x, diff.z) * Mathf.Rad2Deg, 0);
        }
    }

    public void LookAt(Transform t) { this.t = t; }
}
