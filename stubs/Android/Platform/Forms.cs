// Stand-in for Xamarin.Forms.Platform.Android's start-up: Forms.Init, ExportRendererAttribute, FormsAppCompatActivity
// (LoadApplication) and the platform that gives each shown element whose type has an exported renderer its renderer.
// AndroidHost is plumbing for the phone (stubs/Device): it stands in for Android launching activities and intents.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            Handler = handler;
            Target = target;
        }

        public Type Handler { get; }
        public Type Target { get; }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            IsInitialized = true;
            Xamarin.Forms.Platform.Android.AndroidHost.FindRenderers();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        private Application application;

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            AndroidHost.Follow(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (application != null)
            {
                Host.Start(application);
            }
        }

        // The app's pages take the back button first (popping their stacks); at the root the activity finishes.
        public override void OnBackPressed()
        {
            if (!Host.Back())
            {
                base.OnBackPressed();
            }
        }
    }

    public static class AndroidHost
    {
        private static readonly Dictionary<Type, Type> renderers = new Dictionary<Type, Type>();
        private static readonly ConditionalWeakTable<Element, IVisualElementRenderer> made = new ConditionalWeakTable<Element, IVisualElementRenderer>();

        public static Activity CurrentActivity { get; private set; }

        // Android starting the app: the head's [Activity(MainLauncher = true)] is created and runs OnCreate, OnStart, OnResume.
        public static Activity Launch(Assembly head)
        {
            Xamarin.Essentials.WebAuthenticator.CallbackLauncher = LaunchUri;
            var type = Activities(head).FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("No MainLauncher activity in " + head.GetName().Name);
            return Start(type, new Intent(Intent.ActionMain));
        }

        // Android handing a URL to the activity whose intent filter takes its scheme (e.g. the pvt:// sign-in callback).
        public static bool LaunchUri(Uri uri)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Activities).FirstOrDefault(t =>
                t.GetCustomAttributes<IntentFilterAttribute>().Any(f => string.Equals(f.DataScheme, uri.Scheme, StringComparison.OrdinalIgnoreCase)
                    && f.Actions.Contains(Intent.ActionView)));
            if (type == null)
            {
                return false;
            }
            Device.BeginInvokeOnMainThread(() => Start(type, new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.OriginalString))));
            return true;
        }

        private static Activity Start(Type type, Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            if (!(activity.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory ?? false))
            {
                CurrentActivity = activity;
            }
            activity.RunCreate(null);
            return activity;
        }

        private static IEnumerable<Type> Activities(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types.Where(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ActivityAttribute>() != null);
        }

        internal static void FindRenderers()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var export in assembly.GetCustomAttributes<ExportRendererAttribute>())
                {
                    renderers[export.Handler] = export.Target;
                }
            }
        }

        private static bool following;

        // Like Android's platform, the main page (a Shell and its tab bar) gets its renderer as soon as it is set;
        // the elements of a page get theirs when it is shown.
        internal static void Follow(Application application)
        {
            if (!following)
            {
                following = true;
                Host.VisiblePageChanged += page => Refresh();
            }
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    Render(application.MainPage);
                }
            };
            Render(application.MainPage);
        }

        // Renders the visible page: the page, its containers (the Shell) and every element in it. Runs on each page change;
        // the phone calls it too before it prints, for elements added since.
        public static void Refresh()
        {
            var page = Host.VisiblePage;
            if (page == null)
            {
                return;
            }
            var containers = new List<Element>();
            for (var e = page.Parent; e != null; e = e.Parent)
            {
                containers.Insert(0, e);
            }
            foreach (var element in containers.Concat(new[] { page }).Concat(Host.Descendants(page)))
            {
                Render(element);
            }
        }

        // Gives the element its renderer if its type (or a base type) has an exported one, once.
        public static void Render(Element element)
        {
            if (element is VisualElement visual && !made.TryGetValue(element, out _))
            {
                var type = RendererType(element.GetType());
                if (type != null)
                {
                    var renderer = Create(type);
                    made.Add(element, renderer);
                    renderer.SetElement(visual);
                }
            }
        }

        private static Type RendererType(Type elementType)
        {
            for (var t = elementType; t != null; t = t.BaseType)
            {
                if (renderers.TryGetValue(t, out var renderer))
                {
                    return renderer;
                }
            }
            return null;
        }

        private static IVisualElementRenderer Create(Type type)
        {
            var context = (Context)CurrentActivity ?? Forms.Context;
            var withContext = type.GetConstructor(new[] { typeof(Context) });
            return (IVisualElementRenderer)(withContext != null ? withContext.Invoke(new object[] { context }) : Activator.CreateInstance(type));
        }

        public static IVisualElementRenderer RendererFor(Element element) => element != null && made.TryGetValue(element, out var r) ? r : null;

        // The native view the element's renderer made (e.g. Android.Webkit.WebView, Android.Widget.Button), or null.
        public static global::Android.Views.View NativeViewFor(Element element) => RendererFor(element)?.View;

        // A short text of the native view's state for the phone's screen, or null when the element has no renderer.
        public static string Describe(Element element)
        {
            var view = NativeViewFor(element);
            var text = view?.Describe();
            return string.IsNullOrEmpty(text) ? null : text;
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        Context AppContext { get; }
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }

            public Context AppContext => Application.Context;

            public void Init(Activity activity, Bundle bundle)
            {
                Activity = activity;
            }
        }
    }
}

namespace Xamarin.Essentials
{
    // Receives the sign-in callback URL (the subclass in the head carries its [IntentFilter]) and completes the sign-in.
    public class WebAuthenticatorCallbackActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var data = Intent?.Data;
            if (data != null)
            {
                WebAuthenticator.OnCallback(new Uri(data.ToString()));
            }
            Finish();
        }
    }
}
