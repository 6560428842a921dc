/*
 * Keeps the client view of a battle. It instantiates roles, weapons and monsters from server
 * state, keys them by uid or id in dictionaries, and later updates or destroys them from further
 * messages. The ReconnectSync methods choose between spawning and updating after a reconnect.
 * Bullets come from an ObjectPool and are given back by Bullet, while bulletDic is emptied only by
 * RemoveBullet and ClearAll. The role matching CacheSvc's UId gets the camera and the Roleinfor
 * panel.
 */
using System.Collections.Generic;
using Assets.Scripts._01Commd;
using Cinemachine;
using Protocol.Body;
using UnityEngine;

public class FightMgr : MonoBehaviour
{
    [SerializeField] private CinemachineVirtualCamera camera;
    [SerializeField] private GameObject[] rolePrefab;
    [SerializeField] private GameObject monsterPrefab;
    [SerializeField] private GameObject[] weaponPrefab;
    [SerializeField] private GameObject bulletPrefab;

    [SerializeField]
    private GameObject UI,RoleInfor;

    private Dictionary<long,GameObject> roleDic;
    private Dictionary<long, GameObject> weaponDic;
    private Dictionary<long, GameObject> monsterDic;

    public Dictionary<long, GameObject> bulletDic;

    private ObjectPool<Bullet> bulletPool;


