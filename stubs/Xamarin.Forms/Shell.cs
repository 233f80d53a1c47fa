// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Shell with items, sections (tabs), contents, routes and GoToAsync with query properties.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class QueryPropertyAttribute : Attribute
    {
        public QueryPropertyAttribute(string name, string queryId) { Name = name; QueryId = queryId; }
        public string Name { get; }
        public string QueryId { get; }
    }

    public static class Routing
    {
        static readonly Dictionary<string, Type> routes = new Dictionary<string, Type>();
        /// <summary>
        /// An element whose route was never set reads null in this stub, so CurrentState leaves it
        /// out of the path; Xamarin.Forms instead gives such an element a generated implicit route.
        /// </summary>
        public static readonly BindableProperty RouteProperty = BindableProperty.CreateAttached("Route", typeof(string), typeof(Routing), null);
        public static void RegisterRoute(string route, Type type) => routes[route] = type;
        public static string GetRoute(BindableObject obj) => (string)obj.GetValue(RouteProperty);
        public static void SetRoute(BindableObject obj, string value) => obj.SetValue(RouteProperty, value);
        internal static Type Find(string route) => routes.TryGetValue(route, out var t) ? t : null;
    }

    public class BaseShellItem : NavigableElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(BaseShellItem), null);
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(BaseShellItem), null);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(BaseShellItem), true);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(BaseShellItem), true);
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource Icon { get => (ImageSource)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public string Route { get => Routing.GetRoute(this); set => Routing.SetRoute(this, value); }
    }

    [ContentProperty(nameof(Content))]
    public class ShellContent : BaseShellItem
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(object), typeof(ShellContent), null,
            propertyChanged: (b, o, n) => ((ShellContent)b).ContentChanged(o, n));
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        Page page;

        void ContentChanged(object o, object n)
        {
            if (o is Page op)
                RemoveLogical(op);
            page = n as Page;
            if (page != null)
            {
                AddLogical(page);
                if (Title == null)
                    Title = page.Title;
            }
            Host.VisibleMayHaveChanged();
        }

        internal Page GetOrCreatePage()
        {
            if (page == null && Content is Type t)
            {
                page = Activator.CreateInstance(t) as Page;
                AddLogical(page);
            }
            return page;
        }

        public static implicit operator ShellContent(TemplatedPage page) => new ShellContent { Content = page, Route = page.GetType().Name };
    }

    /// <summary>
    /// This stub leaves the body empty, while the Xamarin.Forms TemplatedPage also carries a
    /// ControlTemplate property.
    /// </summary>
    public class TemplatedPage : Page { }

    [ContentProperty(nameof(Items))]
    public class ShellSection : BaseShellItem, IPageStack
    {
        public static readonly BindableProperty CurrentItemProperty = BindableProperty.Create(nameof(CurrentItem), typeof(ShellContent), typeof(ShellSection), null,
            propertyChanged: (b, o, n) => ((ShellSection)b).CurrentChanged((ShellContent)n));
        readonly List<Page> stack = new List<Page>();

        public ShellSection()
        {
            var items = new ElementCollection<ShellContent>(this);
            items.CollectionChanged += (s, e) =>
            {
                if (CurrentItem == null && items.Count > 0)
                    CurrentItem = items[0];
            };
            Items = items;
        }

        public IList<ShellContent> Items { get; }
        public ShellContent CurrentItem { get => (ShellContent)GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public IReadOnlyList<Page> Stack => new List<Page> { null }.Concat(stack).ToList();

        void CurrentChanged(ShellContent n)
        {
            if (n != null && !Items.Contains(n))
                Items.Add(n);
            Host.VisibleMayHaveChanged();
        }

        internal Page TopPage => stack.Count > 0 ? stack[stack.Count - 1] : CurrentItem?.GetOrCreatePage();
        internal int PushedCount => stack.Count;
        internal IEnumerable<Page> Pushed => stack;

        IReadOnlyList<Page> IPageStack.Stack => new[] { CurrentItem?.GetOrCreatePage() }.Concat(stack).ToList();

        public Task Push(Page page) => PushPage(stack, page);

        public Task<Page> Pop() => PopPage(stack);

        public Task PopToRoot()
        {
            while (stack.Count > 0)
                Pop();
            return Task.CompletedTask;
        }

        public static implicit operator ShellSection(ShellContent content)
        {
            var s = new ShellSection { Route = content.Route };
            s.Items.Add(content);
            return s;
        }

        public static implicit operator ShellSection(TemplatedPage page) => (ShellContent)page;
    }

    public class Tab : ShellSection { }

    [ContentProperty(nameof(Items))]
    public class ShellItem : BaseShellItem
    {
        public static readonly BindableProperty CurrentItemProperty = BindableProperty.Create(nameof(CurrentItem), typeof(ShellSection), typeof(ShellItem), null,
            propertyChanged: (b, o, n) => ((ShellItem)b).CurrentChanged((ShellSection)n));

        public ShellItem()
        {
            var items = new ElementCollection<ShellSection>(this);
            items.CollectionChanged += (s, e) =>
            {
                if (CurrentItem == null && items.Count > 0)
                    CurrentItem = items[0];
            };
            Items = items;
        }

        public IList<ShellSection> Items { get; }
        public ShellSection CurrentItem { get => (ShellSection)GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }

        void CurrentChanged(ShellSection n)
        {
            if (n != null && !Items.Contains(n))
                Items.Add(n);
            Host.VisibleMayHaveChanged();
        }

        public static implicit operator ShellItem(ShellSection section)
        {
            var i = new ShellItem { Route = section.Route };
            i.Items.Add(section);
            return i;
        }

        public static implicit operator ShellItem(ShellContent content) => (ShellSection)content;
        public static implicit operator ShellItem(TemplatedPage page) => (ShellSection)(ShellContent)page;
    }

    public class TabBar : ShellItem { }

    public class ShellNavigationState
    {
        public ShellNavigationState() { }
        public ShellNavigationState(string location) { Location = new Uri(location, UriKind.RelativeOrAbsolute); }
        public ShellNavigationState(Uri location) { Location = location; }
        public Uri Location { get; set; }
        public static implicit operator ShellNavigationState(string value) => new ShellNavigationState(value);
        public static implicit operator ShellNavigationState(Uri uri) => new ShellNavigationState(uri);
        public override string ToString() => Location?.ToString();
    }

    [ContentProperty(nameof(Items))]
    public class Shell : Page
    {
        static BindableProperty Attached(string name, Type type, object def = null, BindableProperty.BindingPropertyChangedDelegate changed = null)
            => BindableProperty.CreateAttached(name, type, typeof(Shell), def, propertyChanged: changed);

        public static readonly BindableProperty NavBarIsVisibleProperty = Attached("NavBarIsVisible", typeof(bool), true);
        public static readonly BindableProperty TabBarIsVisibleProperty = Attached("TabBarIsVisible", typeof(bool), true);
        public static readonly BindableProperty TitleViewProperty = Attached("TitleView", typeof(View), null, TitleViewChanged);
        public static readonly BindableProperty BackgroundColorProperty = Attached("BackgroundColor", typeof(Color), Color.Default);
        public static readonly BindableProperty ForegroundColorProperty = Attached("ForegroundColor", typeof(Color), Color.Default);
        public static readonly BindableProperty TitleColorProperty = Attached("TitleColor", typeof(Color), Color.Default);
        public static readonly BindableProperty DisabledColorProperty = Attached("DisabledColor", typeof(Color), Color.Default);
        public static readonly BindableProperty UnselectedColorProperty = Attached("UnselectedColor", typeof(Color), Color.Default);
        public static readonly BindableProperty TabBarBackgroundColorProperty = Attached("TabBarBackgroundColor", typeof(Color), Color.Default);
        public static readonly BindableProperty TabBarForegroundColorProperty = Attached("TabBarForegroundColor", typeof(Color), Color.Default);
        public static readonly BindableProperty TabBarTitleColorProperty = Attached("TabBarTitleColor", typeof(Color), Color.Default);
        public static readonly BindableProperty TabBarUnselectedColorProperty = Attached("TabBarUnselectedColor", typeof(Color), Color.Default);

        public static bool GetNavBarIsVisible(BindableObject obj) => (bool)obj.GetValue(NavBarIsVisibleProperty);
        public static void SetNavBarIsVisible(BindableObject obj, bool value) => obj.SetValue(NavBarIsVisibleProperty, value);
        public static bool GetTabBarIsVisible(BindableObject obj) => (bool)obj.GetValue(TabBarIsVisibleProperty);
        public static void SetTabBarIsVisible(BindableObject obj, bool value) => obj.SetValue(TabBarIsVisibleProperty, value);
        public static View GetTitleView(BindableObject obj) => (View)obj.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject obj, View value) => obj.SetValue(TitleViewProperty, value);
        public static Color GetBackgroundColor(BindableObject obj) => (Color)obj.GetValue(BackgroundColorProperty);
        public static void SetBackgroundColor(BindableObject obj, Color value) => obj.SetValue(BackgroundColorProperty, value);
        public static Color GetForegroundColor(BindableObject obj) => (Color)obj.GetValue(ForegroundColorProperty);
        public static void SetForegroundColor(BindableObject obj, Color value) => obj.SetValue(ForegroundColorProperty, value);
        public static Color GetTitleColor(BindableObject obj) => (Color)obj.GetValue(TitleColorProperty);
        public static void SetTitleColor(BindableObject obj, Color value) => obj.SetValue(TitleColorProperty, value);
        public static Color GetDisabledColor(BindableObject obj) => (Color)obj.GetValue(DisabledColorProperty);
        public static void SetDisabledColor(BindableObject obj, Color value) => obj.SetValue(DisabledColorProperty, value);
        public static Color GetUnselectedColor(BindableObject obj) => (Color)obj.GetValue(UnselectedColorProperty);
        public static void SetUnselectedColor(BindableObject obj, Color value) => obj.SetValue(UnselectedColorProperty, value);
        public static Color GetTabBarBackgroundColor(BindableObject obj) => (Color)obj.GetValue(TabBarBackgroundColorProperty);
        public static void SetTabBarBackgroundColor(BindableObject obj, Color value) => obj.SetValue(TabBarBackgroundColorProperty, value);
        public static Color GetTabBarForegroundColor(BindableObject obj) => (Color)obj.GetValue(TabBarForegroundColorProperty);
        public static void SetTabBarForegroundColor(BindableObject obj, Color value) => obj.SetValue(TabBarForegroundColorProperty, value);
        public static Color GetTabBarTitleColor(BindableObject obj) => (Color)obj.GetValue(TabBarTitleColorProperty);
        public static void SetTabBarTitleColor(BindableObject obj, Color value) => obj.SetValue(TabBarTitleColorProperty, value);
        public static Color GetTabBarUnselectedColor(BindableObject obj) => (Color)obj.GetValue(TabBarUnselectedColorProperty);
        public static void SetTabBarUnselectedColor(BindableObject obj, Color value) => obj.SetValue(TabBarUnselectedColorProperty, value);

        internal static void TitleViewChanged(BindableObject b, object o, object n)
        {
            if (b is Element e)
            {
                e.RemoveLogical(o as Element);
                e.AddLogical(n as Element);
            }
        }

        public static readonly BindableProperty CurrentItemProperty = BindableProperty.Create(nameof(CurrentItem), typeof(ShellItem), typeof(Shell), null,
            propertyChanged: (b, o, n) => ((Shell)b).CurrentChanged((ShellItem)n));

        public Shell()
        {
            var items = new ElementCollection<ShellItem>(this);
            items.CollectionChanged += (s, e) =>
            {
                if (CurrentItem == null && items.Count > 0)
                    CurrentItem = items[0];
            };
            Items = items;
        }

        public static Shell Current => Application.Current?.MainPage as Shell;
        public IList<ShellItem> Items { get; }
        public ShellItem CurrentItem { get => (ShellItem)GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }

        void CurrentChanged(ShellItem n)
        {
            if (n != null && !Items.Contains(n))
                Items.Add(n);
            Host.VisibleMayHaveChanged();
        }

        Page queriedPage;
        string queryText;

        public ShellNavigationState CurrentState
        {
            get
            {
                var parts = new List<string>();
                var item = CurrentItem;
                var section = item?.CurrentItem;
                var content = section?.CurrentItem;
                foreach (var r in new BaseShellItem[] { item, section, content })
                    if (r?.Route != null)
                        parts.Add(r.Route);
                var path = "//" + string.Join("/", parts);
                if (section != null)
                    foreach (var p in section.Pushed)
                        path += "/" + (Routing.GetRoute(p) ?? p.GetType().Name) + (p == queriedPage ? queryText : "");
                return new ShellNavigationState(path);
            }
        }

        // The page the shell shows now: the top of the current section's stack, else its current content's page.
        public Page CurrentPage => CurrentItem?.CurrentItem?.TopPage;

        public Task GoToAsync(ShellNavigationState state) => GoToAsync(state, true);

        /// <summary>
        /// This stub never reads animate, so every push and pop happens at once; Xamarin.Forms uses
        /// it to decide whether the transitions animate.
        /// </summary>
        public async Task GoToAsync(ShellNavigationState state, bool animate)
        {
            var target = state.Location.OriginalString;
            var query = new Dictionary<string, string>();
            var q = target.IndexOf('?');
            if (q >= 0)
            {
                foreach (var pair in target.Substring(q + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var kv = pair.Split(new[] { '=' }, 2);
                    query[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
                }
                target = target.Substring(0, q);
            }
            var absolute = target.StartsWith("//");
            var segments = target.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            Page last = null;
            if (absolute)
            {
                var section = CurrentItem?.CurrentItem;
                if (section != null)
                    await section.PopToRoot();
                while (segments.Count > 0 && SelectRoute(segments[0]))
                    segments.RemoveAt(0);
                last = CurrentPage;
            }
            foreach (var seg in segments)
            {
                var section = CurrentItem?.CurrentItem;
                if (seg == "..")
                {
                    if (section != null)
                        await section.Pop();
                    last = CurrentPage;
                    continue;
                }
                var type = Routing.Find(seg);
                if (type != null && section != null)
                {
                    var page = (Page)Activator.CreateInstance(type);
                    Routing.SetRoute(page, seg);
                    if (q >= 0 && seg == segments[segments.Count - 1])
                    {
                        queriedPage = page;
                        queryText = state.Location.OriginalString.Substring(q);
                    }
                    await section.Push(page);
                    last = page;
                }
                else if (SelectRoute(seg))
                {
                    last = CurrentPage;
                }
                else
                    throw new ArgumentException($"unable to figure out route for: {state.Location}", nameof(state));
            }
            if (last != null && query.Count > 0)
                ApplyQuery(last, query);
        }

        bool SelectRoute(string route)
        {
            foreach (var item in Items)
            {
                if (item.Route == route)
                {
                    CurrentItem = item;
                    return true;
                }
                foreach (var section in item.Items)
                {
                    if (section.Route == route)
                    {
                        CurrentItem = item;
                        item.CurrentItem = section;
                        return true;
                    }
                    foreach (var content in section.Items)
                    {
                        if (content.Route == route)
                        {
                            CurrentItem = item;
                            item.CurrentItem = section;
                            section.CurrentItem = content;
                            return true;
                        }
                    }
                }
            }
            var cur = CurrentItem?.CurrentItem;
            if (cur != null)
            {
                foreach (var content in cur.Items)
                {
                    if (content.Route == route)
                    {
                        cur.CurrentItem = content;
                        return true;
                    }
                }
            }
            return false;
        }

        internal static void ApplyQuery(object target, IDictionary<string, string> query)
        {
            foreach (var obj in new[] { target, (target as BindableObject)?.BindingContext })
            {
                if (obj == null)
                    continue;
                foreach (QueryPropertyAttribute attr in obj.GetType().GetCustomAttributes(typeof(QueryPropertyAttribute), true))
                {
                    if (!query.TryGetValue(attr.QueryId, out var value))
                        continue;
                    PropertyInfo prop = null;
                    for (var t = obj.GetType(); t != null && prop == null; t = t.BaseType)
                        prop = t.GetProperty(attr.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (prop != null && prop.CanWrite)
                        prop.SetValue(obj, ValueConversion.Convert(value, prop.PropertyType));
                }
                if (obj == (target as BindableObject)?.BindingContext && obj == target)
                    break;
            }
        }
    }
}
