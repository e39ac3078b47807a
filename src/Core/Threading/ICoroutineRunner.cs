using System.Collections;

namespace Carbon.Core.Threading
{
    /// <summary>
    /// Runs an IEnumerator as a coroutine.
    /// </summary>
    public interface ICoroutineRunner
    {
        void Run(IEnumerator coroutine);
    }
}
