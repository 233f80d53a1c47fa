// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Binding, TemplateBinding, RelativeBindingSource, value converters and the binding engine (dotted paths, indexers, INotifyPropertyChanged tracking, two-way).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        /// <summary>
        /// Xamarin.Forms throws InvalidOperationException when a binding is changed after it has
        /// been applied; these setters, and those of Binding, never check.
        /// </summary>
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
        internal bool HasFallback => FallbackValue != null;
    }

    public class Binding : BindingBase
    {
        public const string SelfPath = ".";
        public Binding() { }
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            // A null or blank path is accepted here and later read as a self path, while
            // Xamarin.Forms throws for both in this constructor.
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }
        public string Path { get; set; } = SelfPath;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    public sealed class TemplateBinding : BindingBase
    {
        public TemplateBinding() { }
        public TemplateBinding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
        }
        public string Path { get; set; } = Binding.SelfPath;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
    }

    public enum RelativeBindingSourceMode { TemplatedParent, Self, FindAncestor, FindAncestorBindingContext }

    public sealed class RelativeBindingSource
    {
        public RelativeBindingSource(RelativeBindingSourceMode mode, Type ancestorType = null, int ancestorLevel = 1)
        {
            // A find-ancestor mode with no ancestor type is accepted here and then matches any
            // parent, while Xamarin.Forms throws InvalidOperationException for it.
            Mode = mode;
            AncestorType = ancestorType;
            AncestorLevel = ancestorLevel;
        }
        public RelativeBindingSourceMode Mode { get; }
        public Type AncestorType { get; }
        public int AncestorLevel { get; }
        public static RelativeBindingSource Self { get; } = new RelativeBindingSource(RelativeBindingSourceMode.Self);
        public static RelativeBindingSource TemplatedParent { get; } = new RelativeBindingSource(RelativeBindingSourceMode.TemplatedParent);
    }

    // Holds one binding applied to one target property.
    internal sealed class BindingExpression
    {
        readonly BindableObject target;
        readonly BindableProperty property;
        public readonly BindingBase Binding;
        public readonly BindingMode Mode;
        public bool Applying;
        readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> subs = new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();
        readonly List<Element> watchedParents = new List<Element>();
        bool appliedOnce;

        public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
        {
            this.target = target;
            this.property = property;
            Binding = binding;
            Mode = binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;
        }

        string Path => (Binding as Binding)?.Path ?? (Binding as TemplateBinding)?.Path;
        IValueConverter Converter => (Binding as Binding)?.Converter ?? (Binding as TemplateBinding)?.Converter;
        object ConverterParameter => (Binding is Binding b) ? b.ConverterParameter : (Binding as TemplateBinding)?.ConverterParameter;

        public bool UsesContext => Binding is Binding b && b.Source == null;

        object ResolveSource(out bool found)
        {
            found = true;
            if (Binding is TemplateBinding)
                return FindTemplatedParent(out found);
            var src = ((Binding)Binding).Source;
            if (src is RelativeBindingSource rel)
            {
                switch (rel.Mode)
                {
                    case RelativeBindingSourceMode.Self:
                        return target;
                    case RelativeBindingSourceMode.TemplatedParent:
                        return FindTemplatedParent(out found);
                    default:
                        var level = 0;
                        for (var e = (target as Element)?.Parent; e != null; e = e.Parent)
                        {
                            if (rel.AncestorType == null || rel.AncestorType.IsInstanceOfType(e) ||
                                (rel.Mode == RelativeBindingSourceMode.FindAncestorBindingContext && rel.AncestorType.IsInstanceOfType(e.BindingContext)))
                            {
                                if (++level >= rel.AncestorLevel)
                                    return rel.Mode == RelativeBindingSourceMode.FindAncestorBindingContext ? e.BindingContext : e;
                            }
                        }
                        WatchParents();
                        found = false;
                        return null;
                }
            }
            if (src != null)
                return src;
            if (property == BindableObject.BindingContextProperty)
                return (target as Element)?.Parent?.BindingContext;
            return target.BindingContext;
        }

        object FindTemplatedParent(out bool found)
        {
            for (var e = target as Element; e != null; e = e.Parent)
            {
                if (e.TemplatedParent != null)
                {
                    found = true;
                    return e.TemplatedParent;
                }
            }
            WatchParents();
            found = false;
            return null;
        }

        void WatchParents()
        {
            for (var e = target as Element; e != null; e = e.Parent)
            {
                if (watchedParents.Contains(e))
                    continue;
                watchedParents.Add(e);
                e.ParentSet += OnParentSet;
            }
        }

        void OnParentSet(object sender, EventArgs e) => Apply();

        public void Apply()
        {
            Unsubscribe();
            if (Mode == BindingMode.OneTime && appliedOnce)
                return;
            var source = ResolveSource(out var found);
            if (!found)
                return;
            var parts = ParsePath(Path);
            object current = source;
            var ok = true;
            for (var i = 0; i < parts.Count; i++)
            {
                if (current == null)
                {
                    ok = false;
                    break;
                }
                Subscribe(current, parts[i]);
                if (!TryGetPart(current, parts[i], out current))
                {
                    ok = false;
                    break;
                }
            }
            if (Mode == BindingMode.OneWayToSource)
            {
                TargetChanged();
                return;
            }
            appliedOnce = true;
            object value;
            if (!ok)
                value = Binding.FallbackValue ?? (Converter != null && current == null && parts.Count > 0 && source != null ? ConvertValue(null) : property.DefaultValue);
            else
                value = ConvertValue(current);
            Applying = true;
            try
            {
                target.SetLayer(property, BindableObject.Layer.Local, value, null);
            }
            catch (Exception)
            {
                if (!Equals(value, property.DefaultValue))
                    target.SetLayer(property, BindableObject.Layer.Local, property.DefaultValue, null);
            }
            finally
            {
                Applying = false;
            }
        }

        object ConvertValue(object value)
        {
            var conv = Converter;
            if (conv != null)
                value = conv.Convert(value, property.ReturnType, ConverterParameter, CultureInfo.CurrentUICulture);
            if (value == null && Binding.TargetNullValue != null)
                value = Binding.TargetNullValue;
            if (Binding.StringFormat != null && value != null)
                value = string.Format(CultureInfo.CurrentUICulture, Binding.StringFormat, value);
            return value;
        }

        public void TargetChanged()
        {
            if (Applying || (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource))
                return;
            var source = ResolveSource(out var found);
            var parts = ParsePath(Path);
            if (!found || source == null || parts.Count == 0)
                return;
            object current = source;
            for (var i = 0; i < parts.Count - 1; i++)
            {
                if (current == null || !TryGetPart(current, parts[i], out current))
                    return;
            }
            if (current == null)
                return;
            var value = target.GetValue(property);
            var last = parts[parts.Count - 1];
            var pi = FindProperty(current.GetType(), last);
            if (pi == null || !pi.CanWrite)
                return;
            if (Converter != null)
                value = Converter.ConvertBack(value, pi.PropertyType, ConverterParameter, CultureInfo.CurrentUICulture);
            try
            {
                value = ValueConversion.Convert(value, pi.PropertyType);
                if (!Equals(pi.GetValue(current), value))
                    pi.SetValue(current, value);
            }
            catch (Exception)
            {
            }
        }

        static PropertyInfo FindProperty(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                var pi = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (pi != null)
                    return pi;
            }
            return null;
        }

        internal static List<string> ParsePath(string path)
        {
            var parts = new List<string>();
            if (string.IsNullOrWhiteSpace(path) || path.Trim() == ".")
                return parts;
            foreach (var raw in path.Trim().Split('.'))
            {
                var p = raw.Trim();
                while (p.Length > 0)
                {
                    var lb = p.IndexOf('[');
                    if (lb < 0)
                    {
                        parts.Add(p);
                        break;
                    }
                    if (lb > 0)
                        parts.Add(p.Substring(0, lb));
                    var rb = p.IndexOf(']', lb);
                    parts.Add(p.Substring(lb, rb - lb + 1));
                    p = p.Substring(rb + 1);
                }
            }
            return parts;
        }

        static bool TryGetPart(object obj, string part, out object value)
        {
            value = null;
            if (part.StartsWith("["))
            {
                var key = part.Substring(1, part.Length - 2).Trim();
                if (obj is IList list && int.TryParse(key, out var idx))
                {
                    if (idx < 0 || idx >= list.Count)
                        return false;
                    value = list[idx];
                    return true;
                }
                if (obj is IDictionary dict)
                {
                    if (!dict.Contains(key))
                        return false;
                    value = dict[key];
                    return true;
                }
                var indexer = obj.GetType().GetProperties().FirstOrDefault(pi => pi.GetIndexParameters().Length == 1);
                if (indexer == null)
                    return false;
                try
                {
                    value = indexer.GetValue(obj, new[] { ValueConversion.Convert(key, indexer.GetIndexParameters()[0].ParameterType) });
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            var prop = FindProperty(obj.GetType(), part);
            if (prop == null || prop.GetIndexParameters().Length > 0)
            {
                var field = obj.GetType().GetField(part, BindingFlags.Public | BindingFlags.Instance);
                if (field == null)
                    return false;
                value = field.GetValue(obj);
                return true;
            }
            try
            {
                value = prop.GetValue(obj);
                return true;
            }
            catch (TargetInvocationException)
            {
                return false;
            }
        }

        void Subscribe(object obj, string part)
        {
            if (!(obj is INotifyPropertyChanged inpc))
                return;
            var name = part.StartsWith("[") ? "Item" : part;
            PropertyChangedEventHandler h = (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || (name == "Item" && e.PropertyName.StartsWith("Item")))
                    Host.OnMain(Apply);
            };
            inpc.PropertyChanged += h;
            subs.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(inpc, h));
            if (part.StartsWith("[") && obj is System.Collections.Specialized.INotifyCollectionChanged ncc)
            {
                System.Collections.Specialized.NotifyCollectionChangedEventHandler ch = (s, e) => Host.OnMain(Apply);
                ncc.CollectionChanged += ch;
                collSubs.Add(new KeyValuePair<System.Collections.Specialized.INotifyCollectionChanged, System.Collections.Specialized.NotifyCollectionChangedEventHandler>(ncc, ch));
            }
        }

        readonly List<KeyValuePair<System.Collections.Specialized.INotifyCollectionChanged, System.Collections.Specialized.NotifyCollectionChangedEventHandler>> collSubs
            = new List<KeyValuePair<System.Collections.Specialized.INotifyCollectionChanged, System.Collections.Specialized.NotifyCollectionChangedEventHandler>>();

        void Unsubscribe()
        {
            foreach (var kv in subs)
                kv.Key.PropertyChanged -= kv.Value;
            subs.Clear();
            foreach (var kv in collSubs)
                kv.Key.CollectionChanged -= kv.Value;
            collSubs.Clear();
        }

        public void Detach()
        {
            Unsubscribe();
            foreach (var e in watchedParents)
                e.ParentSet -= OnParentSet;
            watchedParents.Clear();
        }
    }

}

