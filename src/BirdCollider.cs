/*
 * Tags a collider with the bird body part it belongs to.
 */
using UnityEngine;

public class BirdCollider : MonoBehaviour
{
    public enum BirdBodyPart
    {
        Head,
        Body,
        LeftWing,
        RightWing
    }

    public BirdBodyPart bodyPart = BirdBodyPart.Body;
}