    /// <summary>
    /// Set by the first Awake; later instances destroy their GameObject.
    /// </summary>
    public static FightMgr _instance;
    public static FightMgr Instance
    {
        get
        {
            return _instance;
        }
    }

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // Destroy takes effect at the end of the frame, so the rest of Awake still runs on a
            // duplicate.
            Destroy(gameObject);
        }
        roleDic = new Dictionary<long, GameObject>();
        weaponDic = new Dictionary<long, GameObject>();
        monsterDic = new Dictionary<long, GameObject>();
        bulletDic = new Dictionary<long, GameObject>();  // 初始化子弹字典
        // Prewarms ten bullets parented under this persistent object.
        bulletPool = new ObjectPool<Bullet>(bulletPrefab.GetComponent<Bullet>(), 10, transform); // 初始化子弹池

    }

    void Start()
    {
    }
    void Update()
    {
    }

  
    public void SpawnRole(params RoleState[] roleStates)//params是容器，可以有多个值。
    {
        foreach (RoleState roleState in roleStates)
        {
            // roleId indexes rolePrefab directly, and a uid already in roleDic makes Add throw.
            GameObject role =  Instantiate(rolePrefab[roleState.roleId]);
            role.transform.position = roleState.pos.ToVector2();
            role.GetComponent<Identity>().uid = roleState.uid;
            roleDic.Add(roleState.uid, role);
            // Remote roles get their state through SyncRole instead of the camera and the panel.
            if (roleState.uid == MonoSingleton<CacheSvc>.Instance.UId)
            {
                camera.Follow = role.transform;                              
                UI.GetComponent<Roleinfor>().Init(roleState);
            }
            else {
                role.GetComponent<SyncRole>().Sync(roleState);
            }
            if (roleState.weaponObject != null)
            {
                role.GetComponent<RoleController>().EquipWeapon(roleState.weaponObject);
            }
        }
    }
    public void SpawnWeapon(params WeaponObject[] weaponObjects)
    {
        foreach (WeaponObject weaponObject in weaponObjects)
        {
            // assetId is one-based: assetId 1 selects weaponPrefab[0].
            GameObject weapon = Instantiate(weaponPrefab[weaponObject.assetId - 1]);
            weapon.transform.position = weaponObject.pos.ToVector2();
            weapon.GetComponent<Weapon>().Init(weaponObject);
            weaponDic.Add(weaponObject.id, weapon);
        }

    }
    public void SpawnMonster(params MonsterState[] monsterStates)
    {
        // Spawning replaces the whole monster set: every existing monster object is destroyed
        // first.
        foreach (var oldMonster in monsterDic.Values)
        {
            Destroy(oldMonster);
        }
        monsterDic.Clear();

        foreach (MonsterState monsterState in monsterStates)
        {
            GameObject monster = Instantiate(monsterPrefab);
            monster.transform.position = monsterState.pos.ToVector2();
            monsterDic.Add(monsterState.id, monster);  // 添加到监视列表
            monster.GetComponent<SyncMonster>().Init(monsterState);
        }
    }



    public void UpdateRole(params RoleState[] roleStates)
    {
        foreach (RoleState roleState in roleStates)
        {
            if (roleDic.TryGetValue(roleState.uid, out GameObject roleObject))
            {
                roleObject.GetComponent<SyncRole>().Sync(roleState);
                // Each role found in roleDic is passed to the same Roleinfor panel's UpdateUI.
                UI.GetComponent<Roleinfor>().UpdateUI(roleState);

            }
        }
    }

    public void UpdateMonster(params MonsterState[] monsterStates)
    {
        foreach (MonsterState monsterState in monsterStates)
        {
            if (monsterDic.TryGetValue(monsterState.id, out GameObject monsterObject))
            {
                monsterObject.GetComponent<SyncMonster>().Sync(monsterState);
            }
        }
    }

    public void ReconnectSyncRole(RoleState[] roleStates)
    {
        foreach (RoleState roleState in roleStates)
        {
            if (roleDic.ContainsKey(roleState.uid))
            {
                UpdateRole(roleState);
            }
            else
            {
                SpawnRole(roleState);
            }
        }
    }

    public void ReconnectSyncWeapon(WeaponObject[] weaponObjects)
    {
        foreach (WeaponObject weaponObject in weaponObjects)
        {
            // Weapons already tracked are left alone; only ids not in weaponDic are spawned.
            if (!weaponDic.ContainsKey(weaponObject.id))
            {
                SpawnWeapon(weaponObject);
            }
        }
    }
    public void ReconnectSyncMonster(MonsterState[] monsterStates)
    {
        foreach (MonsterState monsterState in monsterStates)
        {
            if (monsterDic.ContainsKey(monsterState.id))
            {
                UpdateMonster(monsterState);
            }
            else
            {
                // An unknown id triggers a full respawn from the whole array, which replaces every
                // monster, so the loop stops there.
                SpawnMonster(monsterStates);
                break;
            }
        }
    }

    public void RspPickupWeapon(long uid, long weaponId)
    {
        // 找到玩家和武器的游戏对象
        if (roleDic.TryGetValue(uid, out GameObject player))
        {
            RoleController roleController = player.GetComponent<RoleController>();

            // 确保武器被拾取并更新通知玩家装备
            if (weaponDic.TryGetValue(weaponId, out GameObject weaponObj))
            {
                Weapon weapon = weaponObj.GetComponent<Weapon>();
                // The role equips the WeaponObject held by the ground weapon before that object is
                // destroyed below.
                roleController.EquipWeapon(weapon.weapon);
            }
        }
        // The ground weapon is removed even when the picking role is not known locally.
        if (weaponDic.TryGetValue(weaponId, out GameObject weaponToRemove))
        {
            // 确保这里是在设置完武器后删除武器对象
            Destroy(weaponToRemove);
            weaponDic.Remove(weaponId);
        }
    }

    public void RspWeaponFire(RspWeaponFire rspWeaponFire)
    {
        // Only the local player's role consumes bullets from the fire response.
        if (roleDic.TryGetValue(MonoSingleton<CacheSvc>.Instance.UId, out GameObject roleObject))
        {
            roleObject.GetComponent<RoleController>().ConsumesBullets(rspWeaponFire);
        }
    }

    /// <summary>
    /// 应答怪物血量
    /// </summary>
    /// <param name="monster"></param>
    public void  NtfMonsterHit(MonsterState monster)
    {
        if (monsterDic.TryGetValue(monster.id, out GameObject monsterObject))
        {
            monsterObject.GetComponent<SyncMonster>().ChangeAni(monster.hp);
        }
    }

    /// <summary>
    /// 构建子弹
    /// </summary>
    /// <param name="ntfBulletState"></param>
    public void NtfBulletState(NtfBulletState ntfBulletState)
    {
        // Pooled bullets are never added to bulletDic.
        Bullet bullet = bulletPool.Get();  // 使用对象池
        if (bullet != null)
        {
            bullet.Init(ntfBulletState.BulletState);  // 直接初始化子弹

            // 调整枪的位置以朝向子弹的方向
            if (roleDic.TryGetValue(ntfBulletState.uid, out GameObject roleObject))
            {
                roleObject.GetComponent<RoleController>().AdjustWeaponDirection(Ex.ToVector2(ntfBulletState.BulletState.StartPos));
            }
        }
        else
        {
            Debug.LogError("Failed to get bullet from pool.");
        }
    }
    /// <summary>
    /// 释放子弹
    /// </summary>
    /// <param name="bullet"></param>
    public void ReturnBullet(Bullet bullet)
    {
        if (bulletPool != null)
        {
            bulletPool.Return(bullet);
        }
        else
        {
            Debug.LogError("Bullet pool is not initialized.");
        }
    }
    public RoleState GetRoleSelf()
    {
        roleDic.TryGetValue(MonoSingleton<CacheSvc>.Instance.UId, out GameObject roleObject);
        // Returns the Roleinfor panel's copy of the state, or null before the local role is
        // spawned.
        return roleObject == null ? null : UI.GetComponent<Roleinfor>().RoleState;
    }

    public void RemoveBullet(Bullet bulletEntity)
    {
        // This path destroys the bullet instead of pooling it.
        Destroy(bulletEntity.gameObject);
        bulletDic.Remove(bulletEntity.bulletState.Id);
    }

    public void RemoveMonster(SyncMonster monster)
    {
        if (monsterDic.ContainsKey(monster.getMonsterId()))
        {
            monsterDic.Remove(monster.getMonsterId());
            Destroy(monster.gameObject);
        }
        else
        {
            Debug.LogError($"Trying to remove non-existent monster with id: {monster.getMonsterId()}");
        }
    }

    /// <summary>
    /// Destroys every tracked role, weapon, monster and bulletDic entry; bullets held by bulletPool
    /// are not touched.
    /// </summary>
    public void ClearAll()
    {
        foreach (var role in roleDic.Values)
        {
            Destroy(role);
        }
        roleDic.Clear();

        foreach (var weapon in weaponDic.Values)
        {
            Destroy(weapon);
        }
        weaponDic.Clear();

        foreach (var monster in monsterDic.Values)
        {
            Destroy(monster);
        }
        monsterDic.Clear();

        foreach (var bullet in bulletDic.Values)
        {
            Destroy(bullet);
        }
        bulletDic.Clear();
    }

}
