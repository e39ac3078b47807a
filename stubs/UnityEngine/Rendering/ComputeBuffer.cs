// Stand-in for the Unity engine (not Unity's code): ComputeBuffer holding its bytes in memory.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's ComputeBuffer, which holds its data in GPU memory and can read it back with
    /// GetData, this stub keeps the bytes in a managed array and has no way to read them.
    /// </summary>
    public sealed class ComputeBuffer : IDisposable
    {
        private byte[] mData;

        public ComputeBuffer(int count, int stride)
        {
            if (count <= 0)
            {
                throw new ArgumentException("Attempting to create a zero length compute buffer", nameof(count));
            }
            if (stride <= 0 || stride % 4 != 0)
            {
                throw new ArgumentException("ComputeBuffer stride must be a positive multiple of 4.", nameof(stride));
            }
            this.count = count;
            this.stride = stride;
            mData = new byte[count * stride];
        }

        public int count { get; }
        public int stride { get; }

        // Copies the array's bytes to the start of the buffer.
        public void SetData(Array data)
        {
            int bytes = ByteSize(data);
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(handle.AddrOfPinnedObject(), mData, 0, bytes);
            }
            finally
            {
                handle.Free();
            }
        }

        public void Release()
        {
            mData = null;
        }

        public void Dispose()
        {
            Release();
        }

        private int ByteSize(Array data)
        {
            if (mData == null)
            {
                throw new InvalidOperationException("The ComputeBuffer has been released.");
            }
            int bytes = data.Length * Marshal.SizeOf(data.GetType().GetElementType());
            if (bytes > mData.Length)
            {
                throw new ArgumentException("Accessing " + bytes + " bytes at offset 0 for a ComputeBuffer of size " + mData.Length + " bytes is not possible.");
            }
            return bytes;
        }
    }
}
