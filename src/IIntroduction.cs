/// <summary>
/// A part of a monster that starts when its introduction begins.
/// </summary>
public interface IIntroduction
{
    void StartIntroduction();
}
