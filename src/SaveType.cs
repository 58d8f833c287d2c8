/// <summary>
/// The save slots, one file each.
/// </summary>
public enum SaveType
{
    Unlocked
}
