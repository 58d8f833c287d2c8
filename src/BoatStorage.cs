/*
 * Holds the fish a boat carries as counts per FishData under a total mass limit, and opens a
 * storage UI when the player uses it. StoreFish, DumpFish and SellFish update the count dictionary
 * and storedMass together and notify the UI once one has been opened; SellFish also credits the
 * shared money value. Setting InShop starts or stops the shop particles.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoatStorage : MonoBehaviour, IUseInteractable
{
    [SerializeField] private FloatSO money;
    [SerializeField] private ParticleSystem shopParticles;
    [SerializeField] private float maxMass = 1000f;
    /// <summary>
    /// Keys are FishData references; an entry is removed when its count falls to exactly zero.
    /// </summary>
    private Dictionary<FishData, int> storage = new Dictionary<FishData, int>();
    private float storedMass;
    private StorageUI ui;
    private bool inShop;

    public float MaxMass => maxMass;
    public Dictionary<FishData, int> Storage => storage;
    public float StoredMass => storedMass;
    public bool InShop
    {
        get => inShop;
        set
        {
            inShop = value;
            if (inShop)
            {
                shopParticles.Play();
            }
            else
            {
                shopParticles.Stop();
            }
        }
    }

    /// <summary>Store the fish into the boat.</summary>
    /// <returns>True if the fish was successfully stored in the boat.</returns>
    public bool StoreFish(FishData fish)
    {
        // Rejects a fish that would exceed the limit and leaves state unchanged: with 990 stored
        // and a max of 1000, a 15-mass fish returns false.
        if (storedMass + fish.Mass <= maxMass)
        {
            storedMass += fish.Mass;
            if (storage.ContainsKey(fish))
            {
                storage[fish]++;
            }
            else
            {
                storage.Add(fish, 1);
            }

            // ui stays null until the storage has been used for the first time.
            if (ui != null)
            {
                ui.OnStorageChange(fish, storage[fish]);
            }

            return true;
        }

        return false;
    }

    public void DumpFish(FishData fish, int dumpQuantity)
    {
        RemoveFish(fish, dumpQuantity);
    }

    private void RemoveFish(FishData fish, int removed)
    {
        // The fish must already be stored; indexing a missing key throws KeyNotFoundException.
        int remaining = storage[fish] - removed;
        storage[fish] = remaining;
        storedMass -= removed * fish.Mass;
        if (remaining == 0)
        {
            storage.Remove(fish);
        }

        if (ui != null)
        {
            ui.OnStorageChange(fish, remaining);
        }
    }

    public void Use(PlayerUseInteraction interaction, out bool focus)
    {
        ui = interaction.OpenStorage(this);
        focus = true;
    }

    public void UnFocus(PlayerUseInteraction interaction)
    {
        interaction.CloseStorage();
    }

    public void SellFish(FishData selectedFish, int sellQuantity)
    {
        // Credits the fish's per-unit value times the quantity before removing the fish.
        money.Value += selectedFish.Value * sellQuantity;
        RemoveFish(selectedFish, sellQuantity);
    }

    public void Clear()
    {
        // Resets the contents and mass without notifying the UI.
        storage.Clear();
        storedMass = 0;
    }
}
