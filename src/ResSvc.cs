/*
 * Loads assets of a given type from Resources by path.
 */
using UnityEngine;

public class ResSvc : SvcRoot<ResSvc>
{
    public override void Init()
    {
        base.Init();
    }

    public T LoadResource<T>(string path) where T : Object
    {
        return Resources.Load<T>(path);
    }
}
