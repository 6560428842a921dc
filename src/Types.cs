/*
 * Declares NodeType, with Walk and Stop, and GoodsType, whose only member is Weapon.
 */
using UnityEngine;

public enum NodeType
{
    Walk,
    Stop,
}
public enum GoodsType
{
    Weapon,
}
