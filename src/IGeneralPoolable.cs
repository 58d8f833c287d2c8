using UnityEngine;

/// <summary>
/// Told when it enters or leaves a plain Pool of GameObjects.
/// </summary>
public interface IGeneralPoolable
{
    void OnPush(Pool<GameObject> pool);
    void OnPop();
}
