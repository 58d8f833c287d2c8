/*
 * Holds a Tentacle reference set in the Inspector and exposes it read-only.
 */
using UnityEngine;

public class TentacleCollider : MonoBehaviour
{
    [SerializeField]
    private Tentacle connected; 
    public Tentacle Connected => connected; 
}
