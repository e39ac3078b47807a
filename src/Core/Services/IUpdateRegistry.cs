namespace Carbon.Core.Services
{
    /// <summary>
    /// Calls Update on every registered IUpdate once a frame.
    /// </summary>
    public interface IUpdateRegistry
    {
        void Register(IUpdate update);

        void Unregister(IUpdate update);
    }
}
