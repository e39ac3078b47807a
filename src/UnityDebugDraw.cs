using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Math;
using Carbon.Core.XForm;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Rendering;
using UnityProfilerMarker = UnityEngine.Profiling.CustomSampler;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Draw context that converts input points into the space the Unity drawer expects before
    /// forwarding them.
    /// </summary>
    public class UnityDebugDrawContext : DebugDrawContext
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TransformCoordSpace(ref Vector3 v)
        {
            // An unknown space is logged and the point is left unchanged.
            switch(DrawSpace)
            {
                default:
                    Log.Error("No support for draw coord space of: " + DrawSpace);
                    break;

                case DebugDraw.DrawCoordinates.ScreenSpacePixel:
                {
                    v.z = 0.0f;
                }
                break;

                case DebugDraw.DrawCoordinates.ScreenSpaceFraction:
                {
                    // Fractions 0..1 become pixels; example: x 0.5 on a 1920-wide screen gives
                    // 960.
                    v.x *= Screen.width;
                    v.y *= Screen.height;
                    v.z = 0.0f;
                }
                break;

                case DebugDraw.DrawCoordinates.WorldSpace: break;

                case DebugDraw.DrawCoordinates.ToCameraNormalized2D:
                {
                    // Goes through the camera to a fractional screen position, then to pixels like
                    // ScreenSpaceFraction.
                    v = DebugDraw.Instance.ToCameraFractionalScreenSpace(XForm3D.CreateTranslation(v)).Translation();
                    v.x *= Screen.width;
                    v.y *= Screen.height;
                    v.z = 0.0f;
                }
                break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawLine(Vector3 v1, Vector3 v2, float lineWidth, uint rgba)
        {
            TransformCoordSpace(ref v1);
            TransformCoordSpace(ref v2);

            ((UnityDebugDraw)DebugDraw.Instance).DrawLine(v1, v2, lineWidth, rgba, this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawFilledPolygon(Vector3[] points, uint rgba)
        {
            // Converts the caller's array in place, so the points are changed after the call.
            for(int i = 0; i < points.Length; ++i)
            { TransformCoordSpace(ref points[i]); }

            ((UnityDebugDraw)DebugDraw.Instance).DrawFilledPolygon(points, rgba, this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawCircle(Vector3 center, float radius, float lineWidth, uint rgba, int numVertices = 16)
        {
            TransformCoordSpace(ref center);

            NativeDraw.DrawCircle(center, radius, lineWidth, rgba, numVertices, this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawFilledCircle(Vector3 center, float radius, uint rgba, int numVertices = 16)
        {
            TransformCoordSpace(ref center);

            NativeDraw.DrawFilledCircle(center, radius, rgba, numVertices, this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawAxisAlignedRect(Rect rect, float height, uint rgba)
        {
            Vector2[] points = rect.GetBoxVertices();
            // Rect x and y become world x and z at the given height, giving a flat horizontal
            // quad.
            Vector3[] pointVec = new Vector3[]
            {
                new Vector3(points[0].x, height, points[0].y),
                new Vector3(points[1].x, height, points[1].y),
                new Vector3(points[2].x, height, points[2].y),
                new Vector3(points[3].x, height, points[3].y),
            };

            DrawFilledPolygon(pointVec, rgba);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawRect(Vector3 bottomMidpoint, Quaternion direction2D, float length, float width, float lineWidth, uint rgba)
        {
            // A triangle, not a rectangle: base of the given width and apex length ahead.
            var bottomLeft  = new Vector3(-width/2f, 0, 0);
            var bottomRight = new Vector3(+width/2f, 0, 0);
            var topMid      = new Vector3(0,         0, length);

            // Turns the direction 90 degrees about up before it is applied to the local points.
            direction2D = Quaternion.AngleAxis(90, Vector3.up) * direction2D;
            bottomLeft = direction2D * bottomLeft + bottomMidpoint;
            bottomRight = direction2D * bottomRight + bottomMidpoint;
            topMid = direction2D * topMid + bottomMidpoint;

            // Each line converts its points again, so the points must not already be in the draw
            // space.
            DrawLine(bottomLeft,  bottomRight, lineWidth, rgba);
            DrawLine(bottomLeft,  topMid,      lineWidth, rgba);
            DrawLine(bottomRight, topMid,      lineWidth, rgba);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawCone(Vector3 apex, Quaternion direction2D, float radius, float angleRadians, float lineWidth, uint rgba, int numVertices = 16)
        {
            TransformCoordSpace(ref apex);

            NativeDraw.DrawCone(apex, direction2D, radius, angleRadians, lineWidth, rgba, numVertices, this);
        }
    }

    /// <summary>
    /// Collects debug geometry into per-opacity groups, each with per-thread staged and output
    /// vertex lists.
    /// </summary>
    public sealed class UnityDebugDraw : DebugDraw
    {
        private const int kInitialThreads            = 2;
        private const int kInitialDurationGroupCapacity = 8;
        private const int kTooManyDurationGroups     = 50;
        private const int kInitialVertexCapacity     = 256;
        private const int kInitialMeshCapacity       = 3;

        // Unity has a 16 bit index buffer on index buffer 0.
        //   Each mesh using the same material gets an ID and the lowest of the IDs wins.
        // Unity generates large Meshes by packing tris out to a 16-bit index buffer and then
        // merging them at the end. This is very good for draw calls and very bad.
        //
        // So, 16bit max value / 4 verts per quad == 16383.75 == ~16383
        //     16383   *   4 == 65532
        //
        // Two big tris is about 65532 total verts... But it's possible to ask for something
        //   really big, so it's safe to just rubber-stamp this.
        // Off by 2 since we use two extra indices for line drawing.
        //
        private const int kMaxVertices = 64998;

        private List<Vector3>           mVertexScratchpad        = new List<Vector3>(kInitialVertexCapacity);
        private List<DebugDrawGroup>    mGroups                  = new List<DebugDrawGroup>(kInitialDurationGroupCapacity);
        private List<DurationDrawGroup> mDurationGroups          = new List<DurationDrawGroup>(kInitialThreads);
        private Dictionary<int, int>    mThreadIdToGroupSubIndex = new Dictionary<int, int>(kInitialThreads);
        private List<bool>              mThreadInTick            = new List<bool>();
        private object                  mLockObject              = new object();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int ReserveGroupSubIndexForThread(int threadId)
        {

            // The cache, the tick flags and the groups' lists are shared across threads, so reads
            // and writes stay under the lock.
            lock(mLockObject)
            {
                int subIndex;
                if(!mThreadIdToGroupSubIndex.TryGetValue(threadId, out subIndex))
                {
                    // A thread's first reservation since BeginTick takes the next slot after those
                    // taken this tick; the slot indexes mThreadInTick and every group's staged and
                    // output lists.
                    subIndex = mThreadIdToGroupSubIndex.Count;
                    mThreadIdToGroupSubIndex.Add(threadId, subIndex);

                    while(mThreadInTick.Count <= subIndex)
                    {
                        mThreadInTick.Add(false);
                    }

                    foreach(var group in mGroups)
                    {
                        AddThreadSlots(group, subIndex);
                    }
                }

                return subIndex;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DebugDrawContext CreateScopedDrawContext(DrawCoordinates drawSpace, DrawOpacity opacity, float secondsToLive = 0.0f)
        {
            // Zero or negative lifetime means the shapes are dropped at the end of the frame.
            if(secondsToLive <= 0.0f)
            {
                return new UnityDebugDrawContext
                {
                    DiscardAtEndOfFrame = true,
                    GroupIndex          = GetGroupIndex(opacity, drawSpace),
                    DrawSpace           = drawSpace,
                    InternalCameraEvent = GetCameraEvent(opacity),

                    ThreadId            = Clock.ThreadId,
                };
            }

            // This code is a bit non-obvious, here's how it works:
            //
            // Each thread gets a certain SubIndex based on it's position in the pseudo-tick loop,
            // and that entry is cached in mThreadIdToGroupSubIndex.
            //
            // Main thread allocated before the Loop opens up a sub-index.
            //
            // Then, other threads like it to the tick to prevent thrash on the thread ID cache ;-)
            //   (This is just a quick, dumb cleanup-heavy approach; maybe we've got robust threads at the end of the system.)
            //

            int threadId = Clock.ThreadId;

            return new UnityDebugDrawContext
            {
                DiscardAtEndOfFrame = false,
                StartTime           = Clock.NowNS,
                Milliseconds        = (int)(secondsToLive * 1000.0f),


                // We must reserve the subindex, which may write to the cache table, so we can't just
                //   do that during the render loop.
                SubIndex            = ReserveGroupSubIndexForThread(threadId),

                ThreadId            = threadId,
                GroupIndex          = GetGroupIndex(opacity, drawSpace),
                DrawSpace           = drawSpace,
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UnityDebugDrawContext CreateScopedUnityDrawContext(DrawCoordinates drawSpace, DrawOpacity opacity, float secondsToLive = 0.0f)
        {
            return (UnityDebugDrawContext)CreateScopedDrawContext(drawSpace, opacity, secondsToLive);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void InternalOnEndContextScope(DebugDrawContext context)
        { /* nop */ }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void BeginTick()
        {
            ClearOldDurations();

            lock(mLockObject)
            {
                mThreadIdToGroupSubIndex.Clear();

                if(mDurationGroups.Count == 0)
                {
                    mDurationGroups.Add(new DurationDrawGroup
                    {
                        MilliSecondsToLive = -1,
                        StartSystemTick    = -1,
                        GroupIndex         = -1,
                        Colors             = new List<Color32>(),
                        Verts              = new List<Vector3>(),
                        ThreadId           = Clock.ThreadId,
                    });
                }

                // The main thread takes slot 0 again each tick, before any partial tick takes one.
                ReserveGroupSubIndexForThread(Clock.ThreadId);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void EndTick()
        { /* nop */ }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void BeginPartialTick()
        {
            lock(mLockObject)
            {
                if(mThreadInTick == null)
                {
                    mThreadInTick = new List<bool>();
                }


                // Only a thread's first partial tick or timed context since BeginTick takes a slot.
                ReserveGroupSubIndexForThread(Clock.ThreadId);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void EndPartialTick()
        {
            lock (mLockObject)
            {
                // Throws if this thread took no slot since the last cache clear.
                mThreadInTick[mThreadIdToGroupSubIndex[Clock.ThreadId]] = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ClearStaged()
        {
            lock(mLockObject)
            {
                foreach(var group in mGroups)
                {
                    for(int i = 0; i < group.StagedVertsByThread.Count; ++i)
                    {
                        group.StagedVertsByThread[i].Clear();
                        group.StagedColorsByThread[i].Clear();
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Present()
        {

            // Each thread has it's own block, each block forms a quad, so the max we can have is 16k duration primitives.

            lock(mLockObject)
            {
                foreach(var group in mGroups)
                {
                    int totalVerts;
                    {
                        totalVerts = 0;
                        for(int i = 0; i < group.OutputVertsByThread.Count; ++i)
                        {
                            totalVerts += group.OutputVertsByThread[i].Count;
                        }

                        // Slot 0 is the main thread's staging and is always present.
                        totalVerts += group.StagedVertsByThread[0].Count;

                        for(int i = 1; i < group.StagedVertsByThread.Count; ++i)
                        {
                            totalVerts += group.StagedVertsByThread[i].Count;
                        }
                    }


                    // Ok gross, the staged output for the main thread is the first element, which means
                    //    _if_ we didn't do a partial tick majority of the time we'd iterate _multiple_ sub-lists
                    //    which are empty and costs extra framerate. If we never do paritals we can skip that
                    //    iteration which saves us framerate on an empty list.

                    int activeQuads = 0;
                    {
                        // Counts the slots up to the highest one marked done this tick; it stays 0
                        // when no thread finished a partial tick.
                        for(int i = mThreadInTick.Count - 1; i >= 0; --i)
                        {
                            if(mThreadInTick[i])
                            {
                                activeQuads = i + 1;
                                break;
                            }
                        }
                        for (int i = 0; i < group.OutputVertsByThread.Count; ++i)
                        {
                            group.OutputVertsByThread[i].Clear();
                            group.GeneratedColorsByThread[i].Clear();
                        }

                        // Slot 0 moves from staging to output every Present, whatever partial
                        // ticks did.
                        if (group.StagedVertsByThread[0].Count > 0)
                        {
                            group.OutputVertsByThread[0].AddRange(group.StagedVertsByThread[0]);
                            group.GeneratedColorsByThread[0].AddRange(group.StagedColorsByThread[0]);

                            group.StagedVertsByThread[0].Clear();
                            group.StagedColorsByThread[0].Clear();
                        }

                        group.CommandBuffer.Clear();
                    }

                    for(int i = 1; i < activeQuads; ++i)
                    {
                        if(group.StagedVertsByThread[i].Count > 0)
                        {
                            group.OutputVertsByThread[i].AddRange(group.StagedVertsByThread[i]);
                            group.GeneratedColorsByThread[i].AddRange(group.StagedColorsByThread[i]);

                            group.StagedVertsByThread[i].Clear();
                            group.StagedColorsByThread[i].Clear();
                        }
                    }
                }


                // Shapes with a lifetime are output on every Present until ClearOldDurations drops
                // them.
                foreach(var duration in mDurationGroups)
                {
                    if(duration.GroupIndex >= 0)
                    {
                        mGroups[duration.GroupIndex].OutputVertsByThread[0].AddRange(duration.Verts);
                        mGroups[duration.GroupIndex].GeneratedColorsByThread[0].AddRange(duration.Colors);
                    }
                }

                {
                    // Ideally we'd just clear out the range needed, but clearing the entirety
                    //   of the list works.
                    for (int i = 0; i < mThreadInTick.Count; ++i)
                    { mThreadInTick[i] = false; }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GetGroupIndex(DrawOpacity opacity, DrawCoordinates drawSpace)
        {
            int i;
            // Groups are indexed by the opacity enum value; missing groups up to it are created in
            // order.
            int groupIndex = (int)opacity;

            // Any thread may create a context, and Present walks the groups, so under the lock.
            lock(mLockObject)
            {
                for(i = mGroups.Count; i <= groupIndex; i++)
                {
                    // Every created group receives the caller's draw space, even those made only to
                    // fill the gap.
                    CreateDebugDrawGroup((DrawOpacity)i, drawSpace, GetCameraEvent((DrawOpacity)i));
                }
            }

            return groupIndex;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateDebugDrawGroup(DrawOpacity opacity, DrawCoordinates drawSpace, CameraEvent camEvent)
        {
            var mat = ((Material)(DebugDraw.GetOpacityMat(opacity, this)));

            var debugDrawGroup = new DebugDrawGroup
            {
                Mat            = mat,
                Shader         = mat.shader,

                // We need a vertex list per-thread.
                OutputVertsByThread         = new List<List<Vector3>>(kInitialThreads) { new List<Vector3>(), new List<Vector3>() },
                GeneratedColorsByThread     = new List<List<Color32>>(kInitialThreads) { new List<Color32>(), new List<Color32>() },

                // We need a vertex list per-thread.
                StagedVertsByThread         = new List<List<Vector3>>(kInitialThreads) { new List<Vector3>(), new List<Vector3>() },
                StagedColorsByThread        = new List<List<Color32>>(kInitialThreads) { new List<Color32>(), new List<Color32>() },
                Meshes                      = new List<Mesh>(kInitialMeshCapacity),

                CommandBuffer               = new CommandBuffer { name = mat.shader.name + "_DebugDraw" }
            };

            // Group position must equal the opacity value, because GetGroupIndex indexes by it.
            if(mGroups.Count != (int)opacity)
            {
                Log.Error("Opacities must be in proper order!");
            }

            // A group made after partial ticks took slots gets lists for those slots too.
            AddThreadSlots(debugDrawGroup, mThreadInTick.Count - 1);

            mGroups.Add(debugDrawGroup);
        }

        /// <summary>
        /// Grows the group's staged and output lists so that they have an entry for slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddThreadSlots(DebugDrawGroup group, int slot)
        {
            while(group.StagedVertsByThread.Count <= slot)
            {
                group.StagedVertsByThread.Add(new List<Vector3>());
                group.StagedColorsByThread.Add(new List<Color32>());
                group.OutputVertsByThread.Add(new List<Vector3>());
                group.GeneratedColorsByThread.Add(new List<Color32>());
            }
        }

        /// <summary>
        /// The duration group holding the shapes of a context with a lifetime: one per start time,
        /// lifetime, group and thread, made on the first shape. Call under the lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DurationDrawGroup ReserveDurationGroup(DebugDrawContext context)
        {
            foreach(var duration in mDurationGroups)
            {
                if(duration.StartSystemTick == context.StartTime && duration.MilliSecondsToLive == context.Milliseconds &&
                   duration.GroupIndex == context.GroupIndex && duration.ThreadId == context.ThreadId)
                {
                    return duration;
                }
            }

            var created = new DurationDrawGroup
            {
                MilliSecondsToLive = context.Milliseconds,
                StartSystemTick    = context.StartTime,
                GroupIndex         = context.GroupIndex,
                ThreadId           = context.ThreadId,
                Colors             = new List<Color32>(),
                Verts              = new List<Vector3>(),
            };
            mDurationGroups.Add(created);
            return created;
        }

        /// <summary>
        /// Drops the duration groups whose lifetime has run out by now. The first duration group
        /// (lifetime -1) holds no shapes and is kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearOldDurations()
        {
            lock(mLockObject)
            {
                long now = Clock.NowNS;
                mDurationGroups.RemoveAll(duration => duration.MilliSecondsToLive >= 0 &&
                    now - duration.StartSystemTick >= duration.MilliSecondsToLive * 1000000L);
            }
        }

        /// <summary>
        /// The camera event a group's command buffer runs at: ShapesNoDepthOccludeTernary, the
        /// only opacity, is drawn over everything, so after everything.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static CameraEvent GetCameraEvent(DrawOpacity opacity)
        {
            return CameraEvent.AfterEverything;
        }

        /// <summary>
        /// Stages a line as one quad lineWidth wide: across the line in the screen plane, or level
        /// with the ground in world space (across the z axis for a vertical line).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawLine(Vector3 v1, Vector3 v2, float lineWidth, uint rgba, DebugDrawContext context)
        {
            Vector3 axis = context.DrawSpace == DrawCoordinates.WorldSpace ? Vector3.up : Vector3.forward;
            Vector3 side = Vector3.Cross(v2 - v1, axis).normalized;
            if(side == Vector3.zero)
            {
                side = Vector3.Cross(v2 - v1, Vector3.forward).normalized;
            }
            side *= lineWidth * 0.5f;

            lock(mLockObject)
            {
                mVertexScratchpad.Clear();
                mVertexScratchpad.Add(v1 - side);
                mVertexScratchpad.Add(v1 + side);
                mVertexScratchpad.Add(v2 + side);
                mVertexScratchpad.Add(v2 - side);
                StageVertices(mVertexScratchpad, rgba, context);
            }
        }

        /// <summary>
        /// Stages a convex polygon as a fan of quads from its first point, each covering two of
        /// the fan's triangles; a last lone triangle repeats its final point. Four points give one
        /// quad of those points.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawFilledPolygon(Vector3[] points, uint rgba, DebugDrawContext context)
        {
            lock(mLockObject)
            {
                mVertexScratchpad.Clear();
                for(int i = 1; i + 1 < points.Length; i += 2)
                {
                    mVertexScratchpad.Add(points[0]);
                    mVertexScratchpad.Add(points[i]);
                    mVertexScratchpad.Add(points[i + 1]);
                    mVertexScratchpad.Add(points[Mathf.Min(i + 2, points.Length - 1)]);
                }
                StageVertices(mVertexScratchpad, rgba, context);
            }
        }

        /// <summary>
        /// Adds the vertices, each with the colour unpacked from rgba (r in the low byte), to the
        /// calling thread's staged lists of the context's group (slot 0 for a thread without a
        /// slot), or to the context's duration group when its shapes have a lifetime. Call under
        /// the lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StageVertices(List<Vector3> verts, uint rgba, DebugDrawContext context)
        {
            var colour = new Color32((byte)rgba, (byte)(rgba >> 8), (byte)(rgba >> 16), (byte)(rgba >> 24));

            List<Vector3> stagedVerts;
            List<Color32> stagedColors;
            if(context.DiscardAtEndOfFrame)
            {
                mThreadIdToGroupSubIndex.TryGetValue(Clock.ThreadId, out int slot);
                stagedVerts  = mGroups[context.GroupIndex].StagedVertsByThread[slot];
                stagedColors = mGroups[context.GroupIndex].StagedColorsByThread[slot];
            }
            else
            {
                var duration = ReserveDurationGroup(context);
                stagedVerts  = duration.Verts;
                stagedColors = duration.Colors;
            }

            stagedVerts.AddRange(verts);
            for(int i = 0; i < verts.Count; ++i)
            {
                stagedColors.Add(colour);
            }
        }

        #region Utility functions

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static uint UnityColorToRGBA(Color color)
        {
            Color32 color32 = color;
            return (uint)((int)color32.r | (int)color32.g << 8 | (int)color32.b << 16 | (int)color32.a << 24);
        }
        #endregion

        #region DebugDrawGroup

        private class DebugDrawGroup
        {
            public Material                            Mat;
            public Shader                              Shader;
            public List<List<Vector3>>                 OutputVertsByThread;
            public List<List<Color32>>                 GeneratedColorsByThread;
            public List<List<Vector3>>                 StagedVertsByThread;
            public List<List<Color32>>                 StagedColorsByThread;
            public List<Mesh>                          Meshes;
            public CommandBuffer                       CommandBuffer;
        }

        private class DurationDrawGroup
        {
            public int                  MilliSecondsToLive;
            public long                 StartSystemTick;
            public int                  GroupIndex;
            public int                  ThreadId;

            public List<Vector3>        Verts;
            public List<Color32>        Colors;
        }

        #endregion
    }
}
