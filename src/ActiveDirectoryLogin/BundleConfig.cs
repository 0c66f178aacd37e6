namespace ActiveDirectoryLogin 
{
    /// <summary>
    /// Bundle Configurations.
    /// </summary>
    public class BundleConfig
    {
    }
}
