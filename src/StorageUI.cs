/*
 * Shows a boat storage's contents as pooled slots, one per fish type, with a mass total and a
 * detail panel for the clicked fish. OpenStorage fills the slots from the storage. After that,
 * OnStorageChange, which is ignored while closed, adds, updates or removes single slots so the
 * view follows changes. CloseStorage returns every slot to the pool and clears the map, so the
 * next open starts empty. OnChangeOpen reports each open and close.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class StorageUI : MonoBehaviour, IPointerClickHandler
{
    public Action<bool> OnChangeOpen;

    public bool Open { get { return open; } }

    [SerializeField] private GameObject uiParent;
    [SerializeField] private Transform slotParent;
    [SerializeField] private GameObject slotPrefab;
    [SerializeField] private Text massText;
    [SerializeField] private SelectedDetailsUI selectedDetails;

    private Dictionary<FishData, StorageSlotUI> slots = new Dictionary<FishData, StorageSlotUI>();

    private BoatStorage linkedStorage;

    private FishData selectedFish;
    private bool open;

    private GameObjectPool slotPool;

    private void Start()
    {
        slotPool = new GameObjectPool(slotPrefab, slotParent, 5, 10);
    }

    public void OpenStorage(BoatStorage storage)
    {
        linkedStorage = storage;

        uiParent.SetActive(true);
        open = true;

        foreach (KeyValuePair<FishData, int> stored in storage.Storage)
            CreateSlot(stored.Key, stored.Value);

        UpdateMass();
        // Nothing is selected on open, which hides the detail panel.
        ChangeSelected(null);

        OnChangeOpen?.Invoke(true);
    }

    private void ChangeSelected(FishData selected)
    {
        selectedFish = selected;
        selectedDetails.ChangeDetails(selected, linkedStorage);

        // The detail panel reads the selection's stored count to cap its amount field.
        if (selected != null)
            selectedDetails.ChangeQuantity(linkedStorage.Storage[selected]);
    }

    public void CloseStorage() 
    {
        open = false;
        // Slots go back to the pool for reuse rather than being destroyed.
        foreach(KeyValuePair<FishData, StorageSlotUI> slot in slots) 
        {
            slotPool.Push(slot.Value.gameObject);
        }
        slots.Clear();
        uiParent.SetActive(false);

        OnChangeOpen?.Invoke(false);
    }

    private void UpdateMass() 
    {
        massText.text = linkedStorage.StoredMass + "kg/" + linkedStorage.MaxMass + "kg";
    }

    public void OnStorageChange(FishData fish, int quantity) 
    {
        if (!open)
            return;

        if (slots.ContainsKey(fish))
        {
            // Quantity 0 means the fish has left storage, so a selection of it is cleared first
            // and its slot returns to the pool.
            if (quantity == 0)
            {
                if (fish == selectedFish)
                    ChangeSelected(null);
                slotPool.Push(slots[fish].gameObject);
                slots.Remove(fish);
            }
            else
            {
                if (fish == selectedFish)
                    selectedDetails.ChangeQuantity(quantity);
                slots[fish].UpdateQuantity(quantity);
            }
            UpdateMass();
            return;
        }

        // A fish not yet shown gets a new slot.
        CreateSlot(fish, quantity);
        UpdateMass();
    }

    private void CreateSlot(FishData fish, int quantity) 
    {
        // Pooled slots are initialised again, so names and counts left from earlier use are
        // overwritten.
        StorageSlotUI slot = slotPool.Pop().GetComponent<StorageSlotUI>();
        slot.Initialise(fish);
        slot.UpdateQuantity(quantity);
        slots.Add(fish, slot);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        foreach(GameObject go in eventData.hovered)
        {
            if (go.TryGetComponent(out StorageSlotUI slotUI)) 
            {
                ChangeSelected(slotUI.StoredFishData);
            }
        }
    }
}
