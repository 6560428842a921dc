/*
 * Marks a weapon lying on the ground. It holds the server's WeaponObject, which RoleController
 * reads when the weapon's trigger is entered.
 */
using UnityEngine;
using Protocol;
using Protocol.Body;

public class Weapon : MonoBehaviour
{
    public Protocol.Body.WeaponObject weapon;

    public Collider2D Collider2D;

    public void Init(Protocol.Body.WeaponObject weapon)
    {
        this.weapon = weapon;
        Collider2D = GetComponent<Collider2D>();
    }

}
