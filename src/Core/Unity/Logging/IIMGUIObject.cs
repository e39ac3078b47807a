namespace Carbon.Core.Unity
{
    /// <summary>
    /// Something drawn with IMGUI; the IMGUI service calls DrawIMGUI in each of its OnGUI passes.
    /// </summary>
    public interface IIMGUIObject
    {
        void DrawIMGUI();
    }

    /// <summary>
    /// Draws the IMGUI objects registered with it.
    /// </summary>
    public interface IIMGUIService
    {
        void Register(IIMGUIObject imGuiObject);

        void Deregister(IIMGUIObject imGuiObject);
    }
}
