using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Carbon.Core.Services
{
    /// <summary>
    /// Binding helpers for service owners. An owner records which users are bound to which
    /// services; each pair is recorded once, and FirstCached finds a bound user by type.
    /// </summary>
    public static class ServiceExtensions
    {
        // --- Types ---
        private sealed class OwnerRecord
        {
            public readonly List<object> Users = new List<object>();
            public readonly List<object> Services = new List<object>();
            public readonly Dictionary<Type, object> FirstByType = new Dictionary<Type, object>();
        }

        // --- Fields ---
        private static readonly ConditionalWeakTable<object, OwnerRecord> sOwners = new ConditionalWeakTable<object, OwnerRecord>();

        // --- Methods ---

        /// <summary>
        /// Records that user is bound to service, once per pair. It does not call the user's
        /// IUse.Bind: a service records its users from its register call, which is also what an
        /// IUse user's Bind calls (DebuggerServiceBase.Bind calls RegisterDebugService), so
        /// calling it back would register the user twice.
        /// </summary>
        public static void Bind<TService>(this object owner, object user, TService service)
        {
            var record = sOwners.GetOrCreateValue(owner);
            if (IndexOfPair(record, user, service) >= 0)
            {
                return;
            }

            record.Users.Add(user);
            record.Services.Add(service);
            record.FirstByType.Clear();
        }

        /// <summary>
        /// Forgets the pair that Bind recorded; like Bind it does not call the user back.
        /// </summary>
        public static void Unbind<TService>(this object owner, object user, TService service)
        {
            if (!sOwners.TryGetValue(owner, out var record))
            {
                return;
            }

            int index = IndexOfPair(record, user, service);
            if (index < 0)
            {
                return;
            }

            record.Users.RemoveAt(index);
            record.Services.RemoveAt(index);
            record.FirstByType.Clear();
        }

        /// <summary>
        /// The first user bound by owner that is a TElem and a T, or null; the answer is cached per
        /// T until the owner binds or unbinds again.
        /// </summary>
        public static T FirstCached<TOwner, TElem, T>(this TOwner owner) where TOwner : class where T : class
        {
            var record = sOwners.GetOrCreateValue(owner);
            if (record.FirstByType.TryGetValue(typeof(T), out var cached))
            {
                return (T)cached;
            }

            T first = null;
            foreach (var user in record.Users)
            {
                if (user is TElem && user is T match)
                {
                    first = match;
                    break;
                }
            }

            record.FirstByType[typeof(T)] = first;
            return first;
        }

        /// <summary>
        /// Takes the monitor of key for the calling thread; every Lock needs a matching Unlock.
        /// </summary>
        public static void Lock(this object owner, object key)
        {
            Monitor.Enter(key);
        }

        public static void Unlock(this object owner, object key)
        {
            Monitor.Exit(key);
        }

        private static int IndexOfPair(OwnerRecord record, object user, object service)
        {
            for (int i = 0; i < record.Users.Count; ++i)
            {
                if (ReferenceEquals(record.Users[i], user) && ReferenceEquals(record.Services[i], service))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
