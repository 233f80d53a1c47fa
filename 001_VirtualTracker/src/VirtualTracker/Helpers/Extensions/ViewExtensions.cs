using System.Linq;
using Xamarin.Forms;

namespace VirtualTracker.Helpers.Extensions
{
    public static class ViewExtensions
    {
        public static T GetChild<T>(this Element element) where T : Element
        {
            var children = element is ContentView view ? new[] { view.Content } : (element as Layout<View>)?.Children ?? Enumerable.Empty<View>();
            foreach (var child in children.Where(c => c != null))
            {
                var found = child as T ?? child.GetChild<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
