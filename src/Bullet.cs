/*
 * Moves a pooled bullet in a straight line from its BulletState start toward its end position. It
 * hands the bullet back to FightMgr's pool after two seconds, or when it enters the trigger of a
 * SyncMonster that is not dead. Init must run after each take from the pool, because it resets the
 * lifetime counter, the position and the direction.
 */
using Assets.Scripts._01Commd;
using Protocol.Body;
using UnityEngine;

public class Bullet : MonoBehaviour
{

    public  BulletState bulletState;
    private Vector2 direction;
    private float speed;

    private float destroyTime = 2f;
    private float destroyTimeCounter;

    public void Init(BulletState state)
    {
        if (state == null)
        {
            Debug.LogError("BulletState is null.");
            return;
        }

        bulletState = state;
        destroyTimeCounter = 0f;
        transform.position = Ex.ToVector2(state.StartPos);
        // EndPos sets only the direction; the bullet flies past it until its lifetime ends.
        direction = (Ex.ToVector2(state.EndPos) - Ex.ToVector2(state.StartPos)).normalized;
        speed = state.Speed; // 使用 BulletState 中的速度
    }

    void Update()
    {
        if (bulletState == null)
        {
            Debug.LogError("BulletState is null in Update.");
            FightMgr.Instance.ReturnBullet(this); // 将子弹返回对象池
            return;
        }

        float deltaTime = Time.deltaTime;  // 直接计算增量时间
        transform.position += (Vector3)(direction * speed * deltaTime);

        destroyTimeCounter += deltaTime;
        if (destroyTimeCounter > destroyTime)
        {
            FightMgr.Instance.ReturnBullet(this); // 将子弹返回对象池
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        SyncMonster monster = collision.GetComponent<SyncMonster>();
        if (monster != null && monster.GetState() != StateEnum.Dead)
        {
            FightMgr.Instance.ReturnBullet(this);
        }
    }
}
