namespace caldaZo.Common.components.interfaces
{
    /// <summary>
    /// Opens an address in the platform's in-app browser, implemented by the platform head.
    /// </summary>
    public interface INativeBrowserService
    {
        void LaunchNativeEmbeddedBrowser(string url);
    }
}
