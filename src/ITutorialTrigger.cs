/// <summary>
/// Raises OnTriggerAction when the player does what starts a tutorial step.
/// </summary>
public interface ITutorialTrigger
{
    System.Action OnTriggerAction { get; set; }
}
