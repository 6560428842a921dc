/*
 * Tags an object with a uid and tells whether it is the local player by comparing it with
 * CacheSvc's UId.
 */
using UnityEngine;

public class Identity : MonoBehaviour
{
    public long uid;
   public bool IsLocalPlayer => MonoSingleton<CacheSvc>.Instance.UId == uid;
}
