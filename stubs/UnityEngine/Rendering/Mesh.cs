// Stand-in for the Unity engine (not Unity's code): Mesh data (vertices, normals, uv, triangles) with Unity's checks.
using System;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] mVertices = new Vector3[0];
        private Vector3[] mNormals = new Vector3[0];
        private Vector2[] mUV = new Vector2[0];
        private int[] mTriangles = new int[0];

        // The getters return copies, as Unity does.
        public Vector3[] vertices
        {
            get { return (Vector3[])mVertices.Clone(); }
            set
            {
                foreach (int index in mTriangles)
                {
                    if (index >= value.Length)
                    {
                        Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                        return;
                    }
                }
                mVertices = (Vector3[])value.Clone();
                // Channels that are present follow the new vertex count.
                if (mNormals.Length != 0) Array.Resize(ref mNormals, mVertices.Length);
                if (mUV.Length != 0) Array.Resize(ref mUV, mVertices.Length);
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])mNormals.Clone(); }
            set { mNormals = SetChannel("normals", mNormals, value); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])mUV.Clone(); }
            set { mUV = SetChannel("uv", mUV, value); }
        }

        // A channel must be empty or as long as the vertices; otherwise the old one is kept.
        private T[] SetChannel<T>(string channel, T[] old, T[] value)
        {
            if (value.Length != 0 && value.Length != mVertices.Length)
            {
                Debug.LogError("Mesh." + channel + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return old;
            }
            return (T[])value.Clone();
        }

        // Rejected (with an error logged, the old triangles kept) when the count is not a multiple
        // of 3 or an index is outside the vertices.
        public int[] triangles
        {
            get { return (int[])mTriangles.Clone(); }
            set
            {
                if (value.Length % 3 != 0)
                {
                    Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                    return;
                }
                foreach (int index in value)
                {
                    if (index < 0 || index >= mVertices.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + value.Length + ", VertexCount: " + mVertices.Length);
                        return;
                    }
                }
                mTriangles = (int[])value.Clone();
            }
        }
    }
}
