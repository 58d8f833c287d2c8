/// <summary>
/// Switches a far-away biome and its props on or off.
/// </summary>
public interface IActivate
{
    bool IsEnabled { get; }
    void Enable();
    void Disable();
}
