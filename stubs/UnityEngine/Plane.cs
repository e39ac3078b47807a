// Stand-in for the Unity engine (not Unity's code): Plane (points p with Dot(normal, p) + distance = 0).
using System;

namespace UnityEngine
{
    public struct Plane : IEquatable<Plane>
    {
        private Vector3 m_Normal;
        private float m_Distance;

        public Plane(Vector3 inNormal, float d)
        {
            m_Normal = Vector3.Normalize(inNormal);
            m_Distance = d;
        }

        // The normal follows the winding: normalized Cross(b - a, c - a), so a clockwise
        // triangle seen from the front faces the viewer in Unity's left-handed space.
        public Plane(Vector3 a, Vector3 b, Vector3 c)
        {
            m_Normal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
            m_Distance = -Vector3.Dot(m_Normal, a);
        }

        public Vector3 normal => m_Normal;

        // Signed distance: positive on the side the normal points to.
        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(m_Normal, point) + m_Distance;

        public bool Equals(Plane other) => m_Normal.Equals(other.m_Normal) && m_Distance.Equals(other.m_Distance);
        public override bool Equals(object obj) => obj is Plane other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(m_Normal, m_Distance);
        public override string ToString() => $"(normal:{m_Normal}, distance:{m_Distance:F2})";
    }
}
