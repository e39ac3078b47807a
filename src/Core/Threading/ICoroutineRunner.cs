using System.Collections;

namespace Carbon.Core.Threading
{
    /// <summary>
    /// Runs an IEnumerator as a coroutine, and stops the coroutine that runs it.
    /// </summary>
    public interface ICoroutineRunner
    {
        void Run(IEnumerator coroutine);

        void Stop(IEnumerator coroutine);
    }
}
