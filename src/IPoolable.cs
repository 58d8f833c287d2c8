/// <summary>
/// Told by GameObjectPool when it enters the pool (also on creation) and when it is handed out.
/// </summary>
public interface IPoolable
{
    void OnPush(GameObjectPool pool);
    void OnPop();
}
