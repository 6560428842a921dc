/*
 * Tags a scene object with a goods Id and GoodsType; it holds data only.
 */
using UnityEngine;

public class GoodsInfo : MonoBehaviour
{
    public long Id;
    public GoodsType Type;
}
