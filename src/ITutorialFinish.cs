/// <summary>
/// Raises OnFinishAction when the player does what finishes a tutorial step.
/// </summary>
public interface ITutorialFinish
{
    System.Action OnFinishAction { get; set; }
}
