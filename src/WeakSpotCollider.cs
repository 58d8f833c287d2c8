/*
 * Marker component: SeaMonster treats harpoon hits on such colliders as critical.
 */
using UnityEngine;

public class WeakSpotCollider : MonoBehaviour
{
    private bool on;

    public bool On
    {
        get => on;
        set => on = value;
    }
}
