namespace Carbon.Core.Services
{
    /// <summary>
    /// A user of the service T: Bind hands it the service it depends on, Unbind takes it back.
    /// </summary>
    public interface IUse<T>
    {
        void Bind(T service);

        void Unbind(T service);
    }
}
