using System.Threading;

namespace Carbon.Core.Threading
{
    /// <summary>
    /// A value that each thread sees separately; it starts as default(T) on every thread.
    /// </summary>
    public sealed class ThreadLocalData<T>
    {
        // --- Fields ---
        private readonly ThreadLocal<T> mValue = new ThreadLocal<T>();

        // --- Properties ---
        public T Value
        {
            get => mValue.Value;
            set => mValue.Value = value;
        }
    }
}
