using System.Linq;
using Xamarin.Forms;

namespace VirtualTracker.Helpers.Extensions
{
    public static class ViewExtensions
    {
        public static T GetChild<T>(this Element element) where T : Element
        {
            var content = (element as ContentView)?.Content;
            if (content is T found)
            {
                return found;
            }
            return (element as Layout<View>)?.Children.OfType<T>().FirstOrDefault();
        }
    }
}
