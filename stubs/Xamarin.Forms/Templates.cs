// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): triggers, templates (DataTemplate, selector, ControlTemplate), BindableLayout, gesture recognizers and commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// This stub has no EnterActions or ExitActions, which the Xamarin.Forms TriggerBase offers
    /// alongside Setters.
    /// </summary>
    [ContentProperty(nameof(Setters))]
    public abstract class TriggerBase : BindableObject
    {
        readonly List<VisualElement> attached = new List<VisualElement>();
        readonly HashSet<VisualElement> active = new HashSet<VisualElement>();
        protected TriggerBase(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void AttachTo(VisualElement ve)
        {
            if (attached.Contains(ve))
                return;
            attached.Add(ve);
            OnAttached(ve);
            Evaluate(ve);
        }

        internal void DetachFrom(VisualElement ve)
        {
            if (!attached.Remove(ve))
                return;
            OnDetached(ve);
            SetActive(ve, false);
        }

        internal abstract void OnAttached(VisualElement ve);
        internal abstract void OnDetached(VisualElement ve);
        internal abstract bool Matches(VisualElement ve);

        internal void Evaluate(VisualElement ve)
        {
            if (attached.Contains(ve))
                SetActive(ve, Matches(ve));
        }

        void SetActive(VisualElement ve, bool on)
        {
            if (on == active.Contains(ve))
                return;
            if (on)
                active.Add(ve);
            else
                active.Remove(ve);
            foreach (var s in Setters)
            {
                var target = s.TargetName != null ? ve.FindByName(s.TargetName) as BindableObject ?? ve : ve;
                if (s.Property != null)
                    target.SetLayer(s.Property, Layer.Trigger, s.Value, this, remove: !on);
            }
        }

        internal static bool ValueEquals(object actual, object wanted)
        {
            if (Equals(actual, wanted))
                return true;
            if (actual == null || wanted == null)
                return false;
            try
            {
                return Equals(actual, ValueConversion.Convert(wanted, actual.GetType()));
            }
            catch (Exception)
            {
                return string.Equals(actual.ToString(), wanted.ToString(), StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    public sealed class DataTrigger : TriggerBase
    {
        readonly BindableProperty probe;
        public DataTrigger(Type targetType) : base(targetType)
        {
            probe = BindableProperty.CreateAttached("DataTriggerProbe", typeof(object), typeof(DataTrigger), null,
                propertyChanged: (b, o, n) => Evaluate((VisualElement)b));
        }
        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        internal override void OnAttached(VisualElement ve)
        {
            if (Binding != null)
                ve.SetBinding(probe, Binding);
        }
        internal override void OnDetached(VisualElement ve) => ve.RemoveBinding(probe);
        internal override bool Matches(VisualElement ve) => ValueEquals(ve.GetValue(probe), Value);
    }

    public abstract class ElementTemplate
    {
        protected ElementTemplate() { }
        protected ElementTemplate(Type type) : this(() => Activator.CreateInstance(type)) { }
        protected ElementTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate; }
        public Func<object> LoadTemplate { get; set; }
        /// <summary>
        /// This stub's CreateContent does not apply a DataTemplate's stored values and bindings
        /// (only the internal Create does), and it runs on a selector too; the Xamarin.Forms
        /// version applies them and throws for a DataTemplateSelector.
        /// </summary>
        public object CreateContent()
        {
            if (LoadTemplate == null)
                throw new InvalidOperationException("LoadTemplate should not be null");
            return LoadTemplate();
        }
    }

    public class DataTemplate : ElementTemplate
    {
        readonly Dictionary<BindableProperty, BindingBase> bindings = new Dictionary<BindableProperty, BindingBase>();
        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        public DataTemplate() { }
        public DataTemplate(Type type) : base(type) { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
        public void SetBinding(BindableProperty property, BindingBase binding) => bindings[property] = binding;
        public void SetValue(BindableProperty property, object value) => values[property] = value;

        internal object Create()
        {
            var content = CreateContent();
            if (content is BindableObject bo)
            {
                foreach (var kv in values)
                    bo.SetValue(kv.Key, kv.Value);
                foreach (var kv in bindings)
                    bo.SetBinding(kv.Key, kv.Value);
            }
            return content;
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
        /// <summary>
        /// When OnSelectTemplate returns another selector, this stub asks that one in turn;
        /// Xamarin.Forms throws instead.
        /// </summary>
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var t = OnSelectTemplate(item, container);
            return t is DataTemplateSelector s ? s.SelectTemplate(item, container) : t;
        }
    }

    public class ControlTemplate : ElementTemplate
    {
        public ControlTemplate() { }
        public ControlTemplate(Type type) : base(type) { }
        public ControlTemplate(Func<object> createTemplate) : base(createTemplate) { }
    }

    internal static class DataTemplateExtensions
    {
        internal static DataTemplate SelectDataTemplate(this DataTemplate self, object item, BindableObject container)
            => self is DataTemplateSelector s ? s.SelectTemplate(item, container) : self;

        // Creates the view for one item: the selected template's content (a ViewCell gives its View), with the item as BindingContext.
        internal static View CreateItemView(DataTemplate template, object item, BindableObject container)
        {
            template = template?.SelectDataTemplate(item, container);
            object content = template != null ? template.Create() : new Label { Text = item?.ToString() };
            if (content is ViewCell cell)
                content = cell.View;
            var view = content as View ?? new Label { Text = content?.ToString() };
            view.BindingContext = item;
            return view;
        }
    }

    public static class BindableLayout
    {
        static readonly ConditionalWeakTable<Layout<View>, Tracker> trackers = new ConditionalWeakTable<Layout<View>, Tracker>();

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(BindableLayout), null,
            propertyChanged: (b, o, n) => Changed(b, o as IEnumerable, n as IEnumerable));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(BindableLayout), null,
            propertyChanged: (b, o, n) => Changed(b, null, null));
        public static readonly BindableProperty ItemTemplateSelectorProperty = BindableProperty.CreateAttached("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(BindableLayout), null,
            propertyChanged: (b, o, n) => Changed(b, null, null));

        public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);
        public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);
        public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
        public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);
        public static DataTemplateSelector GetItemTemplateSelector(BindableObject b) => (DataTemplateSelector)b.GetValue(ItemTemplateSelectorProperty);
        public static void SetItemTemplateSelector(BindableObject b, DataTemplateSelector value) => b.SetValue(ItemTemplateSelectorProperty, value);

        sealed class Tracker
        {
            public INotifyCollectionChanged Source;
            public NotifyCollectionChangedEventHandler Handler;
        }

        static void Changed(BindableObject b, IEnumerable oldSource, IEnumerable newSource)
        {
            if (!(b is Layout<View> layout))
                return;
            if (oldSource != null || newSource != null)
            {
                var tr = trackers.GetOrCreateValue(layout);
                if (tr.Source != null)
                    tr.Source.CollectionChanged -= tr.Handler;
                tr.Source = newSource as INotifyCollectionChanged;
                if (tr.Source != null)
                {
                    var weak = new WeakReference<Layout<View>>(layout);
                    // In this stub every change to the source rebuilds all children, while
                    // Xamarin.Forms adds, removes or replaces only the item views affected.
                    tr.Handler = (s, e) =>
                    {
                        if (weak.TryGetTarget(out var l))
                            Host.OnMain(() => Rebuild(l));
                    };
                    tr.Source.CollectionChanged += tr.Handler;
                }
            }
            Rebuild(layout);
        }

        static void Rebuild(Layout<View> layout)
        {
            var source = GetItemsSource(layout);
            var template = (DataTemplate)GetItemTemplateSelector(layout) ?? GetItemTemplate(layout);
            layout.Children.Clear();
            if (source == null)
                return;
            foreach (var item in source.Cast<object>().ToList())
                layout.Children.Add(DataTemplateExtensions.CreateItemView(template, item, layout));
        }
    }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public sealed class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }
        public event EventHandler Tapped;

        internal void SendTapped(Element sender)
        {
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter))
                cmd.Execute(CommandParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    public class Command : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;
        public Command(Action<object> execute) { this.execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
        public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }
        /// <summary>
        /// This stub accepts a null canExecute here and in the next constructor, and CanExecute
        /// then returns true for every parameter; Xamarin.Forms throws ArgumentNullException
        /// instead.
        /// </summary>
        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute) { this.canExecute = canExecute; }
        public Command(Action execute, Func<bool> canExecute) : this(execute) { if (canExecute != null) this.canExecute = o => canExecute(); }
        /// <summary>
        /// Nothing in this stub raises this event, and there is no ChangeCanExecute method, which
        /// Xamarin.Forms provides to raise it.
        /// </summary>
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);
        public void Execute(object parameter) => execute(parameter);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => execute(Cast(o))) { }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute(Cast(o)), o => canExecute(Cast(o))) { }
        /// <summary>
        /// This stub converts a parameter that is not a T. Xamarin.Forms' Command&lt;T&gt; does no
        /// conversion: such a parameter makes CanExecute return false, and Execute skips the
        /// action.
        /// </summary>
        static T Cast(object o) => o is T t ? t : (T)ValueConversion.Convert(o, typeof(T));
    }
}
