/*
 * Loads saved boss-unlock flags, syncs them with shared BoolSO flags and the lock buttons, and
 * saves the result. The first Start after launch (static init) pushes saved values into the
 * BoolSOs. Later Starts treat the BoolSOs as current, toggle the menu objects, tell each button
 * whether its flag changed since the save, and then write the new values back.
 */
using UnityEngine;

public class BossMenu : MonoBehaviour
{
    [SerializeField] private BoolSO[] unlocked = new BoolSO[4];
    [SerializeField] private LockedButton[] buttons;
    [SerializeField] private GameObject[] enable;
    [SerializeField] private GameObject[] disable;
    private static bool init;
    private void Start()
    {
        UnlockedBosses data = SaveManager.LoadObject<UnlockedBosses>(SaveType.Unlocked);
        // With no save yet, every boss is locked except entry 0.
        if(data.unlocked == null)
        {
            data.unlocked = new bool[unlocked.Length];
            data.unlocked[0] = true;
        }
        if (!init)
        {
            init = true;
            // Index 0 is skipped in both loops, so its BoolSO and button are never set here.
            for (int i = 1; i < unlocked.Length; i++)
            {
                unlocked[i].Value = data.unlocked[i];
                buttons[i].Initialise(data.unlocked[i], false);
            }
        }
        else
        {
            foreach (GameObject g in enable)
            {
                g.SetActive(true);
            }
            foreach (GameObject g in disable)
            {
                g.SetActive(false);
            }

            for (int i = 1; i < unlocked.Length; i++)
            {
                // The second argument is true only for bosses unlocked during this session but not
                // yet saved.
                buttons[i].Initialise(unlocked[i].Value, unlocked[i].Value != data.unlocked[i]);
                data.unlocked[i] = unlocked[i].Value;
            }
        }
            
        SaveManager.SaveObject(data, SaveType.Unlocked);
    }
    [System.Serializable]
    private struct UnlockedBosses
    {
        [SerializeField] public bool[] unlocked;
    }
}
