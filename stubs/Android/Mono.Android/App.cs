// Stand-in for Mono.Android's Android.App, Android.Content, Android.OS and Android.Runtime: activities and their attributes,
// the application context with its data folders (VIRTUALTRACKER_DATA), intents, bundles, Android.Net.Uri, Java.IO.File on the
// real file system, and the Resource id lookup.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Android.OS
{
    /// <summary>
    /// Empty in this stub, so it keeps no saved state; Android's Bundle holds key-value pairs.
    /// </summary>
    public class Bundle
    {
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Content
{
    public class Context
    {
        internal static readonly Android.Content.Res.Resources SharedResources = new Android.Content.Res.Resources();

        public virtual Android.Content.Res.Resources Resources => SharedResources;

        /// <summary>
        /// No Android counterpart: it uses VIRTUALTRACKER_DATA, or ".data" under the working folder
        /// when that variable is unset or empty, and returns it as a full path.
        /// </summary>
        public static string DataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("VIRTUALTRACKER_DATA");
                return System.IO.Path.GetFullPath(string.IsNullOrEmpty(dir) ? ".data" : dir);
            }
        }

        /// <summary>
        /// Both folders sit under DataPath on the host disk and are created on each read; on
        /// Android they are the app's private internal-storage folders.
        /// </summary>
        public Java.IO.File CacheDir => Folder("cache");

        public Java.IO.File FilesDir => Folder("files");

        private static Java.IO.File Folder(string name)
        {
            var path = System.IO.Path.Combine(DataPath, name);
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public class ContextWrapper : Context
    {
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent(string action, Android.Net.Uri data = null)
        {
            Action = action;
            Data = data;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; }
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string text) => new Uri(text);

        public override string ToString() => text;
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    public class Application : ContextWrapper
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : ContextWrapper
    {
        public Intent Intent { get; internal set; }

        public bool IsFinishing { get; private set; }

        /// <summary>
        /// Empty here; Android's Activity.OnCreate restores state and must be reached through
        /// base.OnCreate, or the platform throws.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        /// <summary>
        /// Only sets IsFinishing in this stub; on Android, finishing also closes the activity and
        /// later runs its OnDestroy.
        /// </summary>
        public virtual void Finish()
        {
            IsFinishing = true;
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        // Plumbing for the platform: the life cycle a launcher runs.
        internal void RunCreate(Bundle bundle)
        {
            OnCreate(bundle);
            if (!IsFinishing)
            {
                OnStart();
                OnResume();
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
    }
}

namespace Android.Runtime
{
    // Marks the assembly's Resource class (the generated part carries it), as Xamarin.Android's designer does.
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        public class Entry
        {
            public string Type;
            public string Name;
            public Assembly Assembly;
        }

        private static Dictionary<int, Entry> byId;

        // Ids are constants given at build time by aapt; nothing to update at run time.
        public static void UpdateIdValues()
        {
        }

        public static Entry NameOf(int id)
        {
            Load();
            return byId.TryGetValue(id, out var e) ? e : null;
        }

        public static int IdOf(string type, string name)
        {
            Load();
            return byId.FirstOrDefault(p => p.Value.Type == type && p.Value.Name == name).Key;
        }

        private static void Load()
        {
            if (byId != null)
            {
                return;
            }
            var map = new Dictionary<int, Entry>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var designer = assembly.GetCustomAttribute<ResourceDesignerAttribute>();
                var resource = designer == null ? null : assembly.GetType(designer.FullName);
                if (resource == null)
                {
                    continue;
                }
                foreach (var nested in resource.GetNestedTypes())
                {
                    foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                    {
                        map[(int)field.GetRawConstantValue()] = new Entry { Type = nested.Name.ToLowerInvariant(), Name = field.Name, Assembly = assembly };
                    }
                }
            }
            byId = map;
        }
    }
}

namespace Java.IO
{
    // A path on the real file system.
    public class File
    {
        public File(string path)
        {
            Path = path;
        }

        public File(File parent, string child)
        {
            Path = System.IO.Path.Combine(parent.Path, child);
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));

        public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath.TrimEnd('/'));

        public bool IsDirectory => System.IO.Directory.Exists(Path);

        public bool IsFile => System.IO.File.Exists(Path);

        public bool Exists() => IsDirectory || IsFile;

        public string[] List()
        {
            if (!IsDirectory)
            {
                return null;
            }
            return System.IO.Directory.EnumerateFileSystemEntries(Path).Select(System.IO.Path.GetFileName).ToArray();
        }

        public bool Delete()
        {
            try
            {
                if (IsFile)
                {
                    System.IO.File.Delete(Path);
                    return true;
                }
                if (IsDirectory && !System.IO.Directory.EnumerateFileSystemEntries(Path).Any())
                {
                    System.IO.Directory.Delete(Path);
                    return true;
                }
            }
            catch (System.IO.IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return false;
        }

        public override string ToString() => Path;
    }
}
