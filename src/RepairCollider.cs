/*
 * Relays repair amounts and the damage reset callback to a linked EngineRepair, letting separate
 * colliders take repairs.
 */
using System;
using UnityEngine;

public class RepairCollider : MonoBehaviour
{
    [SerializeField] private EngineRepair repair;
    public Action Reset
    {
        get => repair.Reset;
        set => repair.Reset = value;
    }

    public float Repair(float amount)
    {
        return repair.Repair(amount);
    }
}
