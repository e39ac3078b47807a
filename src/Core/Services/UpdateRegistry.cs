using System.Collections.Generic;

namespace Carbon.Core.Services
{
    /// <summary>
    /// Keeps the registered IUpdates in registration order and updates each of them once per
    /// Update call. Objects registered during a pass are first updated on the next pass; objects
    /// unregistered during a pass are skipped if their turn has not come yet.
    /// </summary>
    public sealed class UpdateRegistry : IUpdateRegistry, IUpdate
    {
        // --- Fields ---
        private readonly List<IUpdate> mRegistered = new List<IUpdate>();
        private readonly HashSet<IUpdate> mRegisteredSet = new HashSet<IUpdate>(ReferenceEqualityComparer.Instance);
        private readonly List<IUpdate> mPass = new List<IUpdate>();

        // --- Methods ---
        public void Register(IUpdate update)
        {
            // Registering twice keeps a single entry, so the object is still updated once a pass.
            if (mRegisteredSet.Add(update))
            {
                mRegistered.Add(update);
            }
        }

        public void Unregister(IUpdate update)
        {
            if (mRegisteredSet.Remove(update))
            {
                mRegistered.Remove(update);
            }
        }

        public void Update()
        {
            // The pass runs over a copy, so registering or unregistering from inside an Update
            // does not disturb the iteration.
            mPass.AddRange(mRegistered);
            try
            {
                foreach (var update in mPass)
                {
                    if (mRegisteredSet.Contains(update))
                    {
                        update.Update();
                    }
                }
            }
            finally
            {
                mPass.Clear();
            }
        }
    }
}
