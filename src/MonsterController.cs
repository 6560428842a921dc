/*
 * Stores the latest MonsterState passed to Sync and snaps the object to that position on each
 * physics step.
 */
using UnityEngine;
using System.Timers;
using Protocol.Body;
using Assets.Scripts._01Commd;

public class MonsterController : MonoBehaviour
{
    private MonsterState currentState;

    public void Sync(MonsterState state)
    {
        currentState = state;
      
    }

    
    private void FixedUpdate()
    {
        if (currentState != null)
        {
            transform.position = currentState.pos.ToVector2();
        }
    }


}
