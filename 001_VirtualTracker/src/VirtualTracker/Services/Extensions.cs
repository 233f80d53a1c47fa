/*
 * Builds a template's content and walks down it by child indexes; a step that meets no
 * Layout<View>, or too large an index, yields null.
 */
using Xamarin.Forms;

namespace VirtualTracker.Services
{
    public static class Extensions
    {
        public static Element GetChildInTemlpate(ElementTemplate template, params int[] path)
        {
            var element = template?.CreateContent() as Element;
            foreach (var index in path)
            {
                var children = (element as Layout<View>)?.Children;
                element = children != null && index < children.Count ? children[index] : null;
            }
            return element;
        }
    }
}
