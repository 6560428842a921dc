/*
 * Drives the local player's character. Each physics step reads the movement axes, sets the body's
 * velocity and the Run flag, then sends position, move direction and aim point to the server. Each
 * frame aims the weapon at the mouse, fires it, and asks the server for a weapon whose trigger the
 * character overlaps. Remote copies of the role skip movement, aiming, firing and the pickup. The
 * held weapon changes only through EquipWeapon, which loads the weapon's prefab under weaponRoot
 * and hands it the server's WeaponObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Protocol.Body;
using Protocol;
using Assets.Scripts._01Commd;


public class RoleController : MonoBehaviour
{
    [SerializeField] Transform weaponRoot;
    [SerializeField] WeaponRoot[] weaponPrefab;
    private Identity identity;
    private Vector2 dir;

    /// <summary>
    /// Set when the character moves and cleared only by SndState after a send. Stopping does not
    /// set it.
    /// </summary>
    bool isStateChanged = false;
    private Animator animator;
    /// <summary>
    /// The ground weapon from the last trigger entered. Any trigger exit sets it back to null.
    /// </summary>
    public WeaponObject weapon;
    /// <summary>
    /// Config of the equipped weapon, passed on to the loaded prefab's Init.
    /// </summary>
    public WeaponObject myWeapon;
    private Rigidbody2D rig;

    private Vector3 currentMouse;
    private bool MouseChange = false;
    /// <summary>
    /// Latch so that one press of the left button calls Fire once. Releasing the button clears it.
    /// </summary>
    private bool hasFired = false;
    public BulletPool bulletPool;
    public WeaponRoot currentWeaponGO;



    private void Awake()
    {
        identity = GetComponent<Identity>();
        animator = GetComponent<Animator>();
        rig = GetComponent<Rigidbody2D>();
        currentMouse = transform.position;

        bulletPool = FindObjectOfType<BulletPool>();
    }

    private void FixedUpdate()
    {
        if (!identity.IsLocalPlayer)
        {
            return;
        }

        float x = Input.GetAxis("Horizontal");
        float y = Input.GetAxis("Vertical");


        dir = new Vector2(x, y);

        // GetAxis gives -1..1 per axis. Speed is therefore up to 20 units/s along one axis and
        // about 28.3 (sqrt(2)*20) diagonally.
        rig.velocity = dir * 20f;
        if (rig.velocity.magnitude > 0)
        {
            isStateChanged = true;
            animator.SetBool("Run", true);
        }
        else
        {
            animator.SetBool("Run", false);
        }

        SndState();
    }


    private void Update()
    {
        if (identity.IsLocalPlayer && Input.GetKeyDown(KeyCode.E) && weapon != null)
        {
            // Only sends a request carrying the ground item's id. The character is not changed
            // here.
            MonoSingleton<NetSvc>.Instance.SendMsg(new Msg
            {
                cmd = CMD.ReqPickupWeapon,
                reqPickupWeapon = new ReqPickupWeapon
                {
                    uid = MonoSingleton<CacheSvc>.Instance.UId,
                    roomId = MonoSingleton<CacheSvc>.Instance.RoomId,
                    weaponId = weapon.id
                }
            });
        }

        if (identity.IsLocalPlayer)
        {
            Aim();
            Attack();
        }
    }

    private void  SndState()
    {
        if (isStateChanged || MouseChange)
        {
            NetSvc.Instance.SendMsg(new Msg()
            {
                cmd = CMD.SndRoleState,
                sndRoleState = new SndRoleState
                {
                    uid = CacheSvc.Instance.UId,
                    roomId = CacheSvc.Instance.RoomId,
                    roleState = new RoleState
                    {
                        pos = transform.position.ToNetVector2(),
                        dir = this.dir.ToNetVector2(),
                        mousePos = currentMouse.ToNetVector2()
                    }

                }

            });

            // Both flags reset only after a send, so changes made between physics steps go out
            // together in the next message.
            isStateChanged = false;
            MouseChange = false;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.GetComponent<Weapon>() != null)
        {
            weapon = other.GetComponent<Weapon>().weapon;
        }
    }

    private void OnTriggerExit2D(Collider2D collision) 
    {
        weapon = null;
    }

    public void EquipWeapon(WeaponObject weaponObject)
    {
        myWeapon = weaponObject;
        LoadWeapon(weaponObject.assetId);
    }

    private void Aim()
    {
        Vector3 mousePos = Input.mousePosition;
        // The main camera converts the screen point to world space. Zeroing z keeps the aim
        // direction in the 2D plane.
        mousePos = Camera.main.ScreenToWorldPoint(mousePos);
        mousePos.z = 0f;

        weaponRoot.right = (mousePos - weaponRoot.position).normalized;
        currentMouse = mousePos;

        // Mouse left of the body flips the body on x and the weapon root on both axes. Mouse level
        // with or right of the body restores normal scale.
        if (mousePos.x < transform.position.x)
        {
            weaponRoot.localScale = new Vector3(-1, -1, 1);
            transform.localScale = new Vector3(-1, 1, 1);

        }
        else
        {
            weaponRoot.localScale = new Vector3(1, 1, 1);
            transform.localScale = new Vector3(1, 1, 1);
        }

        // Set on every call, so every rendered frame counts as an aim change and the next physics
        // step sends state.
        MouseChange = true;

    }

    private void Attack()
    { 

        // Firing needs a loaded weapon and a fresh press. WeaponRoot also enforces its own 0.5 s
        // cooldown. If a press lands 0.3 s after the last shot, nothing is sent, and holding the
        // button does not retry.
        if (Input.GetMouseButton(0) && currentWeaponGO != null && hasFired == false)
        {
            var mousePos = Input.mousePosition;
            mousePos = Camera.main.ScreenToWorldPoint(mousePos);
            mousePos.z = 0f;

            currentWeaponGO.Fire(mousePos);
            hasFired = true;
        }

        if (Input.GetMouseButtonUp(0))
        {
            hasFired = false;
        }
    }

    private void LoadWeapon(int assetId)
    {
        if (currentWeaponGO != null)
        {
            // The old prefab is destroyed so that only one weapon object hangs under weaponRoot.
            Destroy(currentWeaponGO.gameObject);
        }

        // assetId 1 loads "Prefab/weapon/Shot0", 2 loads "Shot1", and so on. If no such resource
        // exists, Load returns null and Instantiate throws.
        currentWeaponGO = Instantiate(Resources.Load<GameObject>("Prefab/weapon/Shot" + (assetId - 1))).GetComponent<WeaponRoot>();
        currentWeaponGO.Init(myWeapon);
        // worldPositionStays is false, so the prefab's own local offsets apply relative to
        // weaponRoot.
        currentWeaponGO.transform.SetParent(weaponRoot, false);
    }

    public void ConsumesBullets(RspWeaponFire rspWeaponFire)
    {
        
    }

    /// <summary>
    /// For the local player, Aim overwrites this direction on the next frame.
    /// </summary>
    public void AdjustWeaponDirection(Vector3 fireDirection)
    {
        weaponRoot.right = fireDirection.normalized;
    }
}
