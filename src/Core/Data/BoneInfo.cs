using System;

namespace Carbon.Core.Data
{
    /// <summary>
    /// A bone exposed by an asset, as read from the bone map file.
    /// </summary>
    [Serializable]
    public class BoneInfo
    {
        // --- Fields ---
        public string Name;
        /// <summary>Path of the parent transform from the asset root, '/'-separated; empty for a root bone.</summary>
        public string ParentPath;
        /// <summary>Path of this bone from the asset root as animation clips name it; set by UpdatePath.</summary>
        public string AnimationPath;

        public void UpdatePath()
        {
            AnimationPath = string.IsNullOrEmpty(ParentPath) ? Name : ParentPath + "/" + Name;
        }
    }
}
