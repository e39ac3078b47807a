/*
 * A MonoBehaviour that Initialize attaches to a new GameObject named DecalSystemHost; its
 * OnEnable, Update, OnDisable and OnDestroy methods all have empty bodies.
 */
using UnityEngine;

namespace Carbon.Core.Unity
{
    /// <summary>
    /// ExecuteInEditMode makes Unity call these lifecycle methods in the editor as well as in play
    /// mode.
    /// </summary>
    [ExecuteInEditMode]
    public sealed class DecalSystemHost : MonoBehaviour
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnEnable()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Update()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnDisable()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnDestroy()
        {
        }
    }
}
