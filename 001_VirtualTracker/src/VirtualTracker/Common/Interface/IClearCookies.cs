namespace VirtualTracker.Common.Interface
{
    /// <summary>
    /// Platform service that clears the web view's cookies and storage and the app's data (Android: ClearCookies).
    /// </summary>
    public interface IClearCookies
    {
        void ClearAllCookies();
    }
}
