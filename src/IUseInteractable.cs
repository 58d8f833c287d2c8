/// <summary>
/// Something the player uses by looking at it and pressing use; focus keeps it used until released.
/// </summary>
public interface IUseInteractable
{
    void Use(PlayerUseInteraction interaction, out bool focus);
    void UnFocus(PlayerUseInteraction interaction);
}
