using System;
using UnityEngine;

/// <summary>
/// The monster the player is fighting, shared by the monsters, the HUD, the boat and the dock.
/// Setting it to a different monster, or to null, raises ChangeFocussed.
/// </summary>
[CreateAssetMenu(fileName = "Focussed Monster", menuName = "Singleton/Focussed Monster")]
public class FocussedMonster : ScriptableObject
{
    private SeaMonster focussed;

    public event Action<SeaMonster> ChangeFocussed;

    public SeaMonster Focussed
    {
        get => focussed;
        set
        {
            if (focussed == value)
            {
                return;
            }
            focussed = value;
            ChangeFocussed?.Invoke(value);
        }
    }

    public bool IsFocussed => focussed != null;

    /// <summary>
    /// An angry monster takes the focus; the focussed monster going idle releases it.
    /// </summary>
    public void TryFocus(SeaMonster monster)
    {
        if (monster.State == SeaMonster.MonsterState.Angry)
        {
            Focussed = monster;
        }
        else if (focussed == monster)
        {
            Focussed = null;
        }
    }
}
