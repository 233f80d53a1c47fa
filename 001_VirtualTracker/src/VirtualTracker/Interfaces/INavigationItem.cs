namespace VirtualTracker.Interfaces
{
    public interface INavigationItem
    {
        string Title { get; }
    }
}
