// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): MessagingCenter, DependencyService, Device, OnPlatform/OnIdiom, PlatformConfiguration and Internals attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public static class MessagingCenter
    {
        sealed class Sub
        {
            public object Subscriber;
            public string Message;
            public Type SenderType, ArgsType;
            public Action<object, object> Callback;
        }

        /// <summary>
        /// This stub keeps strong references to subscribers, so a subscriber stays alive until it
        /// is unsubscribed. Xamarin.Forms holds subscribers only through weak references.
        /// </summary>
        static readonly List<Sub> subs = new List<Sub>();

        static void Add(object subscriber, string message, Type sender, Type args, Action<object, object> callback)
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            lock (subs)
                subs.Add(new Sub { Subscriber = subscriber, Message = message, SenderType = sender, ArgsType = args, Callback = callback });
        }

        static void Raise(Type sender, Type args, string message, object s, object a)
        {
            List<Sub> list;
            lock (subs)
                list = subs.Where(x => x.Message == message && x.SenderType == sender && x.ArgsType == args).ToList();
            foreach (var sub in list)
            {
                bool still;
                lock (subs)
                    still = subs.Contains(sub);
                if (still)
                    sub.Callback(s, a);
            }
        }

        static void Remove(object subscriber, string message, Type sender, Type args)
        {
            lock (subs)
                subs.RemoveAll(x => Equals(x.Subscriber, subscriber) && x.Message == message && x.SenderType == sender && x.ArgsType == args);
        }

        /// <summary>
        /// This stub does not reject a null callback, so it fails only with a
        /// NullReferenceException once a matching message is sent. Xamarin.Forms throws
        /// ArgumentNullException at subscribe time.
        /// </summary>
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => Add(subscriber, message, typeof(TSender), null, (s, a) =>
            {
                if (source == null || ReferenceEquals(s, source))
                    callback((TSender)s);
            });

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => Add(subscriber, message, typeof(TSender), typeof(TArgs), (s, a) =>
            {
                if (source == null || ReferenceEquals(s, source))
                    callback((TSender)s, (TArgs)a);
            });

        /// <summary>
        /// A null sender is not rejected in this stub, and subscribers with no source filter still
        /// get the call. Xamarin.Forms throws ArgumentNullException for a null sender.
        /// </summary>
        public static void Send<TSender>(TSender sender, string message) where TSender : class => Raise(typeof(TSender), null, message, sender, null);
        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class => Raise(typeof(TSender), typeof(TArgs), message, sender, args);
        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class => Remove(subscriber, message, typeof(TSender), null);
        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class => Remove(subscriber, message, typeof(TSender), typeof(TArgs));
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        internal Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly List<Type> types = new List<Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

        public static void Register<T>() where T : class => Register<T, T>();

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (types)
            {
                types.Remove(typeof(TImpl));
                types.Insert(0, typeof(TImpl));
                instances.Remove(typeof(T));
            }
        }

        static void Scan()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!scanned.Add(asm) || asm.IsDynamic)
                    continue;
                try
                {
                    foreach (DependencyAttribute a in asm.GetCustomAttributes(typeof(DependencyAttribute)))
                        if (!types.Contains(a.Implementor))
                            types.Add(a.Implementor);
                }
                catch (Exception)
                {
                }
            }
        }

        public static T Get<T>() where T : class
        {
            lock (types)
            {
                if (instances.TryGetValue(typeof(T), out var inst))
                    return (T)inst;
                Scan();
                var impl = types.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (impl == null)
                    return null;
                var obj = (T)Activator.CreateInstance(impl);
                instances[typeof(T)] = obj;
                return obj;
            }
        }

    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        /// <summary>
        /// This stub fixes the value to Android whatever the host is, so OnPlatform and any
        /// RuntimePlatform checks always take the Android branch. Xamarin.Forms reports the
        /// platform the app actually runs on.
        /// </summary>
        public static string RuntimePlatform => Android;
        public static TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;

        public static void BeginInvokeOnMainThread(Action action) => Host.Post(action);

        public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() => { action(); return true; });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();
            Host.Post(() =>
            {
                try
                {
                    tcs.SetResult(func());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            return tcs.Task;
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => InvokeOnMainThreadAsync<Task>(funcTask).Unwrap();
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => InvokeOnMainThreadAsync<Task<T>>(funcTask).Unwrap();

        public static void StartTimer(TimeSpan interval, Func<bool> callback) => Host.StartTimer(interval, callback);

        /// <summary>
        /// This stub only writes the URI to the console. Xamarin.Forms hands the URI to the
        /// platform, which opens it in an external app such as the browser.
        /// </summary>
        public static void OpenUri(Uri uri) => Console.WriteLine(">> launcher: " + uri);

        /// <summary>
        /// This stub returns fixed sizes and ignores targetElementType. Xamarin.Forms asks the
        /// platform for named sizes, so they can differ by element type and device settings.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Header: return 14;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

    }

    [ContentProperty(nameof(Value))]
    public class On
    {
        public IList<string> Platform { get; set; } = new List<string>();
        public object Value { get; set; }
    }

    [ContentProperty(nameof(Platforms))]
    public class OnPlatform<T>
    {
        public T Default { get; set; }
        public IList<On> Platforms { get; } = new List<On>();
        bool hasAndroid;
        T android;
        public T Android { get => android; set { android = value; hasAndroid = true; } }
        public T iOS { get; set; }

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            foreach (var on in onPlatform.Platforms)
                if (on.Platform != null && on.Platform.Any(p => p.Trim() == Device.RuntimePlatform))
                    return on.Value is T t ? t : (T)Internals.ValueConversion.Convert(on.Value, typeof(T));
            return onPlatform.hasAndroid ? onPlatform.android : onPlatform.Default;
        }
    }

    public class OnIdiom<T>
    {
        public T Phone { get; set; }
        public T Tablet { get; set; }
        public T Desktop { get; set; }
        public T TV { get; set; }
        public T Watch { get; set; }
        public T Default { get; set; }

        /// <summary>
        /// In this stub, the Desktop, TV and Watch idioms all fall to Default even when those
        /// properties are set. Xamarin.Forms returns the matching property for those idioms.
        /// </summary>
        public static implicit operator T(OnIdiom<T> onIdiom)
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Phone: return onIdiom.Phone;
                case TargetIdiom.Tablet: return onIdiom.Tablet;
                default: return onIdiom.Default;
            }
        }
    }

    public static class AutomationProperties
    {
        public static readonly BindableProperty NameProperty = BindableProperty.CreateAttached("Name", typeof(string), typeof(AutomationProperties), null);
        public static readonly BindableProperty IsInAccessibleTreeProperty = BindableProperty.CreateAttached("IsInAccessibleTree", typeof(bool?), typeof(AutomationProperties), null);
        public static string GetName(BindableObject b) => (string)b.GetValue(NameProperty);
        public static void SetName(BindableObject b, string value) => b.SetValue(NameProperty, value);
        public static bool? GetIsInAccessibleTree(BindableObject b) => (bool?)b.GetValue(IsInAccessibleTreeProperty);
        public static void SetIsInAccessibleTree(BindableObject b, bool? value) => b.SetValue(IsInAccessibleTreeProperty, value);
    }
}

