/*
 * Base for service singletons, giving each an Init hook that does nothing unless overridden.
 */
using UnityEngine;

public class SvcRoot<T>:MonoSingleton<T>where T:Component
{
    public virtual void Init()
    {
    }
}