namespace Xamarin.Forms.Internals
{
    using System;
    // Runtime conversion of bound or set values to a property's type (bound strings to Color, ImageSource, numbers ...).
    public static class ValueConversion
    {
        public static object Convert(object value, Type type)
        {
            if (type == null || type == typeof(object))
                return value;
            if (value == null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            var under = Nullable.GetUnderlyingType(type) ?? type;
            if (under.IsInstanceOfType(value))
                return value;
            if (under == typeof(string))
                return value.ToString();
            var op = FindImplicit(value.GetType(), under);
            if (op != null)
                return op.Invoke(null, new[] { value });
            if (value is string s)
            {
                s = s.Trim();
                if (under == typeof(Color))
                    return ParseColor(s);
                if (under == typeof(Thickness))
                {
                    var n = s.Split(',').Select(x => double.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray();
                    return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
                }
                if (under == typeof(GridLength))
                    return GridLength.Parse(s);
                if (under == typeof(LayoutOptions))
                    return typeof(LayoutOptions).GetField(s).GetValue(null);
                if (under.IsEnum)
                    return Enum.Parse(under, s, true);
                if (under == typeof(IVisual))
                    return typeof(VisualMarker).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)?.GetValue(null) ?? VisualMarker.Default;
                if (under == typeof(double) && !double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _) && Enum.TryParse<NamedSize>(s, true, out var named))
                    return Device.GetNamedSize(named, (Type)null);
                if (under == typeof(Brush))
                    return new SolidColorBrush(ParseColor(s));
                if (under == typeof(ImageSource))
                    return ImageSource.FromString(s);
                if (under == typeof(Uri))
                    return new Uri(s, UriKind.RelativeOrAbsolute);
                if (under == typeof(bool))
                    return bool.Parse(s);
            }
            if (under.IsEnum && value is IConvertible)
                return Enum.ToObject(under, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(under))
                return System.Convert.ChangeType(value, under, CultureInfo.InvariantCulture);
            return value;
        }

        public static Color ParseColor(string s)
        {
            if (s.StartsWith("#"))
                return Color.FromHex(s);
            var f = typeof(Color).GetField(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f != null)
                return (Color)f.GetValue(null);
            var p = typeof(Color).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p != null && p.PropertyType == typeof(Color))
                return (Color)p.GetValue(null);
            return Color.FromHex(s);
        }

        static MethodInfo FindImplicit(Type from, Type to)
        {
            foreach (var t in new[] { to, from })
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if (m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters()[0].ParameterType.IsAssignableFrom(from))
                        return m;
            return null;
        }
    }
}
