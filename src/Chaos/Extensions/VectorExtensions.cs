using UnityEngine;

namespace Chaos.Extensions
{
    public static class VectorExtensions
    {
        /// <summary>
        /// Clamps each component of the vector between min and max.
        /// </summary>
        public static Vector2 Clamp(this Vector2 v, float min, float max)
        {
            return new Vector2(Mathf.Clamp(v.x, min, max), Mathf.Clamp(v.y, min, max));
        }
    }
}
