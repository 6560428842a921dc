/*
 * Generic pool of MonoBehaviour copies. The constructor prewarms initialSize inactive instances
 * under parent; Get reuses a queued one or instantiates another; Return deactivates an object and
 * requeues it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool<T> where T : MonoBehaviour
{
    private readonly T prefab;
    private readonly Queue<T> pool;
    private Transform parent;

    public ObjectPool(T prefab, int initialSize, Transform parent = null)
    {
        this.prefab = prefab;
        pool = new Queue<T>();
        this.parent = parent;

        for (int i = 0; i < initialSize; i++)
        {
            T obj = Object.Instantiate(prefab, parent);
            obj.gameObject.SetActive(false);
            pool.Enqueue(obj);
        }
    }

    public T Get()
    {
        // Get only activates the object; positioning and state reset are left to the caller.
        T obj = pool.Count > 0 ? pool.Dequeue() : Object.Instantiate(prefab, parent);
        obj.gameObject.SetActive(true);
        return obj;
    }

    public void Return(T obj)
    {
        if (obj == null)
        {
            Debug.LogError("Attempted to return a null Bullet to the pool.");
            return;
        }

        obj.gameObject.SetActive(false);
        pool.Enqueue(obj);
    }
}
