/*
 * Moves a server-controlled monster along an A* path on the client. Sync stores the latest state
 * and, unless the monster is already within 0.5 units of the state's endPos, asks AStarMgr for a
 * path there. FixedUpdate then walks that path point by point at 1.5 units per second, facing the
 * way it travels and setting Run, which it clears once the path is walked. ChangeAni plays the hit
 * or death animation. Once the state is Death, FixedUpdate stops moving the monster.
 */
using Assets.Scripts._01Commd;
using System.Collections.Generic;
using Protocol.Body;
using UnityEngine;

public class SyncMonster : MonoBehaviour
{
    [Header("网络同步属性")]
    [SerializeField] float normalViewPosAccer = 20;
    [SerializeField] float fastlViewPosAccer = 30;
    [SerializeField] int viewPosThreshold = 10;
    [SerializeField] float closeEnough = 0.11f;
    [SerializeField] float syncPosAccer = 10f;

    /// <summary>
    /// Last state from Init or Sync. It is read on every physics step, so Init or Sync must run
    /// before the first FixedUpdate.
    /// </summary>
    private MonsterState currentState;
    private Animator animator;
    private List<Vector2> vectorList;

    private List<Vector2> currentPath;
    /// <summary>
    /// Index of the next waypoint in currentPath. When it equals Count, the walk is finished and
    /// the monster stays put.
    /// </summary>
    private int pathIndex = 0;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void Init(MonsterState monsterState)
    {
        currentState = monsterState;
        transform.position = currentState.pos.ToVector2();
    }

    private void FixedUpdate()
    {
         if (currentState.state == StateEnum.Death)
        {
            return;
        }

        if (currentPath != null && currentPath.Count > 0 && pathIndex < currentPath.Count)
        {
            Vector2 targetPosition = currentPath[pathIndex];
            // MoveTowards never overshoots the waypoint. At the default 0.02 s step the monster
            // covers 0.03 units per step.
            transform.position = Vector3.MoveTowards(transform.position, targetPosition, Time.fixedDeltaTime * 1.5f);

            Vector2 currentPosition = transform.position;
            Vector2 directionToTarget = (targetPosition - currentPosition).normalized;

            // A direction with x exactly 0 leaves the current facing unchanged.
            if (directionToTarget.x > 0)
            {
                transform.localScale = new Vector3(1, 1, 1);
            }
            else if (directionToTarget.x < 0)
            {
                transform.localScale = new Vector3(-1, 1, 1);
            }

            animator.SetBool("Run", directionToTarget.magnitude > 0);


            // The final waypoint counts as reached within 0.5 units, every other one within 0.2.
            if (pathIndex == currentPath.Count - 1)
            {
                if (Vector2.Distance(transform.position, targetPosition) <= 0.5f)
                {
                    pathIndex++;
                }

            }
            else
            {
                if (Vector2.Distance(transform.position, targetPosition) <= 0.2f)
                {
                    pathIndex++;
                }
            }

        }
        else
        {
            animator.SetBool("Run", false);
        }

    }
    private void SetAnimationDirection(Vector2 movement)
    {
        if (movement == Vector2.zero)
        {
            return;
        }

        if (movement.x > 0)
        {
            transform.localScale = new Vector3(1, 1, 1);
        }
        else
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }
    }

    public void Sync(MonsterState monsterState)
    {
        currentState = monsterState;

        // The state is stored before this check, so a Death or other state change still applies
        // when no new path is needed. The 0.5 threshold matches the final-waypoint tolerance, so a
        // finished walk is not restarted.
        if (Vector2.Distance(transform.position, monsterState.endPos.ToVector2()) <= 0.5f)
        {
            return;
        }

        // The out argument replaces vectorList with a new list each call, an empty one when no path
        // is found; the walk in progress then goes on.
        AStarMgr.Instance.FindVector2List(transform.position, monsterState.endPos.ToVector2(), out vectorList);

        if (vectorList.Count > 0 && !PathsAreEqual(currentPath, vectorList))
        {
            // Prepending the current position makes index 0 the spot where the monster already
            // stands. It is reached at once and the walk moves on to the real route.
            vectorList.Insert(0, transform.position);
            currentPath = vectorList;
            pathIndex = 0;
        }

    }

    /// <summary>
    /// A null current path returns false, so the first path is always taken. Two paths ending at
    /// the same point count as equal without comparing the rest, so a new route to the same
    /// destination keeps the walk in progress.
    /// </summary>
    private bool PathsAreEqual(List<Vector2> path1, List<Vector2> path2)
    {
        if (path1 == null)
        {
            return false;
        }

        if (path1[path1.Count - 1].Equals(path2[path2.Count - 1]))
        {
            return true;
        }

        if (path1.Count != path2.Count)
        {
            return false;
        }

        for (int i = 0; i < path1.Count; i++)
        {
            if (!path1[i].Equals(path2[i]))
            {
                return false;
            }
        }
        return true;
    }


    public void ChangeAni(int hp)
    {

        if (currentState != null && animator != null)
        {
            // Only exactly 0 counts as death. Any other value, negative included, plays Hit.
            if (hp == 0)
            {
                currentState.state = StateEnum.Death;
                animator.SetBool("Dead", true);
            }
            else
            {
                animator.SetTrigger("Hit");
            }
        }
        else
        {
            Debug.LogError("currentState or animator is null in ChangeAni()");
        }
    }


    public StateEnum GetState()
    {
        return currentState.state;
    }

    public long getMonsterId()
    {
        return currentState.id;
    }
}
