// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): the element tree (Element, VisualElement, View, Layout), resources, styles, setters, triggers and name scopes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates the Xamarin.Forms element tree. Element keeps parent and logical-child links, and
    /// setting a parent passes the binding context down and re-runs resource lookup through the
    /// whole subtree. Resource lookup walks up the parents as far as the first Application, then
    /// falls back to Application.Current. Implicit styles are found under the element type's full
    /// name. A Style writes its setters, its BasedOn chain's first, on a style layer and attaches
    /// its triggers to visual elements, and Unapply removes both. ElementCollection makes its items
    /// logical children of its owner, and NameScope maps names to objects for each element that
    /// carries one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public abstract class Element : BindableObject
    {
        Element parent;
        internal readonly List<Element> logicalChildren = new List<Element>();
        internal event EventHandler ParentSet;

        public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element), null);

        public string AutomationId { get => (string)GetValue(AutomationIdProperty); set => SetValue(AutomationIdProperty, value); }
        public string StyleId { get; set; }
        public Guid Id { get; } = Guid.NewGuid();

        // The control whose ControlTemplate created this element (TemplateBinding source).
        internal Element TemplatedParent { get; set; }

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value)
                    return;
                parent = value;
                if (parent != null)
                    SetInheritedBindingContext(this, parent.BindingContext);
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
            }
        }

        public IReadOnlyList<Element> LogicalChildren => logicalChildren;

        protected virtual void OnParentSet()
        {
            ResourcesChanged();
            ParentSet?.Invoke(this, EventArgs.Empty);
        }

        internal void AddLogical(Element child, int index = -1)
        {
            if (child == null || logicalChildren.Contains(child))
                return;
            if (child.Parent != null && child.Parent != this)
                child.Parent.logicalChildren.Remove(child);
            if (index < 0 || index > logicalChildren.Count)
                logicalChildren.Add(child);
            else
                logicalChildren.Insert(index, child);
            child.Parent = this;
        }

        internal void RemoveLogical(Element child)
        {
            if (child == null || !logicalChildren.Remove(child))
                return;
            if (child.Parent == this)
                child.Parent = null;
        }

        // Pushes a page on one of the navigation stacks (NavigationPage, modal, Shell section) kept as this element's children.
        internal Task PushPage(List<Page> stack, Page page)
        {
            stack.Add(page);
            AddLogical(page);
            Host.VisibleMayHaveChanged();
            return Task.CompletedTask;
        }

        internal Task<Page> PopPage(List<Page> stack, int keep = 0)
        {
            if (stack.Count <= keep)
                return Task.FromResult<Page>(null);
            var page = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            RemoveLogical(page);
            Host.VisibleMayHaveChanged();
            return Task.FromResult(page);
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in logicalChildren.ToList())
                SetInheritedBindingContext(child, BindingContext);
            base.OnBindingContextChanged();
        }

        internal virtual ResourceDictionary OwnResources => null;

        internal override bool FindResource(string key, out object value) => TryFindResource(key, out value);

        public bool TryFindResource(string key, out object value)
        {
            for (var e = this; e != null; e = e.Parent)
            {
                var rd = e.OwnResources;
                if (rd != null && rd.TryGetValue(key, out value))
                    return true;
                if (e is Application)
                {
                    value = null;
                    return false;
                }
            }
            var app = Application.Current;
            if (app?.OwnResources != null && app.OwnResources.TryGetValue(key, out value))
                return true;
            value = null;
            return false;
        }

        // Re-resolves implicit styles and dynamic resources of this subtree (after re-parenting or resource changes).
        internal void ResourcesChanged()
        {
            OnResourcesChanged();
            foreach (var kv in dynamicResources.ToList())
                if (TryFindResource(kv.Value, out var v))
                    SetLayer(kv.Key, Layer.Local, v, null);
            foreach (var child in logicalChildren.ToList())
                child.ResourcesChanged();
        }

        internal virtual void OnResourcesChanged() { }

        public object FindByName(string name)
        {
            for (var e = this; e != null; e = e.Parent)
            {
                var scope = NameScope.GetNameScope(e);
                var found = scope?.FindByName(name);
                if (found != null)
                    return found;
            }
            return null;
        }

        public T FindByName<T>(string name) => FindByName(name) is T t ? t : default(T);
    }

    public class NavigableElement : Element
    {
        public INavigation Navigation => NavigationProxy.For(this);

        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(NavigableElement), null,
            propertyChanged: (b, o, n) => ((NavigableElement)b).StyleChanged((Style)o, (Style)n));

        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }

        Style implicitStyle;

        void StyleChanged(Style old, Style now)
        {
            if (implicitStyle != null)
            {
                implicitStyle.Unapply(this);
                implicitStyle = null;
            }
            old?.Unapply(this);
            if (now != null)
                now.Apply(this);
            else
                OnResourcesChanged();
        }

        internal override void OnResourcesChanged()
        {
            if (Style != null)
                return;
            Style found = null;
            // Only a style keyed by this exact type's full name is found. Xamarin.Forms also
            // applies implicit styles of base types that are marked ApplyToDerivedTypes.
            if (TryFindResource(GetType().FullName, out var v) && v is Style s)
                found = s;
            if (found == implicitStyle)
                return;
            implicitStyle?.Unapply(this);
            implicitStyle = found;
            implicitStyle?.Apply(this);
        }
    }

    public interface IVisual { }

    public static class VisualMarker
    {
        sealed class Marker : IVisual
        {
            public string Name;
            public override string ToString() => Name;
        }
        public static IVisual Default { get; } = new Marker { Name = "Default" };
        public static IVisual Material { get; } = new Marker { Name = "Material" };
        public static IVisual MatchParent { get; } = new Marker { Name = "MatchParent" };
        public static readonly BindableProperty VisualTypeProperty = BindableProperty.CreateAttached("VisualType", typeof(IVisual), typeof(VisualMarker), Default);
        public static IVisual GetVisualType(BindableObject b) => (IVisual)b.GetValue(VisualTypeProperty);
        public static void SetVisualType(BindableObject b, IVisual value) => b.SetValue(VisualTypeProperty, value);
    }

    public class VisualElement : NavigableElement
    {
        ResourceDictionary resources;
        public VisualElement()
        {
            var triggers = new ObservableCollection<TriggerBase>();
            triggers.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null)
                    foreach (TriggerBase t in e.OldItems)
                        t.DetachFrom(this);
                if (e.NewItems != null)
                    foreach (TriggerBase t in e.NewItems)
                        t.AttachTo(this);
            };
            Triggers = triggers;
        }

        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1.0);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty BackgroundProperty = BindableProperty.Create(nameof(Background), typeof(Brush), typeof(VisualElement), null);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1.0);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1.0);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1.0);
        public static readonly BindableProperty VisualProperty = BindableProperty.Create(nameof(Visual), typeof(IVisual), typeof(VisualElement), VisualMarker.Default);
        public static readonly BindableProperty TabIndexProperty = BindableProperty.Create(nameof(TabIndex), typeof(int), typeof(VisualElement), 0);

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public IVisual Visual { get => (IVisual)GetValue(VisualProperty); set => SetValue(VisualProperty, value); }
        public int TabIndex { get => (int)GetValue(TabIndexProperty); set => SetValue(TabIndexProperty, value); }
        /// <summary>
        /// Width and Height simply echo the requested sizes, so they stay at -1 until a request is
        /// set. In Xamarin.Forms they report the size that layout gave the element.
        /// </summary>
        public double Width => WidthRequest;
        public double Height => HeightRequest;

        public IList<TriggerBase> Triggers { get; }

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set
            {
                resources = value;
                ResourcesChanged();
            }
        }

        internal override ResourceDictionary OwnResources => resources;

        /// <summary>
        /// Always reports success without any platform focus. In Xamarin.Forms the result says
        /// whether focus was actually obtained.
        /// </summary>
        public bool Focus() => true;
    }

    public static class ViewExtensions
    {
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            // Opacity jumps to the target at once, and length and easing are ignored.
            // Xamarin.Forms animates the change over length milliseconds.
            view.Opacity = opacity;
            return Task.FromResult(true);
        }
    }

    public class Easing
    {
        /// <summary>
        /// Linear here carries no easing function. In Xamarin.Forms each Easing wraps a function
        /// that maps time to progress.
        /// </summary>
        public static readonly Easing Linear = new Easing();
    }

    public class View : VisualElement
    {
        public View()
        {
            var gestures = new ObservableCollection<IGestureRecognizer>();
            gestures.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null)
                    foreach (var g in e.OldItems.OfType<Element>())
                        RemoveLogical(g);
                if (e.NewItems != null)
                    foreach (var g in e.NewItems.OfType<Element>())
                        AddLogical(g);
            };
            GestureRecognizers = gestures;
        }

        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }
    }

    // A list whose items become logical children of an owner element.
    public class ElementCollection<T> : ObservableCollection<T> where T : class
    {
        readonly Element owner;
        public ElementCollection(Element owner) { this.owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (item is Element e)
                owner.AddLogical(e, index);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            if (item is Element e)
                owner.RemoveLogical(e);
        }

        protected override void SetItem(int index, T item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            foreach (var item in this.ToList())
                if (item is Element e)
                    owner.RemoveLogical(e);
            base.ClearItems();
        }
    }

    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }
    }

    [ContentProperty(nameof(Children))]
    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout() { Children = new ElementCollection<T>(this); }
        public IList<T> Children { get; }
    }

    public sealed class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> inner = new Dictionary<string, object>();
        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

        public object this[string key]
        {
            get
            {
                if (TryGetValue(key, out var v))
                    return v;
                throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            }
            set => inner[key] = value;
        }

        public bool TryGetValue(string key, out object value)
        {
            if (key != null && inner.TryGetValue(key, out value))
                return true;
            foreach (var m in MergedDictionaries.Reverse())
                if (m.TryGetValue(key, out value))
                    return true;
            value = null;
            return false;
        }

        public void Add(string key, object value) => inner[key] = value;
        public void Add(Style implicitStyle) => inner[implicitStyle.TargetType.FullName] = implicitStyle;
        public void Add(ResourceDictionary mergedResourceDictionary) => MergedDictionaries.Add(mergedResourceDictionary);
        public bool ContainsKey(string key) => TryGetValue(key, out _);
        public bool Remove(string key) => inner.Remove(key);
        public void Clear() => inner.Clear();
        public ICollection<string> Keys => inner.Keys;
        public ICollection<object> Values => inner.Values;
        public int Count => inner.Count;
        bool ICollection<KeyValuePair<string, object>>.IsReadOnly => false;
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => inner[item.Key] = item.Value;
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)inner).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)inner).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => inner.Remove(item.Key);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => inner.GetEnumerator();
    }

    [ContentProperty(nameof(Value))]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        public string TargetName { get; set; }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public Style BasedOn { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();

        IEnumerable<Setter> AllSetters() => (BasedOn?.AllSetters() ?? Enumerable.Empty<Setter>()).Concat(Setters);
        IEnumerable<TriggerBase> AllTriggers() => (BasedOn?.AllTriggers() ?? Enumerable.Empty<TriggerBase>()).Concat(Triggers);

        internal void Apply(BindableObject target)
        {
            foreach (var s in AllSetters())
            {
                if (s.Property == null)
                    continue;
                if (s.Value is BindingBase b)
                    target.SetBinding(s.Property, b);
                else
                    target.SetLayer(s.Property, BindableObject.Layer.Style, s.Value, null);
            }
            if (target is VisualElement ve)
                foreach (var t in AllTriggers())
                    t.AttachTo(ve);
        }

        internal void Unapply(BindableObject target)
        {
            foreach (var s in AllSetters())
                if (s.Property != null)
                    target.SetLayer(s.Property, BindableObject.Layer.Style, null, null, remove: true);
            if (target is VisualElement ve)
                foreach (var t in AllTriggers())
                    t.DetachFrom(ve);
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
    }

    public class NameScope : INameScope
    {
        readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value)
        {
            if (bindable.GetValue(NameScopeProperty) == null)
                bindable.SetValue(NameScopeProperty, value);
        }

        public object FindByName(string name) => name != null && names.TryGetValue(name, out var o) ? o : null;

        public void RegisterName(string name, object scopedElement)
        {
            if (names.ContainsKey(name))
                throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            names[name] = scopedElement;
        }

        public void UnregisterName(string name) => names.Remove(name);
    }
}
