/*
 * Each LateUpdate, in the editor too, puts the object at parent's world position plus offset.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FollowPosition : MonoBehaviour
{
    [SerializeField] private Transform parent;
    [SerializeField] private Vector3 offset;

    private void LateUpdate()
    {
        transform.position = parent.position + offset;
    }
}
