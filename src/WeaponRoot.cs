/*
 * Equipped weapon instance. FixedUpdate counts up a 0.5-second cooldown. When the cooldown has
 * elapsed, Fire sends a fire request from firePoint to the given point and restarts the count. No
 * bullets are created here.
 */
using UnityEngine;
using Assets.Scripts._01Commd;
using Protocol.Body;

public class WeaponRoot : MonoBehaviour
{
    public WeaponObject weaponCfg;
    /// <summary>
    /// Starts at 0, so a newly loaded weapon cannot fire for its first 0.5 s.
    /// </summary>
    private float fireCounter;

    [SerializeField] public Transform firePoint;


    public void Init(WeaponObject weaponCfg)
    {
        this.weaponCfg = weaponCfg;
    }

    private void FixedUpdate()
    {
        // The counter stops growing once it reaches 0.5. Because it grows in fixedDeltaTime steps,
        // it may end slightly above 0.5.
        if (fireCounter < 0.5f)
        {
            fireCounter += Time.fixedDeltaTime;
        }
    }

    public void Fire(Vector2 endPos)
    {
        // During the cooldown the call does nothing and nothing is queued.
        if (fireCounter >= 0.5f)
        {
            MonoSingleton<NetSvc>.Instance.SendMsg(new Protocol.Msg
            {
                cmd = Protocol.CMD.ReqWeaponFire,
                reqWeaponFire = new Protocol.Body.ReqWeaponFire
                {
                    uid = MonoSingleton<CacheSvc>.Instance.UId,
                    roomId = MonoSingleton<CacheSvc>.Instance.RoomId,
                    weaponId = this.weaponCfg.assetId,
                    startPos = firePoint.position.ToNetVector2(),
                    endPos = endPos.ToNetVector2(),
                }
            });
            fireCounter = 0;
        }

    }
}
