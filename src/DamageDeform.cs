/*
 * Dents a set of bones by a hit's force.
 */
using UnityEngine;

public class DamageDeform : MonoBehaviour
{
    [SerializeField] private Transform[] bones;
    [SerializeField] private float deformAmount = 1f;

    public void Deform(DamageData data)
    {
        for (int a = 0; a < bones.Length; a++)
        {
            float sqrDist = (bones[a].position - data.HitPosition).sqrMagnitude;
            // Inverse-square falloff floored at 1: at 2 units (sqrDist 4) a bone moves a quarter
            // as far as one within 1 unit.
            bones[a].position += data.Force * deformAmount / Mathf.Max(1, sqrDist);
        }
    }
}
