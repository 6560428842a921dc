/*
 * Moves remote players' characters toward the positions the server reports. Sync stores position,
 * move direction and, when present, aim point. Each frame Update predicts one frame ahead along
 * the direction, eases toward that point and sets Run from the motion left over. The weapon is
 * re-aimed only after a new aim point has arrived. The local player's copy is skipped, since
 * RoleController drives it.
 */
using UnityEngine;
using Assets.Scripts._01Commd;
using Protocol.Body;

public class SyncRole : MonoBehaviour
{
    [SerializeField] private Transform weaponRoot;
    [SerializeField] float syncPosAccer = 20f;

    private Vector2 remotePos;
    private Vector2 remoteDir;
    private Vector2 remoteMousePos;
    /// <summary>
    /// Set by Sync when an aim point arrives and cleared once Aim applies it, so the weapon is
    /// re-aimed once per message.
    /// </summary>
    private bool aimChange;

    private Animator animator;

    private Identity identity;
    private Rigidbody2D rig;

    private Vector2 targetPos;


    private void Awake()
    {
        identity = GetComponent<Identity>();
        animator = GetComponent<Animator>();
        rig = GetComponent<Rigidbody2D>();

        remoteMousePos = transform.position;
        targetPos = transform.position;
    }

    private void Update()
    {
        if (identity.IsLocalPlayer)
        {
            return;
        }
        Vector2 predictedPos = PredictNextPosition();
        // The lerp factor is dt*20, about 0.33 at 60 fps, so targetPos covers roughly a third of
        // the gap to the prediction.
        targetPos = Vector2.Lerp(transform.position, predictedPos, Time.deltaTime * syncPosAccer);

        // SmoothMove eases the transform toward targetPos by the same factor. MovePosition then
        // sends the body to targetPos.
        SmoothMove();

        // This is measured after SmoothMove has moved the transform, so it is the gap still left,
        // per second. Below 0.1 units/s the role counts as standing.
        Vector2 velocity = (targetPos - (Vector2)transform.position) / Time.deltaTime;
        rig.MovePosition(targetPos);

        if (velocity.magnitude > 0.1f)
        {
            animator.SetBool("Run", true);
        }
        else
        {
            animator.SetBool("Run", false);
        }


        Aim(remoteMousePos);
    }

    public void Sync(RoleState roleState)
    {
        remotePos = roleState.pos.ToVector2();
        remoteDir = roleState.dir.ToVector2();

        // A message without mousePos keeps the previous aim point.
        if (roleState.mousePos != null)
        {
            remoteMousePos = roleState.mousePos.ToVector2();
            aimChange = true;
        }

    }

    private void Aim(Vector2 mousePos)
    {

        if (aimChange)
        {
            var tempPos = (Vector3)mousePos;
            tempPos.z = 0f;
            weaponRoot.right = (tempPos - weaponRoot.position).normalized;

            if (tempPos.x < transform.position.x)
            {
                transform.localScale = new Vector3(-1, 1, 1);
                weaponRoot.localScale = new Vector3(-1, -1, 1);

            }
            else
            {
                transform.localScale = new Vector3(1, 1, 1);
                weaponRoot.localScale = new Vector3(1, 1, 1);
            }

            aimChange = false;
        }

    }

    void SmoothMove()
    {
        transform.position = Vector2.Lerp(transform.position, targetPos, Time.deltaTime * syncPosAccer);
    }

    Vector2 PredictNextPosition()
    {
        // 20 matches the velocity multiplier in RoleController, so the prediction equals one frame
        // of full-input travel.
        float roleSpeed = 20;
        return remotePos + remoteDir * roleSpeed * Time.deltaTime;
    }
}
