using UnityEngine;

/// <summary>
/// Pool of prefab instances kept inactive under parent. Pop hands out an active object and makes
/// a new one when the pool is empty, since callers never check for null; the pool keeps at most
/// maxCount objects, so one pushed past that is destroyed.
/// </summary>
public class GameObjectPool
{
    private readonly GameObject prefab;
    private readonly Transform parent;
    private readonly Pool<GameObject> pool;

    public GameObjectPool(GameObject prefab, Transform parent, int initialCount, int maxCount)
    {
        this.prefab = prefab;
        this.parent = parent;
        pool = new Pool<GameObject>(Create, maxCount);
        for (int i = 0; i < initialCount; i++)
        {
            pool.Push(Create());
        }
    }

    public GameObject Pop()
    {
        GameObject item = pool.Pop();
        item.SetActive(true);
        foreach (IPoolable poolable in item.GetComponents<IPoolable>())
        {
            poolable.OnPop();
        }

        return item;
    }

    /// <summary>
    /// Callers often detach what they pop, so it is put back under parent here.
    /// </summary>
    public void Push(GameObject item)
    {
        if (item.transform.parent != parent)
        {
            item.transform.SetParent(parent);
        }

        Store(item);
        if (!pool.Push(item))
        {
            Object.Destroy(item);
        }
    }

    private GameObject Create()
    {
        GameObject item = Object.Instantiate(prefab, parent);
        Store(item);
        return item;
    }

    /// <summary>
    /// Every object entering the pool, new ones included, is deactivated and told its pool. Only
    /// the object's own IPoolables are told, not its children's, since a pooled sound parented to
    /// it belongs to another pool.
    /// </summary>
    private void Store(GameObject item)
    {
        item.SetActive(false);
        foreach (IPoolable poolable in item.GetComponents<IPoolable>())
        {
            poolable.OnPush(this);
        }
    }
}
