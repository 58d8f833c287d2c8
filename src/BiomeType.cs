/// <summary>
/// The kinds of sea chunk the world is built from; each has its own pool of props.
/// </summary>
public enum BiomeType
{
    Open,
    Rocks,
    Islands,
    Reef
}
