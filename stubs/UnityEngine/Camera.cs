// Stand-in for the Unity engine (not Unity's code): Camera (viewport, lenses, command buffers per event; nothing is rendered).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> sCameras = new List<Camera>();

        private readonly Dictionary<CameraEvent, List<CommandBuffer>> mCommandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

        public Camera()
        {
            sCameras.Add(this);
        }

        // The enabled cameras of active objects.
        public static Camera[] allCameras => sCameras.FindAll(c => c != null && c.isActiveAndEnabled).ToArray();

        // The first enabled camera tagged "MainCamera".
        public static Camera main => sCameras.Find(c => c != null && c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        // The viewport, as fractions of the screen.
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public int pixelWidth => (int)(rect.width * Screen.width);

        public int pixelHeight => (int)(rect.height * Screen.height);

        public float aspect => pixelWidth / (float)pixelHeight;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        // Vertical, in degrees.
        public float fieldOfView { get; set; } = 60f;

        // In millimetres.
        public Vector2 sensorSize { get; set; } = new Vector2(36f, 24f);

        // In millimetres; tied to fieldOfView through the sensor height.
        public float focalLength => sensorSize.y * 0.5f / (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);

        // x and y as fractions of the camera's viewport (0..1 across its view at that depth), z the
        // distance in front of the camera along its forward axis.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = local.z * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
            float halfWidth = halfHeight * aspect;
            return new Vector3((local.x / halfWidth + 1f) * 0.5f, (local.y / halfHeight + 1f) * 0.5f, local.z);
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (!mCommandBuffers.TryGetValue(evt, out var buffers))
            {
                buffers = new List<CommandBuffer>();
                mCommandBuffers.Add(evt, buffers);
            }
            buffers.Add(buffer);
        }

        // Removes every occurrence of the buffer at that event.
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (mCommandBuffers.TryGetValue(evt, out var buffers))
            {
                buffers.RemoveAll(b => b == buffer);
            }
        }

        public CommandBuffer[] GetCommandBuffers(CameraEvent evt)
        {
            return mCommandBuffers.TryGetValue(evt, out var buffers) ? buffers.ToArray() : new CommandBuffer[0];
        }

        internal override void StandInDestroy()
        {
            sCameras.Remove(this);
            base.StandInDestroy();
        }

        internal static void StandInReset()
        {
            sCameras.Clear();
        }
    }
}
