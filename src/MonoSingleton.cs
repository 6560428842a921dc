/*
 * Lazy singleton accessor: the first read of Instance searches the loaded objects for any T and
 * caches it, and yields null if none exists.
 */
using UnityEngine;

public class MonoSingleton<T> : MonoBehaviour where T : Component
{
    private static T instance;
    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindAnyObjectByType<T>();
            }
            return instance;
        }
    }
}