namespace Xamarin.Forms.Internals
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
        {
            foreach (var item in enumeration)
                action(item);
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public PreserveAttribute() { }
        public PreserveAttribute(bool allMembers, bool conditional) { AllMembers = allMembers; Conditional = conditional; }
        public bool AllMembers;
        public bool Conditional;
    }
}

namespace Xamarin.Forms
{
    public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        TElement Element { get; }
    }

    public interface IConfigPlatform { }

    internal sealed class PlatformConfig<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        public PlatformConfig(TElement element) { Element = element; }
        public TElement Element { get; }
    }

}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class Android : IConfigPlatform { }
    public sealed class iOS : IConfigPlatform { }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.CreateAttached("UseSafeArea", typeof(bool), typeof(Page), false);
        public static bool GetUseSafeArea(BindableObject element) => (bool)element.GetValue(UseSafeAreaProperty);
        public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);
    }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    using FormsElement = Xamarin.Forms.WebView;

    public static class WebView
    {
        public static readonly BindableProperty EnableZoomControlsProperty = BindableProperty.CreateAttached("EnableZoomControls", typeof(bool), typeof(WebView), false);
        public static readonly BindableProperty DisplayZoomControlsProperty = BindableProperty.CreateAttached("DisplayZoomControls", typeof(bool), typeof(WebView), true);
        public static bool GetEnableZoomControls(FormsElement element) => (bool)element.GetValue(EnableZoomControlsProperty);
        public static void SetEnableZoomControls(FormsElement element, bool value) => element.SetValue(EnableZoomControlsProperty, value);
        public static bool GetDisplayZoomControls(FormsElement element) => (bool)element.GetValue(DisplayZoomControlsProperty);
        public static void SetDisplayZoomControls(FormsElement element, bool value) => element.SetValue(DisplayZoomControlsProperty, value);
        public static IPlatformElementConfiguration<Android, FormsElement> EnableZoomControls(this IPlatformElementConfiguration<Android, FormsElement> config, bool value)
        {
            SetEnableZoomControls(config.Element, value);
            return config;
        }
        public static IPlatformElementConfiguration<Android, FormsElement> DisplayZoomControls(this IPlatformElementConfiguration<Android, FormsElement> config, bool value)
        {
            SetDisplayZoomControls(config.Element, value);
            return config;
        }
    }
}
