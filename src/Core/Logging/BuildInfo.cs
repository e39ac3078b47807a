namespace Carbon.Core
{
    /// <summary>
    /// What build is running: product, version and platform; log hooks write it when they are
    /// set up.
    /// </summary>
    public sealed class BuildInfo
    {
        public readonly string ProductName;
        public readonly string Version;
        public readonly string Platform;

        public BuildInfo(string productName, string version, string platform)
        {
            ProductName = productName;
            Version = version;
            Platform = platform;
        }

        public override string ToString()
        {
            return ProductName + " " + Version + " (" + Platform + ")";
        }
    }
}
