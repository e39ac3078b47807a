using UnityEngine;

namespace Carbon.Core.Math
{
    public static class RectExtensions
    {
        /// <summary>
        /// The four corners in order around the rect: (xMin, yMin), (xMax, yMin), (xMax, yMax),
        /// (xMin, yMax).
        /// </summary>
        public static Vector2[] GetBoxVertices(this Rect rect)
        {
            return new Vector2[]
            {
                new Vector2(rect.xMin, rect.yMin),
                new Vector2(rect.xMax, rect.yMin),
                new Vector2(rect.xMax, rect.yMax),
                new Vector2(rect.xMin, rect.yMax),
            };
        }
    }
}
