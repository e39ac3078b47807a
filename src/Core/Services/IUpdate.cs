namespace Carbon.Core
{
    /// <summary>
    /// Something that is ticked once a frame by an IUpdateRegistry.
    /// </summary>
    public interface IUpdate
    {
        void Update();
    }
}
