using System;

namespace Carbon.Core.Rendering
{
    /// <summary>
    /// The screen resolution service: OnResolutionChanged is raised with the new size.
    /// </summary>
    public interface IResolutionSettings
    {
        event Action<IntVector2> OnResolutionChanged;
    }
}
