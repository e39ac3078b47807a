namespace Carbon.Core.Services
{
    /// <summary>
    /// A service that is set up once its dependencies are bound, and torn down before they go.
    /// </summary>
    public interface ISetUp
    {
        void SetUp();

        void TearDown();
    }
}
