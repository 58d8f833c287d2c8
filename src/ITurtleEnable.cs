/// <summary>
/// A part of the turtle switched on in its final stage and off while its weak points show.
/// </summary>
public interface ITurtleEnable
{
    bool Enabled { get; set; }
}
