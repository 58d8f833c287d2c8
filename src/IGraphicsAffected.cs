/// <summary>
/// An effect that follows the graphics quality settings.
/// </summary>
public interface IGraphicsAffected
{
    void ChangeGraphics(GraphicsSO graphics);
}
