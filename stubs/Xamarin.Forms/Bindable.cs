// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): bindable properties, bindable objects and value layers (default < inherited < style < local < trigger).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsAttached { get; }
        internal BindingPropertyChangedDelegate Changed;
        internal BindingPropertyChangingDelegate Changing;
        internal CoerceValueDelegate Coerce;
        internal CreateDefaultValueDelegate DefaultCreator;
        internal ValidateValueDelegate Validate;

        /// <summary>
        /// A default value of the wrong type is accepted here, while Xamarin.Forms throws
        /// ArgumentException when the default does not match the return type.
        /// </summary>
        BindableProperty(string name, Type returnType, Type declaringType, object defaultValue, BindingMode mode,
            ValidateValueDelegate validate, BindingPropertyChangedDelegate changed, BindingPropertyChangingDelegate changing,
            CoerceValueDelegate coerce, CreateDefaultValueDelegate creator, bool attached)
        {
            PropertyName = name;
            ReturnType = returnType;
            DeclaringType = declaringType;
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            DefaultValue = defaultValue;
            DefaultBindingMode = mode == BindingMode.Default ? BindingMode.OneWay : mode;
            Validate = validate;
            Changed = changed;
            Changing = changing;
            Coerce = coerce;
            DefaultCreator = creator;
            IsAttached = attached;
        }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true);

        public override string ToString() => DeclaringType.Name + "." + PropertyName;
    }

    /// <summary>
    /// Unlike Xamarin.Forms, this stub offers no PropertyChanging event, so only PropertyChanged
    /// and BindingContextChanged reach listeners.
    /// </summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        internal sealed class Slot
        {
            public bool HasDefault, HasInherited, HasStyle, HasLocal;
            public object Default, Inherited, Style, Local;
            public List<KeyValuePair<object, object>> Triggers;
            public BindingExpression Binding;
        }

        readonly Dictionary<BindableProperty, Slot> slots = new Dictionary<BindableProperty, Slot>();

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null,
            propertyChanged: (b, o, n) => b.BindingContextDidChange());

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        Slot GetSlot(BindableProperty p, bool create)
        {
            if (!slots.TryGetValue(p, out var s) && create)
                slots[p] = s = new Slot();
            return s;
        }

        object Effective(BindableProperty p, Slot s)
        {
            if (s != null)
            {
                if (s.Triggers != null && s.Triggers.Count > 0)
                    return s.Triggers[s.Triggers.Count - 1].Value;
                if (s.HasLocal)
                    return s.Local;
                if (s.HasStyle)
                    return s.Style;
                if (s.HasInherited)
                    return s.Inherited;
                if (s.HasDefault)
                    return s.Default;
            }
            if (p.DefaultCreator != null)
            {
                s = s ?? GetSlot(p, true);
                if (!s.HasDefault)
                {
                    s.Default = p.DefaultCreator(this);
                    s.HasDefault = true;
                }
                return s.Default;
            }
            return p.DefaultValue;
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            return Effective(property, GetSlot(property, false));
        }

        internal bool HasLocalValue(BindableProperty property)
        {
            var s = GetSlot(property, false);
            return s != null && (s.HasLocal || s.Binding != null);
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            var s = GetSlot(property, false);
            if (s?.Binding != null && s.Binding.Mode != BindingMode.TwoWay && s.Binding.Mode != BindingMode.OneWayToSource && !s.Binding.Applying)
                RemoveBinding(property);
            // Xamarin.Forms SetValue also drops a dynamic resource set on the property, but this
            // stub leaves the key in dynamicResources.
            SetLayer(property, Layer.Local, value, null);
        }

        // A per-instance default (below styles), e.g. Frame's padding.
        internal void SetDefaultValue(BindableProperty p, object value)
        {
            var s = GetSlot(p, true);
            s.Default = value;
            s.HasDefault = true;
        }

        internal enum Layer { Inherited, Style, Local, Trigger }

        internal void SetLayer(BindableProperty p, Layer layer, object value, object owner, bool remove = false)
        {
            if (!remove)
            {
                // Here the value is coerced before it is validated, and a failed conversion can
                // throw or pass through; Xamarin.Forms validates before coercing and skips an
                // unconvertible value with a logged warning.
                value = ValueConversion.Convert(value, p.ReturnType);
                if (p.Coerce != null)
                    value = p.Coerce(this, value);
                if (p.Validate != null && !p.Validate(this, value))
                    throw new ArgumentException($"Value is an invalid value for {p.PropertyName}", nameof(value));
            }
            var s = GetSlot(p, true);
            var old = Effective(p, s);
            switch (layer)
            {
                case Layer.Inherited:
                    s.HasInherited = !remove; s.Inherited = value; break;
                case Layer.Style:
                    s.HasStyle = !remove; s.Style = value; break;
                case Layer.Local:
                    s.HasLocal = true; s.Local = value; break;
                case Layer.Trigger:
                    s.Triggers = s.Triggers ?? new List<KeyValuePair<object, object>>();
                    s.Triggers.RemoveAll(kv => kv.Key == owner);
                    if (!remove)
                        s.Triggers.Add(new KeyValuePair<object, object>(owner, value));
                    break;
            }
            var now = Effective(p, s);
            if (!Equals(old, now) || (layer == Layer.Local && p == BindingContextProperty && !ReferenceEquals(old, now)))
            {
                // The changing callback runs after the layer is stored, so GetValue inside it
                // already returns the new value; Xamarin.Forms calls it before storing.
                p.Changing?.Invoke(this, old, now);
                Changed(p, old, now);
            }
        }

        void Changed(BindableProperty p, object old, object now)
        {
            p.Changed?.Invoke(this, old, now);
            OnPropertyChanged(p.PropertyName);
            var s = GetSlot(p, false);
            s?.Binding?.TargetChanged();
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null)
                throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null)
                throw new ArgumentNullException(nameof(binding));
            RemoveBinding(targetProperty);
            var s = GetSlot(targetProperty, true);
            s.Binding = new BindingExpression(this, targetProperty, binding);
            s.Binding.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            var s = GetSlot(property, false);
            if (s?.Binding == null)
                return;
            s.Binding.Detach();
            s.Binding = null;
        }

        internal void RefreshBinding(BindableProperty property) => GetSlot(property, false)?.Binding?.Apply();

        internal BindingBase GetBinding(BindableProperty property) => GetSlot(property, false)?.Binding?.Binding;

        internal void ReapplyBindings(bool contextOnly)
        {
            foreach (var kv in new List<KeyValuePair<BindableProperty, Slot>>(slots))
                if (kv.Value.Binding != null && (!contextOnly || kv.Value.Binding.UsesContext))
                    kv.Value.Binding.Apply();
        }

        void BindingContextDidChange()
        {
            ReapplyBindings(true);
            OnBindingContextChanged();
        }

        internal static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            var s = bindable.GetSlot(BindingContextProperty, false);
            if (s?.Binding != null)
            {
                if (s.Binding.UsesContext)
                    s.Binding.Apply();
                return;
            }
            if (s != null && s.HasLocal)
                return;
            bindable.SetLayer(BindingContextProperty, Layer.Inherited, value, null);
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        // Sets the property from a resource found by key (element, parents, Application) now and whenever resources or parents change.
        public void SetDynamicResource(BindableProperty property, string key)
        {
            dynamicResources[property] = key;
            if (FindResource(key, out var v))
                SetLayer(property, Layer.Local, v, null);
        }

        internal virtual bool FindResource(string key, out object value)
        {
            value = null;
            return Application.Current?.Resources.TryGetValue(key, out value) == true;
        }
        internal readonly Dictionary<BindableProperty, string> dynamicResources = new Dictionary<BindableProperty, string>();
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, null, stringFormat));
    }
}
