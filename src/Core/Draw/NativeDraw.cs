using Carbon.Core.Unity;
using UnityEngine;

namespace Carbon.Core
{
    /// <summary>
    /// Breaks circles and cones into lines and polygons for the drawer. The context has already
    /// put the center or apex into its draw space, so the points go straight to the drawer (with
    /// the context, for its group and lifetime) rather than through the context, which would
    /// convert them a second time. Circles lie in the ground plane (x, z) in WorldSpace and in
    /// the screen plane (x, y) otherwise; cones lie in the ground plane.
    /// </summary>
    public static class NativeDraw
    {
        private static UnityDebugDraw Drawer => (UnityDebugDraw)DebugDraw.Instance;

        public static void DrawCircle(Vector3 center, float radius, float lineWidth, uint rgba, int numVertices, UnityDebugDrawContext context)
        {
            Vector3[] points = GetCirclePoints(center, radius, numVertices, context.DrawSpace);
            for (int i = 0; i < points.Length; ++i)
            {
                Drawer.DrawLine(points[i], points[(i + 1) % points.Length], lineWidth, rgba, context);
            }
        }

        public static void DrawFilledCircle(Vector3 center, float radius, uint rgba, int numVertices, UnityDebugDrawContext context)
        {
            Drawer.DrawFilledPolygon(GetCirclePoints(center, radius, numVertices, context.DrawSpace), rgba, context);
        }

        /// <summary>
        /// A flat cone (a circle sector) from apex, facing direction2D's forward, angleRadians
        /// wide in all: two edges and an arc of numVertices lines.
        /// </summary>
        public static void DrawCone(Vector3 apex, Quaternion direction2D, float radius, float angleRadians, float lineWidth, uint rgba, int numVertices, UnityDebugDrawContext context)
        {
            float halfAngleDegrees = angleRadians * 0.5f * Mathf.Rad2Deg;
            float stepDegrees = (angleRadians * Mathf.Rad2Deg) / numVertices;

            Vector3 previous = apex + direction2D * (Quaternion.AngleAxis(-halfAngleDegrees, Vector3.up) * Vector3.forward) * radius;
            Drawer.DrawLine(apex, previous, lineWidth, rgba, context);
            for (int i = 1; i <= numVertices; ++i)
            {
                Quaternion turn = Quaternion.AngleAxis(-halfAngleDegrees + stepDegrees * i, Vector3.up);
                Vector3 point = apex + direction2D * (turn * Vector3.forward) * radius;
                Drawer.DrawLine(previous, point, lineWidth, rgba, context);
                previous = point;
            }
            Drawer.DrawLine(previous, apex, lineWidth, rgba, context);
        }

        private static Vector3[] GetCirclePoints(Vector3 center, float radius, int numVertices, DebugDraw.DrawCoordinates drawSpace)
        {
            // Every space but WorldSpace has been turned into screen pixels by the context.
            bool screenPlane = drawSpace != DebugDraw.DrawCoordinates.WorldSpace;

            var points = new Vector3[numVertices];
            for (int i = 0; i < numVertices; ++i)
            {
                float angle = (2.0f * Mathf.PI * i) / numVertices;
                float a = Mathf.Cos(angle) * radius;
                float b = Mathf.Sin(angle) * radius;
                points[i] = center + (screenPlane ? new Vector3(a, b, 0.0f) : new Vector3(a, 0.0f, b));
            }

            return points;
        }
    }
}
