// Stand-in for the Unity engine (not Unity's code): GeometryUtility (frustum planes and box tests).
using System;

namespace UnityEngine
{
    public static class GeometryUtility
    {
        // Planes of the frustum of a world-to-clip matrix (projection * view), in the order
        // left, right, bottom, top, near, far, with normals pointing into the frustum.
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            Vector4 r0 = worldToProjectionMatrix.GetRow(0);
            Vector4 r1 = worldToProjectionMatrix.GetRow(1);
            Vector4 r2 = worldToProjectionMatrix.GetRow(2);
            Vector4 r3 = worldToProjectionMatrix.GetRow(3);
            return new[]
            {
                ToPlane(r3 + r0),
                ToPlane(r3 - r0),
                ToPlane(r3 + r1),
                ToPlane(r3 - r1),
                ToPlane(r3 + r2),
                ToPlane(r3 - r2),
            };
        }

        private static Plane ToPlane(Vector4 p)
        {
            Vector3 n = new Vector3(p.x, p.y, p.z);
            float length = n.magnitude;
            return new Plane(n / length, p.w / length);
        }

        // False when the box lies wholly behind (on the negative side of) any of the planes.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center;
            Vector3 e = bounds.extents;
            for (int i = 0; i < planes.Length; i++)
            {
                Vector3 n = planes[i].normal;
                float radius = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (planes[i].GetDistanceToPoint(c) + radius < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
