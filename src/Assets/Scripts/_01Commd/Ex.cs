/*
 * Extension methods convert between Unity vectors and the protocol's NetVector2 by copying x and y
 * field by field.
 */
using Protocol.Body;
using UnityEngine;

namespace Assets.Scripts._01Commd
{
    public static class Ex
    {
        public static Vector2 ToVector2(this NetVector2 netVector2)
        {
            return new Vector2(netVector2.x, netVector2.y);
        }

        /// <summary>
        /// The z component of the Vector3 is dropped.
        /// </summary>
        public static NetVector2 ToNetVector2(this Vector3 vector3)
        {
            return new NetVector2(vector3.x, vector3.y);
        }

        public static NetVector2 ToNetVector2(this Vector2 vector2)
        {
            return new NetVector2(vector2.x, vector2.y);
        }
    }
}
