namespace Carbon.Core.Unity
{
    /// <summary>
    /// A page of the debug menu: listed by Name, drawn with DrawGUI in its window while open, and
    /// updated each frame while open.
    /// </summary>
    public interface IDebuggerService
    {
        string Name { get; }

        void DrawGUI();

        void DoUpdate(float deltaTime);
    }
}
