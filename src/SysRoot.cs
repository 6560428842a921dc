/*
 * Base for game systems. Init caches the audio, resource, network and cache singletons, so a
 * subclass must call base.Init before using those fields.
 */
using UnityEngine;

public class SysRoot<T>:MonoSingleton<T> where T : Component
{
    protected AudioSvc audioSvc;
    protected ResSvc resSvc;
    protected NetSvc netSvc;
    protected CacheSvc cacheSvc;

    public virtual void Init()
    {
        audioSvc = AudioSvc.Instance;
        resSvc = ResSvc.Instance;
        netSvc = NetSvc.Instance;
        cacheSvc = CacheSvc.Instance;
    }
}
