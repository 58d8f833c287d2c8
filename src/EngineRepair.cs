/*
 * Exposes a boat's repair to other components: Reset wraps the boat's damage callback, and Repair
 * treats the amount as a per-second rate multiplied by frame time.
 */
using System;
using UnityEngine;

public class EngineRepair : MonoBehaviour
{
    [SerializeField] private BoatController boat;

    public Action Reset
    {
        get => boat.OnTakeDamage;
        set => boat.OnTakeDamage = value;
    }

    public float Repair(float amount)
    {
        return boat.Repair(amount * Time.deltaTime);
    }
}
