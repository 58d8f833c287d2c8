/*
 * Builds one upgrade slot per UpgradeType at start, opens and closes the shop panel, and sends
 * slot clicks to the details panel. A purchase in the details panel refreshes the matching slot's
 * level. OnChangeOpen reports each open and close.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ShopUI : MonoBehaviour, IPointerClickHandler
{
    public Action<bool> OnChangeOpen;

    [SerializeField] private GameObject parent;
    [SerializeField] private Transform slotParent;
    [SerializeField] private GameObject slotPrefab;
    [SerializeField] private ShopItemDetails detailsUI;

    private Dictionary<Upgrades.UpgradeType, ShopUpgradeSlot> slots = new Dictionary<Upgrades.UpgradeType, ShopUpgradeSlot>();

    private void Start() 
    {
        // Each slot is keyed by its type so that OnBuy can find it.
        foreach(Upgrades.UpgradeType type in Enum.GetValues(typeof(Upgrades.UpgradeType))) 
        {
            ShopUpgradeSlot slot = Instantiate(slotPrefab, slotParent).GetComponent<ShopUpgradeSlot>();
            slot.Refresh(type);
            slots.Add(type, slot);
        }

        detailsUI.OnBuy += OnBuy;
    }

    public void Open() 
    {
        parent.SetActive(true);
        detailsUI.ChangeSelection(Upgrades.UpgradeType.Engine);
        OnChangeOpen?.Invoke(true);
    }

    public void Close() 
    {
        parent.SetActive(false);
        OnChangeOpen?.Invoke(false);
    }

    public void OnBuy(Upgrades.UpgradeType upgrade) 
    {
        slots[upgrade].Refresh(upgrade);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Every hovered object is checked, so a click on a slot's child still finds the slot; if
        // several slots are hovered, the last one wins.
        foreach (GameObject go in eventData.hovered) 
        {
            if (go.TryGetComponent(out ShopUpgradeSlot slot))
                detailsUI.ChangeSelection(slot.Type);
        }
    }
}
