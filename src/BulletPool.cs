/*
 * Prewarms poolSize inactive copies of bulletPrefab on Awake and hands them out first in, first
 * out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BulletPool : MonoBehaviour
{
    public static BulletPool Instance;
    [SerializeField] private GameObject bulletPrefab;
    private Queue<GameObject> bulletPool;
    [SerializeField] private int poolSize = 20;
    void Awake()
    {
        Instance = this;
        InitializePool();
    }

    private void InitializePool()
    {
        bulletPool = new Queue<GameObject>();

        for (int i = 0; i < poolSize; i++)
        {
            GameObject bullet = Instantiate(bulletPrefab);
            bullet.SetActive(false);
            bulletPool.Enqueue(bullet);
        }
    }

    public GameObject GetFromPool()
    {
        if (bulletPool.Count > 0)
        {
            GameObject bullet = bulletPool.Dequeue();
            bullet.SetActive(true);
            return bullet;
        }
        else
        {
            // When the queue is empty a new, already active copy is made; it joins the queue only
            // through ReturnToPool, so the pool can grow past poolSize.
            return Instantiate(bulletPrefab);
        }
    }

    public void ReturnToPool(GameObject bullet)
    {
        bullet.SetActive(false);
        bulletPool.Enqueue(bullet);
    }
}
