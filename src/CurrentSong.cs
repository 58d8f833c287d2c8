using System;
using UnityEngine;

/// <summary>
/// Beat clock of the song playing now, shared by the monsters that time their attacks to the
/// music. MusicManager raises OnBeat at the start of every bar with the bar's number, counted from
/// 0 at the start of the song.
/// </summary>
[CreateAssetMenu(fileName = "Current Song", menuName = "Singleton/Current Song")]
public class CurrentSong : ScriptableObject
{
    public event Action<int> OnBeat;

    public void Beat(int bar)
    {
        OnBeat?.Invoke(bar);
    }
}
