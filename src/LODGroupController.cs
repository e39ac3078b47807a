using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// Simple controller for entity LOD.
    /// </summary>
    public class LODGroupController
    {
        /// <summary>
        /// Fixed capacity of both the data pool and the token array; AllocateToken returns Invalid
        /// once this many tokens are live.
        /// </summary>
        private const int kNumLODTokensMax = 1500;

        /// <summary>
        /// Handle to one slot of the owner's pool. The ID is a rolling counter, not a pool index;
        /// the controller maps it to an index through mTokenLookup.
        /// </summary>
        public struct LODGroupToken : IEquatable<LODGroupToken>
        {
            /// <summary>
            /// Special invalid handle. Used to represent non-setup LODTokens.
            /// </summary>
            public static readonly LODGroupToken Invalid;

            private const int kInvalidTokenID = -1;
            private readonly int mTokenID;
            private readonly LODGroupController mOwner;

            /// <summary>
            /// World-space position of the LOD
            /// </summary>
            public Vector3 Pos
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    if (!IsValid())
                    { return Vector3.zero; }

                    return this.mOwner.mLODPool[this.Index].WorldAABB.center;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    if (!IsValid()) return;

                    var newBounds = this.mOwner.mLODPool[this.Index].WorldAABB;
                    newBounds.center = value;
                    this.mOwner.mLODPool[this.Index].WorldAABB = newBounds;
                }
            }

            /// <summary>
            /// If you part of the base bounding volume changes (but it's still centered at Pos), use this function
            /// to update. It's still expected that some other wrapper will update the original entity's bounds and
            /// that these AABounds are just the cached numbers the LOD controller will use.
            /// </summary>
            public Bounds AABounds
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    if (!IsValid()) return;

                    value.center = this.mOwner.mLODPool[this.Index].WorldAABB.center;
                    this.mOwner.mLODPool[this.Index].WorldAABB = value;
                }
            }

            public LODSettings LODThresholds
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    if (!IsValid()) return default(LODSettings);

                    var data = this.mOwner.mLODPool[this.Index];
                    return new LODSettings
                    {
                        HighLODThreshold = data.LODThresholds.x,
                        MedLODThreshold = data.LODThresholds.y,
                        LowLODThreshold = data.LODThresholds.z,
                        PopulationHighLODThreshold = data.PopulationHighLODThreshold,
                        PopulationMedLODThreshold = data.PopulationMedLODThreshold,
                        PopulationLowLODThreshold = data.PopulationLowLODThreshold
                    };
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    if (!IsValid()) return;

                    this.mOwner.mLODPool[this.Index].LODThresholds = new Vector3(value.HighLODThreshold, value.MedLODThreshold,
                        value.LowLODThreshold);
                    this.mOwner.mLODPool[this.Index].PopulationHighLODThreshold = value.PopulationHighLODThreshold;
                    this.mOwner.mLODPool[this.Index].PopulationMedLODThreshold = value.PopulationMedLODThreshold;
                    this.mOwner.mLODPool[this.Index].PopulationLowLODThreshold = value.PopulationLowLODThreshold;
                }
            }

            /// <summary>
            /// The projected pixel height (as a percentage of total screen height) of this token's AABB
            /// </summary>
            public float ViewspaceHeight
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return IsValid() ? this.mOwner.mLODPool[this.Index].ViewSpaceHeight : 0.0f;
                }
            }

            /// <summary>
            /// The projected pixel height (as an absolute pixel count) of this token's AABB
            /// </summary>
            public int PixelHeight
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return IsValid() ? this.mOwner.mLODPool[this.Index].PixelHeight : 0;
                }
            }

            public LOD CurrLOD
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return IsValid() ? this.mOwner.mLODPool[this.Index].CurrentLOD : LOD.Off;
                }
            }

            public bool InCameraFrustum
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return IsValid() && this.mOwner.mLODPool[this.Index].InCameraFrustum;
                }
            }

            /// <summary>
            /// The pool index that mTokenLookup maps this token's ID to; -1 when the ID is not there.
            /// </summary>
            private int Index
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    int index;
                    return mOwner != null && mOwner.mTokenLookup.TryGetValue(this, out index) ? index : -1;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool IsValid()
            {
                // The uint cast folds the negative check into the upper bound: a token whose ID is
                // not in the lookup (index -1) fails, and so does a stale entry at or past the
                // allocated count. So only tokens mapped into [0, allocated count) are valid.
                return mOwner != null && mOwner.IsInitialized && (uint) Index < (uint) mOwner.mNumAllocatedTokens && this.mTokenID != kInvalidTokenID;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool Equals(LODGroupToken other)
            {
                // Two invalid tokens are equal whatever their IDs; two valid ones compare only by
                // ID, never by owner.
                return IsValid() == other.IsValid() && ( !IsValid() || this.mTokenID == other.mTokenID);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public LODGroupToken(LODGroupController owner, int tokenID)
            {
                mOwner = owner;
                mTokenID = tokenID;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            static LODGroupToken()
            {
                Invalid = new LODGroupToken(null, kInvalidTokenID);
            }

            public class GroupTokenComparer : IEqualityComparer<LODGroupToken>
            {
                public static LODGroupToken.GroupTokenComparer Default = new LODGroupToken.GroupTokenComparer();

                [MethodImpl(MethodImplOptions.NoInlining)]
                public bool Equals(LODGroupToken x, LODGroupToken y)
                {
                    return x.mTokenID == y.mTokenID;
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public int GetHashCode(LODGroupToken obj)
                {
                    // Keys of mTokenLookup compare and hash by the raw ID, so a lookup never asks
                    // IsValid, which itself looks the token up.
                    return obj.mTokenID;
                }
            }
        }

        public delegate void LODChangedDelegate(LOD fromLOD, LOD toLOD, bool forcedByPopulation, LODGroupToken token);
        
        /// <summary>
        /// Per-object LOD state kept by value in mLODPool; code that edits a copy must write it
        /// back to the pool.
        /// </summary>
        private struct LODGroupData
        {
            public Bounds WorldAABB;
            public float BoundingSphereRadius;

            public Vector3 LODThresholds;
            public float PopulationHighLODThreshold;
            public float PopulationMedLODThreshold;
            public float PopulationLowLODThreshold;

            public LOD CurrentLOD;
            public float ViewSpaceHeight;
            public int PixelHeight;
            public LODChangedDelegate LODChanged;
            public bool InCameraFrustum;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public LODGroupData(Bounds worldAABB, LODSettings lodThresholds, LODChangedDelegate lodChangedCB)
            {
                WorldAABB = worldAABB;
                // Radius of the sphere around the box, e.g. extents (1,2,2) give 3. It is computed
                // only here, so the AABounds setter does not refresh it.
                BoundingSphereRadius = worldAABB.extents.magnitude;

                LODThresholds = new Vector3(lodThresholds.HighLODThreshold, lodThresholds.MedLODThreshold,
                    lodThresholds.LowLODThreshold);

                PopulationHighLODThreshold = lodThresholds.PopulationHighLODThreshold;
                PopulationMedLODThreshold = lodThresholds.PopulationMedLODThreshold;
                PopulationLowLODThreshold = lodThresholds.PopulationLowLODThreshold;

                ViewSpaceHeight = 0.0f;
                CurrentLOD = LOD.Off;
                PixelHeight = 0;
                // New nodes start as visible and Off until the first Update or instantaneous
                // query.
                InCameraFrustum = true;
                LODChanged = lodChangedCB;
            }
        }

        [Serializable]
        public class LODSettings
        {
            public const float kHighLODThreshold = 0.2f;
            public const float kMedLODThreshold = 0.075f;
            public const float kLowLODThreshold = 0f;
            public const float kMaxPopulation = 200f;

            public float HighLODThreshold = kHighLODThreshold;
            public float MedLODThreshold = kMedLODThreshold;
            public float LowLODThreshold = kLowLODThreshold;

            public float PopulationHighLODThreshold = kMaxPopulation;
            public float PopulationMedLODThreshold = kMaxPopulation;
            public float PopulationLowLODThreshold = kMaxPopulation;
        }
        
        public Camera ActiveCamera
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mActiveCamera;
            }
        }

        public static Camera sCameraOverride
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return sCameraOverrideInstance; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { sCameraOverrideInstance = value; }
        }

        private Camera mActiveCamera;
        private Plane[] mCameraFrustumPlanes;
        
        private static Camera sCameraOverrideInstance;

        public bool IsInitialized { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        private LODGroupData[] mLODPool;
        private LODGroupToken[] mLODTokens;
        private LODSettings mDefaultLODSettings;

        private int mNumAllocatedTokens;
        private int mCurrentTokenID;

        public LOD MaximumLOD { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.mMaximumLOD; } }
        private LOD mMaximumLOD;
        public float LODBias { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.mLODBias; } }
        private float mLODBias;

        private readonly Dictionary<LODGroupToken, int> mTokenLookup = new Dictionary<LODGroupToken, int>(LODGroupToken.GroupTokenComparer.Default);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(Camera activeGameCamera, LODSettings lodSettings, string name)
        {
            this.mActiveCamera = activeGameCamera;
            this.mDefaultLODSettings = lodSettings;
            this.mMaximumLOD = LOD.High;
            this.mLODBias = 1.0f;

            // mCurrentTokenID starts at 0 and counts up; the search for a free ID only runs once it
            // has wrapped around to negative values.
            this.mCurrentTokenID = 0;
            this.mNumAllocatedTokens = 0;
            mTokenLookup.Clear();

            this.mLODPool = new LODGroupData[kNumLODTokensMax];
            this.mLODTokens = new LODGroupToken[kNumLODTokensMax];

            for ( int i = 0; i < kNumLODTokensMax; ++i )
            {
                this.mLODTokens[i] = LODGroupToken.Invalid;
            }

            mName = name;
            IsInitialized = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            // The token array, the lookup and the counters are cleared.
            for ( int i = 0; i < kNumLODTokensMax; ++i )
            {
                this.mLODTokens[i] = LODGroupToken.Invalid;
            }
            
            mTokenLookup.Clear();
            mNumAllocatedTokens = 0;
            mCurrentTokenID = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update()
        {
            if (!IsInitialized) return;

            // Cleared every frame so that stale planes never outlive an update that returns early.
            mCameraFrustumPlanes = null;
            if (mMaximumLOD <= LOD.Off) return; // no need to update at all; everything is off!

            // if we're out of tokens, obviously don't need to do any of this
            if ( mNumAllocatedTokens <= 0 ) return;

            var cam = sCameraOverrideInstance != null ? sCameraOverrideInstance : mActiveCamera;

            Vector3 worldCamPos = cam.transform.position;
            Vector2 sensorSize = cam.sensorSize;
            float aspectRatio = cam.aspect;

            // Vertical extents are scaled by aspect/2.12, e.g. a 16:9 aspect of about 1.78 gives a
            // factor of about 0.84.
            const float kAspectRatioFactor = (1.0f / 2.12f);
            float lenH = (sensorSize.x / 2.0f) * cam.focalLength;
            float lenV = (sensorSize.y / 2.0f) * cam.focalLength;

            Vector3 frontMiddle = worldCamPos + (cam.transform.forward * cam.nearClipPlane);
            //top bottom left right
            Vector3[] frontBounds = new Vector3[4];
            //and the far ones
            Vector3[] farBounds = new Vector3[4];

            frontBounds[0] = frontMiddle + (cam.transform.up *    (lenV / 2.0f)) * (aspectRatio * kAspectRatioFactor);
            frontBounds[1] = frontMiddle - (cam.transform.up *    (lenV / 2.0f)) * (aspectRatio * kAspectRatioFactor);
            frontBounds[2] = frontMiddle - (cam.transform.right * (lenH / 2.0f));
            frontBounds[3] = frontMiddle + (cam.transform.right * (lenH / 2.0f));

            Vector3 farMiddle =  (cam.transform.forward * cam.farClipPlane) + worldCamPos;

            farBounds[0] = farMiddle +  cam.transform.up *    (cam.farClipPlane * (sensorSize.y * 0.5f / cam.focalLength));
            farBounds[1] = farMiddle -  cam.transform.up *    (cam.farClipPlane * (sensorSize.y * 0.5f / cam.focalLength));
            farBounds[2] = farMiddle -  cam.transform.right * (cam.farClipPlane * (sensorSize.x * 0.5f / cam.focalLength));
            farBounds[3] = farMiddle +  cam.transform.right * (cam.farClipPlane * (sensorSize.x * 0.5f / cam.focalLength));

            // Unity's Plane(a,b,c) takes its normal from the winding of the points, so the point
            // order on each plane decides which side TestPlanesAABB treats as inside.
            // Each side plane runs through its near and far bound and along the camera's right or
            // up axis, wound so that its normal points into the frustum.
            Plane frontFrustrumPlane = new Plane(frontBounds[1], frontBounds[0], frontBounds[2]);
            Plane topFrustrumPlane = new Plane(frontBounds[0], frontBounds[0] + cam.transform.right, farBounds[0]);
            Plane bottomFrustrumPlane = new Plane(frontBounds[1], farBounds[1], frontBounds[1] + cam.transform.right);
            Plane leftFrustrumPlane = new Plane(frontBounds[2], frontBounds[2] + cam.transform.up, farBounds[2]);
            Plane rightFrustrumPlane = new Plane(frontBounds[3], farBounds[3], frontBounds[3] + cam.transform.up);

            mCameraFrustumPlanes = new[]
            {
                leftFrustrumPlane, bottomFrustrumPlane, rightFrustrumPlane, topFrustrumPlane, frontFrustrumPlane
            };

            // Height of the near-plane sensor window in world units; the per-node divisions below
            // depend on it and on camToPointDist being non-zero.
            var topDownH = sensorSize.y * ( cam.nearClipPlane / cam.focalLength );
            var aspect = (cam.pixelWidth / (float) cam.pixelHeight);
            var rightLeft = topDownH * aspect;

            for ( int i = 0; i < mNumAllocatedTokens; ++i )
            {
                // LODGroupData is a struct, so this is a copy; the write at the end of the loop
                // stores it back.
                LODGroupData currNode = this.mLODPool[i];
                currNode.InCameraFrustum = GeometryUtility.TestPlanesAABB(mCameraFrustumPlanes, currNode.WorldAABB);

                bool skipNode = !currNode.InCameraFrustum || mMaximumLOD <= LOD.Off;

                float camToPointDist = (currNode.WorldAABB.center - worldCamPos).magnitude;
                float lodBiasMultiplier = mLODBias;

                // Estimate the height that the object occupies on screen
                float projectedHeight = Mathf.Clamp(currNode.BoundingSphereRadius / ( camToPointDist * topDownH ), 0.0f, 1.0f);
                float projectedWidth = Mathf.Clamp(currNode.BoundingSphereRadius / ( camToPointDist * rightLeft ), 0.0f, 1.0f);

                //This to handle the aspect ratio where pixel might poke out if it gets too tall.
                float bestScreenMeasurement = (projectedHeight > projectedWidth ) ? projectedWidth : projectedHeight;

                currNode.PixelHeight = Mathf.CeilToInt(bestScreenMeasurement * Screen.height);
                currNode.ViewSpaceHeight = Mathf.Clamp(projectedHeight, 0.0f, 1.0f);

                //Allow the equation to scale higher than .2 as needed
                if (currNode.ViewSpaceHeight > currNode.LODThresholds.x)
                {
                    float higherExtra = 1.0f - currNode.LODThresholds.x;
                    currNode.ViewSpaceHeight = (currNode.ViewSpaceHeight - currNode.LODThresholds.x) / higherExtra;
                    currNode.ViewSpaceHeight += 1.0f;
                }
                else
                {
                    // A high threshold of zero makes this a division by zero.
                    currNode.ViewSpaceHeight /= currNode.LODThresholds.x;
                }

                // Values beyond 2 are forced to 0, which lands them in the lowest LOD band.
                if (currNode.ViewSpaceHeight > 2.0f)
                {
                    currNode.ViewSpaceHeight = 0.0f;
                }

                LOD oldLOD = currNode.CurrentLOD;

                if ( skipNode )
                {
                    currNode.CurrentLOD = LOD.Off;
                }
                else
                {
                    LOD newLOD;

                    // The thresholds are scaled by the bias alone; the object's size is already in
                    // its projected height.
                    float fixHighThreshold = currNode.LODThresholds.x * lodBiasMultiplier;
                    float fixMedThreshold = currNode.LODThresholds.y * lodBiasMultiplier;
                    float fixLowThreshold = currNode.LODThresholds.z * lodBiasMultiplier;

                    if ( currNode.ViewSpaceHeight > fixHighThreshold )
                    {
                        newLOD = LOD.High;
                    }
                    else if ( currNode.ViewSpaceHeight > fixMedThreshold )
                    {
                        newLOD = LOD.Medium;
                    }
                    else if ( currNode.ViewSpaceHeight > fixLowThreshold )
                    {
                        newLOD = LOD.Low;
                    }
                    else
                    {
                        newLOD = LOD.Off;
                    }

                    // The enum order of LOD acts as a ranking; the result is capped at the global
                    // maximum.
                    if ( newLOD > mMaximumLOD )
                    {
                        newLOD = mMaximumLOD;
                    }

                    currNode.CurrentLOD = newLOD;
                }

                if ( currNode.CurrentLOD != oldLOD && currNode.LODChanged != null )
                {
                    // Callbacks fire only in play mode. In the editor the node is queried again
                    // instead, and that call is given an invalid-looking token.
                    if ( Application.isPlaying )
                    {
                        currNode.LODChanged(oldLOD, currNode.CurrentLOD, false, this.mLODTokens[i]);
                    }
                    else
                    {
                        //This will *not* work with deserialization, so don't rely on updating LODs in editor.
                        QueryNodeInstantaneous(ref currNode, mLODTokens[i], true);
                    }
                }

                this.mLODPool[i] = currNode;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Shutdown()
        {
            mActiveCamera = null;
            mLODPool = null;
            mLODTokens = null;
            mCameraFrustumPlanes = null;
            mNumAllocatedTokens = 0;
            IsInitialized = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetMaximumLOD(LOD lod)
        {
            this.mMaximumLOD = lod;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLODBias(float newBias)
        {
            this.mLODBias = newBias;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void QueryLODInstantaneous( Vector3 worldPosition, float worldSpaceBoundsExtrema, out float relativeScreenHeight )
        {
            // The override camera wins over the active one, the same rule Update uses.
            Vector3 worldCamPos = sCameraOverrideInstance != null ? sCameraOverrideInstance.transform.position : this.mActiveCamera.transform.position;

            float worldSizeRatio = worldSpaceBoundsExtrema / (worldCamPos - worldPosition).magnitude;
            // A point at distance d with extent e yields e/d + 0.5, so e=1 at d=4 gives 0.75.
            relativeScreenHeight = worldSizeRatio + 0.5f; // if the camera is at the pivot the height will be 0.5
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LODGroupToken AllocateToken(Bounds worldAABB, LODChangedDelegate lodChangedCB, bool triggerLODChangedCB = true)
        {
            return AllocateToken(worldAABB, lodChangedCB, mDefaultLODSettings, triggerLODChangedCB);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LODGroupToken AllocateToken(Bounds worldAABB, LODChangedDelegate lodChangedCB, LODSettings lodSettings, bool triggerLODChangedCB = true)
        {
            //We use allocated tokens as the number of ticks in the entire system, so make sure we can fit last token.
            if (mNumAllocatedTokens >= kNumLODTokensMax) return LODGroupToken.Invalid;

            var newLODData = new LODGroupData(worldAABB, lodSettings, lodChangedCB);

            //setup the new node to we can immediately call it
            QueryNodeInstantaneous(ref newLODData, LODGroupToken.Invalid, triggerLODChangedCB);

            //Mark the next token we're going to fill with whatever was in "current" so we can try decrementing 
            var newToken = new LODGroupToken(this, this.mCurrentTokenID);
            // Slots stay packed in [0, allocated count), and the token and data share the same
            // index.
            this.mLODTokens[mNumAllocatedTokens] = newToken;

            //The actual data goes pretty much anywhere, as long as we don't step on anyone's toes.
            this.mLODPool[mNumAllocatedTokens] = newLODData;

            this.mTokenLookup[newToken] = mNumAllocatedTokens;

            //Okay, now add the token!

            //If we haven't wrapped around, we won't have too many overlaps -- ie this one.
            if (this.mCurrentTokenID >= 0)
            {
                //..so just increment the token secretly and increment the number.
                this.mCurrentTokenID++;
                this.mNumAllocatedTokens++;
            }
            else
            {
                //We started counting at the very bottom. As long as we keep going up, we don't have to worry about testing every token
                //for belonging to us...
                int initialToken = this.mCurrentTokenID;
                int minToken = this.mCurrentTokenID - 1;

                bool foundNext = false;
                // While the counter is negative it searches for an ID not already used by a live
                // token, wrapping from int.MaxValue to int.MinValue and stopping if it returns to
                // where it began.
                while (foundNext == false)
                {
                    this.mCurrentTokenID++;
                    foundNext = true;

                    //We have no choice but to loop through ALL of them at this point!
                    for (int i = 0; i < mNumAllocatedTokens && foundNext; ++i)
                    {
                        if (mLODTokens[i].IsValid() == false) continue;

                        if (LODGroupToken.GroupTokenComparer.Default.GetHashCode(mLODTokens[i]) <= minToken)
                        {
                            if ( this.mCurrentTokenID == initialToken )
                            {
                                // this is our infinite loop breaker.
                                // it would take 2+ million new allocations to hit this case.
                                // in that very slim circumstance, let's just keep whatever IDs we have.
                                break;
                            }
                            else if ( this.mCurrentTokenID == int.MaxValue )
                            {
                                // wrap around
                                this.mCurrentTokenID = int.MinValue;
                                minToken = this.mCurrentTokenID - 1;
                            }
                            else
                            {
                                // start from the beginning
                                this.mCurrentTokenID++;
                                minToken = this.mCurrentTokenID - 1;
                            }
                            foundNext = false;
                        }
                    }
                }

                mNumAllocatedTokens++;
            }

            return newToken;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeallocateToken(LODGroupToken token)
        {
            // The indexer throws KeyNotFoundException for a token that is not in the lookup, such
            // as Invalid or one already freed.
            var badToken = this.mTokenLookup[token];

            // Swap-remove: the last live slot moves into the freed one to keep the pool packed,
            // and its lookup entry is pointed at the new index.
            this.mLODPool[badToken] = this.mLODPool[mNumAllocatedTokens - 1];
            this.mLODTokens[badToken] = this.mLODTokens[mNumAllocatedTokens - 1];

            if (this.mTokenLookup.ContainsKey(this.mLODTokens[badToken]))
            {
                this.mTokenLookup[this.mLODTokens[badToken]] = badToken;
            }

            // This runs after the remap, so when the freed slot was the last one, its own entry is
            // both updated and then removed.
            this.mTokenLookup.Remove(token);

            this.mNumAllocatedTokens--;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OverrideAllTokensLOD(LOD newLOD)
        {
            for (var i = 0; i < mNumAllocatedTokens; i++)
            {
                if (mLODTokens[i].IsValid() == false) continue;

                var oldLOD = this.mLODPool[i].CurrentLOD;

                // The callback runs before CurrentLOD is written and is flagged as forced; it sees
                // the old LOD still stored.
                if (this.mLODPool[i].LODChanged != null)
                {
                    this.mLODPool[i].LODChanged.Invoke(oldLOD, newLOD, true, this.mLODTokens[i]);
                }

                this.mLODPool[i].CurrentLOD = newLOD;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void QueryNodeInstantaneous(ref LODGroupData node, LODGroupToken token, bool triggerCallback)
        {
            Vector3 worldCamPos = sCameraOverrideInstance != null ? sCameraOverrideInstance.transform.position : this.mActiveCamera.transform.position;

            float worldSizeRatio = node.BoundingSphereRadius / (worldCamPos - node.WorldAABB.center).magnitude;
            float relativeScreenHeightRatio = worldSizeRatio + 0.5f;

            node.ViewSpaceHeight = relativeScreenHeightRatio;
            LOD oldLOD = node.CurrentLOD;

            // A node whose LOD is Off stops here: it gets a height but no LOD, so newly allocated
            // nodes keep Off until Update.
            if (node.CurrentLOD == LOD.Off)
            {
                return;
            }

            // there's an implied calc here... if relativeScreenHeightRatio > 1.0f it will just fall into the ('else') HIGH LOD case below.
            if (relativeScreenHeightRatio > node.LODThresholds.x * mLODBias)
            {
                node.CurrentLOD = LOD.High;
            }
            else if (relativeScreenHeightRatio > node.LODThresholds.y * mLODBias)
            {
                node.CurrentLOD = LOD.Medium;
            }
            else if (relativeScreenHeightRatio > node.LODThresholds.z * mLODBias)
            {
                node.CurrentLOD = LOD.Low;
            }
            else
            {
                node.CurrentLOD = LOD.Off;
            }

            if (node.CurrentLOD > mMaximumLOD)
            {
                node.CurrentLOD = mMaximumLOD;
            }

            if (node.CurrentLOD != oldLOD && triggerCallback)
            {
                if (node.LODChanged != null)
                {
                    node.LODChanged.Invoke(oldLOD, node.CurrentLOD, false, token);
                }
            }
        }

        private string mName;
        private float mLastKnownVisiblePopulation;
    }
}
