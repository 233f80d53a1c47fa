// Stand-in for Xamarin.Forms.Xaml's run-time loader (Extensions.LoadFromXaml): reads the XAML a page's assembly embeds
// and builds the page's tree by reflection, with the XAML constructs the project's .xaml files use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var xaml = XamlResources.Find(callingType);
            if (xaml == null)
                throw new XamlParseException($"No embedded XAML resource with x:Class=\"{callingType.FullName}\" in {callingType.Assembly.GetName().Name}");
            new XamlLoader(view).Load(xaml);
            return view;
        }

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            new XamlLoader(view).Load(xaml);
            return view;
        }
    }

    static class XamlResources
    {
        static readonly Dictionary<Assembly, Dictionary<string, List<string>>> byAssembly = new Dictionary<Assembly, Dictionary<string, List<string>>>();

        /// <summary>
        /// Finds a page's XAML by the x:Class on the root of each embedded resource ending in
        /// .xaml, and throws when two resources name one class. Xamarin.Forms finds the resource
        /// through the assembly's XamlResourceIdAttribute instead.
        /// </summary>
        public static string Find(Type type)
        {
            var assembly = type.Assembly;
            Dictionary<string, List<string>> map;
            lock (byAssembly)
            {
                if (!byAssembly.TryGetValue(assembly, out map))
                    byAssembly[assembly] = map = Scan(assembly);
            }
            if (!map.TryGetValue(type.FullName, out var names))
                return null;
            if (names.Count > 1)
                throw new XamlParseException($"More than one XAML resource for {type.FullName}: {string.Join(", ", names)}");
            return Read(assembly, names[0]);
        }

        static Dictionary<string, List<string>> Scan(Assembly assembly)
        {
            var map = new Dictionary<string, List<string>>();
            foreach (var name in assembly.GetManifestResourceNames())
            {
                if (!name.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                    continue;
                using (var reader = XmlReader.Create(assembly.GetManifestResourceStream(name)))
                {
                    reader.MoveToContent();
                    var cls = reader.GetAttribute("Class", XamlLoader.X2009) ?? reader.GetAttribute("Class", XamlLoader.X2006);
                    if (cls == null)
                        continue;
                    if (!map.TryGetValue(cls, out var list))
                        map[cls] = list = new List<string>();
                    list.Add(name);
                }
            }
            return map;
        }

        static string Read(Assembly assembly, string name)
        {
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                return reader.ReadToEnd();
        }
    }

    sealed class XamlLoader
    {
        public const string X2009 = "http://schemas.microsoft.com/winfx/2009/xaml";
        public const string X2006 = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        const string DesignNs = "http://xamarin.com/schemas/2014/forms/design";
        const string McNs = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        const BindingFlags AnyStatic = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        static bool allLoaded;

        readonly object root;
        readonly HashSet<XNamespace> ignorable = new HashSet<XNamespace> { DesignNs, McNs };

        sealed class Node
        {
            public object Value;
            public Node Parent;
        }

        sealed class Scope
        {
            public INameScope Names;
            public Scope Outer;

            public object Find(string name)
            {
                for (var s = this; s != null; s = s.Outer)
                {
                    var value = s.Names.FindByName(name);
                    if (value != null)
                        return value;
                }
                return null;
            }
        }

        sealed class DynamicResourceKey
        {
            public string Key;
        }

        public XamlLoader(object root)
        {
            this.root = root;
        }

        public void Load(string xaml)
        {
            var doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
            var el = doc.Root;
            var mc = el.Attribute(XName.Get("Ignorable", McNs));
            if (mc != null)
            {
                foreach (var prefix in mc.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var ns = el.GetNamespaceOfPrefix(prefix);
                    if (ns != null)
                        ignorable.Add(ns);
                }
            }
            var names = root is BindableObject bo ? NameScope.GetNameScope(bo) : null;
            if (names == null)
            {
                names = new NameScope();
                if (root is BindableObject b)
                    NameScope.SetNameScope(b, names);
            }
            var scope = new Scope { Names = names };
            var node = new Node { Value = root };
            Fill(root, el, node, scope);
        }

        // Elements

        object Create(XElement el, Node parent, Scope scope)
        {
            var ns = el.Name.Namespace;
            var local = el.Name.LocalName;
            if (IsX(ns))
            {
                // Only x:Null, x:Type, x:Static and x:Reference are built as elements. Any other
                // x: element, such as x:Array, falls through to ResolveType, which throws because
                // its namespace is neither the Forms URI nor a clr-namespace. Xamarin.Forms
                // supports x:Array.
                switch (local)
                {
                    case "Null": return null;
                    case "Type": return ResolveTypeName(Attr(el, "TypeName"), el);
                    case "Static": return StaticMember(Attr(el, "Member"), el);
                    case "Reference": return Reference(Attr(el, "Name"), scope, el);
                }
            }
            var type = ResolveType(ns, local, TypeArguments(el), el);
            if (local == "OnPlatform" && ns == FormsNs)
                return OnPlatformElement(el, parent, scope, TypeArguments(el)?.FirstOrDefault(), Device.RuntimePlatform);
            if (local == "OnIdiom" && ns == FormsNs)
                return OnPlatformElement(el, parent, scope, TypeArguments(el)?.FirstOrDefault(), Device.Idiom.ToString());
            if ((typeof(DataTemplate).IsAssignableFrom(type) && !typeof(DataTemplateSelector).IsAssignableFrom(type)) || typeof(ControlTemplate).IsAssignableFrom(type))
                return Template(type, el, parent, scope);

            var children = Children(el);
            var text = el.Nodes().OfType<XText>().Select(t => t.Value).FirstOrDefault(t => !string.IsNullOrWhiteSpace(t));
            if (text != null && children.Count == 0 && ContentPropertyName(type) == null)
                return Convert(text.Trim(), type, null, el, parent);

            object obj;
            var used = new HashSet<string>();
            var args = children.FirstOrDefault(c => IsX(c.Name.Namespace) && c.Name.LocalName == "Arguments");
            // x:FactoryMethod is skipped in Fill along with the other x: attributes, so
            // x:Arguments always go to a constructor. Xamarin.Forms calls the named static factory
            // method when x:FactoryMethod is given.
            if (args != null)
                obj = Construct(type, Children(args).Select(a => Create(a, parent, scope)).ToList(), el, parent);
            else if (type.IsValueType || type.GetConstructor(AnyInstance, null, Type.EmptyTypes, null) != null)
            {
                try
                {
                    obj = Activator.CreateInstance(type, true);
                }
                catch (Exception e)
                {
                    throw new XamlParseException($"Cannot create {type.FullName}: {(e.InnerException ?? e).Message}", el, e);
                }
            }
            else
                obj = ConstructFromAttributes(type, el, parent, scope, used);
            Fill(obj, el, new Node { Value = obj, Parent = parent }, scope, used);
            return obj;
        }

        void Fill(object obj, XElement el, Node node, Scope scope, HashSet<string> used = null)
        {
            var xname = el.Attribute(XName.Get("Name", X2009)) ?? el.Attribute(XName.Get("Name", X2006));
            if (xname != null)
                RegisterName(obj, xname.Value, scope, el);
            foreach (var attr in el.Attributes())
            {
                if (attr.IsNamespaceDeclaration || ignorable.Contains(attr.Name.Namespace) || IsX(attr.Name.Namespace)
                    || used?.Contains(attr.Name.LocalName) == true)
                    continue;
                var (owner, name) = SplitMember(attr.Name, el);
                var value = AttributeValue(attr.Value, el, node, scope);
                SetMember(obj, owner, name, value, el, node, scope);
            }

            var content = new List<XElement>();
            string text = null;
            foreach (var child in Children(el))
            {
                if (IsX(child.Name.Namespace))
                    continue;
                if (child.Name.LocalName.Contains("."))
                {
                    var (owner, name) = SplitMember(child.Name, child);
                    SetElements(obj, owner, name, Children(child), Text(child), child, node, scope);
                }
                else
                    content.Add(child);
            }
            if (content.Count == 0)
                text = Text(el);
            if (content.Count > 0 || text != null)
            {
                if (obj is ResourceDictionary rd)
                    FillDictionary(rd, content, node, scope);
                else
                {
                    var cp = ContentPropertyName(obj.GetType());
                    if (cp != null)
                        SetElements(obj, null, cp, content, text, el, node, scope);
                    else if (content.Count > 0)
                    {
                        foreach (var child in content)
                            AddToCollection(obj, Create(child, node, scope), child);
                    }
                }
            }

            if (obj is Setter setter && setter.Value is string s && setter.Property != null)
                setter.Value = Convert(s, setter.Property.ReturnType, null, el, node);
        }

        void RegisterName(object obj, string name, Scope scope, XElement el)
        {
            if (scope.Names.FindByName(name) != null)
                throw new XamlParseException($"An element with the name \"{name}\" already exists in this NameScope", el);
            scope.Names.RegisterName(name, obj);
            if (obj is Element e && e.StyleId == null)
                e.StyleId = name;
        }

        // Setting members from elements: a single value, or items added to a collection (Resources, RowDefinitions, GestureRecognizers...)
        void SetElements(object obj, Type owner, string name, List<XElement> elements, string text, XElement el, Node node, Scope scope)
        {
            if (elements.Count == 0)
            {
                if (text != null)
                    SetMember(obj, owner, name, text, el, node, scope);
                return;
            }
            var type = MemberType(obj, owner, name, el);
            if (typeof(ResourceDictionary).IsAssignableFrom(type)
                && !(elements.Count == 1 && elements[0].Name.LocalName == "ResourceDictionary"))
            {
                var rd = (ResourceDictionary)GetOrCreate(obj, owner, name, type, el);
                FillDictionary(rd, elements, new Node { Value = rd, Parent = node }, scope);
                return;
            }
            if (elements.Count == 1)
            {
                var value = Create(elements[0], node, scope);
                if (!IsCollection(type) || value == null || type.IsInstanceOfType(value) || value is string || value is BindingBase)
                {
                    SetMember(obj, owner, name, value, elements[0], node, scope);
                    return;
                }
                AddToCollection(GetOrCreate(obj, owner, name, type, el), value, elements[0]);
                return;
            }
            var collection = GetOrCreate(obj, owner, name, type, el);
            foreach (var child in elements)
                AddToCollection(collection, Create(child, new Node { Value = collection, Parent = node }, scope), child);
        }

        void FillDictionary(ResourceDictionary rd, List<XElement> elements, Node node, Scope scope)
        {
            foreach (var child in elements)
            {
                var key = child.Attribute(XName.Get("Key", X2009))?.Value ?? child.Attribute(XName.Get("Key", X2006))?.Value;
                var value = Create(child, node, scope);
                if (key != null)
                    rd.Add(key, value);
                else if (value is Style style)
                    rd.Add(style);
                else if (value is ResourceDictionary merged)
                    rd.MergedDictionaries.Add(merged);
                else
                    throw new XamlParseException("Resources in a ResourceDictionary need an x:Key", child);
            }
        }

        void AddToCollection(object collection, object value, XElement el)
        {
            if (collection == null)
                throw new XamlParseException($"Cannot add {el.Name.LocalName}: no content property or collection", el);
            var adds = collection.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .Where(m => m.Name == "Add" && m.GetParameters().Length == 1).ToList();
            var add = adds.FirstOrDefault(m => value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            // Shell.Items and the like take a page or ShellContent through the item type's implicit operator
            var implicitOp = add != null || value == null ? null : adds.Select(m => m.GetParameters()[0].ParameterType)
                .Select(t => FindImplicit(t, value.GetType(), t) ?? FindImplicit(value.GetType(), value.GetType(), t)).FirstOrDefault(m => m != null);
            if (add != null)
                add.Invoke(collection, new[] { value });
            else if (implicitOp != null)
                AddToCollection(collection, implicitOp.Invoke(null, new[] { value }), el);
            else if (collection is IList list)
                list.Add(value);
            else
                throw new XamlParseException($"Cannot add {value?.GetType().Name ?? "null"} to {collection.GetType().Name}", el);
        }

        object GetOrCreate(object obj, Type owner, string name, Type type, XElement el)
        {
            var bp = FindBindableProperty(owner ?? obj.GetType(), name);
            object current = null;
            if (bp != null && obj is BindableObject bo)
                current = bo.GetValue(bp);
            else
            {
                var pi = FindProperty(obj.GetType(), name);
                current = pi?.GetValue(obj);
            }
            if (current != null)
                return current;
            if (type.IsAbstract || type.IsInterface)
                throw new XamlParseException($"{name} is null and its type {type.Name} cannot be created", el);
            current = Activator.CreateInstance(type);
            SetMember(obj, owner, name, current, el, null, null);
            return current;
        }

        // Members

        void SetMember(object obj, Type owner, string name, object value, XElement el, Node node, Scope scope)
        {
            var type = obj.GetType();
            var attached = owner != null && !owner.IsAssignableFrom(type);
            if (!attached && value is string handler)
            {
                var ev = FindEvent(type, name);
                if (ev != null)
                {
                    HookEvent(obj, ev, handler, el);
                    return;
                }
            }
            var bp = FindBindableProperty(owner ?? type, name);
            if (bp != null && obj is BindableObject bo)
            {
                if (value is BindingBase binding)
                    bo.SetBinding(bp, binding);
                else if (value is DynamicResourceKey dyn && bo is Element element)
                    element.SetDynamicResource(bp, dyn.Key);
                else
                {
                    MemberInfo member = attached ? (MemberInfo)owner.GetMethod("Get" + name, AnyStatic) : FindProperty(type, name);
                    bo.SetValue(bp, Convert(value, bp.ReturnType, member, el, node));
                }
                return;
            }
            if (!attached)
            {
                var pi = FindProperty(type, name);
                if (pi != null)
                {
                    var setter = pi.GetSetMethod(true);
                    if (setter != null)
                        setter.Invoke(obj, new[] { Convert(value, pi.PropertyType, pi, el, node) });
                    else if (IsCollection(pi.PropertyType) && pi.GetValue(obj) is object collection)
                    {
                        if (value is IEnumerable items && !(value is string))
                            foreach (var item in items)
                                AddToCollection(collection, item, el);
                        else
                            AddToCollection(collection, value, el);
                    }
                    else
                        throw new XamlParseException($"Property {name} of {type.Name} is read-only", el);
                    return;
                }
            }
            var set = owner?.GetMethod("Set" + name, AnyStatic);
            if (set != null && set.GetParameters().Length == 2)
            {
                set.Invoke(null, new[] { obj, Convert(value, set.GetParameters()[1].ParameterType, set, el, node) });
                return;
            }
            if (owner != null && attached)
            {
                // design-time attributes that name no real attached property (e.g. VisualMarker.VisualType) are dropped, as the previewer does
                Console.Error.WriteLine($"XAML: no attached property {owner.Name}.{name} for {type.Name} ({Where(el)}); ignored");
                return;
            }
            throw new XamlParseException($"No property, bindable property, or event found for '{name}' on {type.FullName}", el);
        }

        Type MemberType(object obj, Type owner, string name, XElement el)
        {
            var type = obj.GetType();
            var bp = FindBindableProperty(owner ?? type, name);
            if (bp != null)
                return bp.ReturnType;
            var pi = owner == null || owner.IsAssignableFrom(type) ? FindProperty(type, name) : null;
            if (pi != null)
                return pi.PropertyType;
            var get = owner?.GetMethod("Get" + name, AnyStatic);
            if (get != null)
                return get.ReturnType;
            throw new XamlParseException($"No property or bindable property found for '{name}' on {(owner ?? type).FullName}", el);
        }

        void HookEvent(object obj, EventInfo ev, string methodName, XElement el)
        {
            var invoke = ev.EventHandlerType.GetMethod("Invoke");
            var count = invoke.GetParameters().Length;
            for (var t = root.GetType(); t != null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(AnyInstance | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName || m.GetParameters().Length != count)
                        continue;
                    var handler = Delegate.CreateDelegate(ev.EventHandlerType, m.IsStatic ? null : root, m, false);
                    if (handler == null)
                        continue;
                    ev.GetAddMethod(true).Invoke(obj, new object[] { handler });
                    return;
                }
            }
            throw new XamlParseException($"No method {methodName} with a {ev.EventHandlerType.Name} signature on {root.GetType().FullName} for event {ev.Name}", el);
        }

        static EventInfo FindEvent(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var ev = t.GetEvent(name, AnyInstance | BindingFlags.DeclaredOnly);
                if (ev != null)
                    return ev;
            }
            return null;
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var pi = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (pi != null && pi.GetIndexParameters().Length == 0)
                    return pi;
            }
            return null;
        }

        static BindableProperty FindBindableProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var fi = t.GetField(name + "Property", AnyStatic | BindingFlags.DeclaredOnly);
                if (fi != null && typeof(BindableProperty).IsAssignableFrom(fi.FieldType))
                    return (BindableProperty)fi.GetValue(null);
                var pi = t.GetProperty(name + "Property", AnyStatic | BindingFlags.DeclaredOnly);
                if (pi != null && typeof(BindableProperty).IsAssignableFrom(pi.PropertyType))
                    return (BindableProperty)pi.GetValue(null);
            }
            return null;
        }

        static string ContentPropertyName(Type type)
        {
            foreach (var a in type.GetCustomAttributes(true))
            {
                if (a.GetType().Name == "ContentPropertyAttribute")
                    return (string)a.GetType().GetProperty("Name").GetValue(a);
            }
            return null;
        }

        static bool IsCollection(Type type) => type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type);

        // Special elements

        object Template(Type type, XElement el, Node node, Scope scope)
        {
            var content = Children(el).Where(c => !IsX(c.Name.Namespace)).ToList();
            if (content.Count > 1)
                throw new XamlParseException($"{el.Name.LocalName} takes one content element", el);
            var body = content.FirstOrDefault();
            Func<object> load = () =>
            {
                if (body == null)
                    return null;
                var inner = new Scope { Names = new NameScope(), Outer = scope };
                var value = Create(body, node, inner);
                if (value is BindableObject b)
                    NameScope.SetNameScope(b, inner.Names);
                return value;
            };
            return Activator.CreateInstance(type, load);
        }

        object OnPlatformElement(XElement el, Node node, Scope scope, Type type, string platform)
        {
            object value = null;
            var found = false;
            foreach (var attr in el.Attributes())
            {
                if (attr.IsNamespaceDeclaration || attr.Name.Namespace != XNamespace.None)
                    continue;
                if (attr.Name.LocalName == platform || (!found && attr.Name.LocalName == "Default"))
                {
                    value = AttributeValue(attr.Value, el, node, scope);
                    found = attr.Name.LocalName == platform;
                }
            }
            foreach (var child in Children(el))
            {
                var local = child.Name.LocalName;
                if (local == "On")
                {
                    var platforms = Attr(child, "Platform").Split(',').Select(p => p.Trim());
                    if (!platforms.Contains(platform))
                        continue;
                    var v = child.Attribute("Value");
                    value = v != null ? AttributeValue(v.Value, child, node, scope) : Create(Children(child).Single(), node, scope);
                    found = true;
                }
                else if (local.Contains("."))
                {
                    var name = local.Substring(local.IndexOf('.') + 1);
                    if (name == platform || (!found && name == "Default"))
                    {
                        value = Children(child).Count > 0 ? Create(Children(child)[0], node, scope) : Text(child);
                        found = name == platform;
                    }
                }
            }
            if (type == null)
                return value;
            if (value == null && type.IsValueType)
                return Activator.CreateInstance(type);
            return Convert(value, type, null, el, node);
        }

        // Types without a default constructor (Style, DataTrigger, LinearItemsLayout) take their parameters from same-named attributes.
        object ConstructFromAttributes(Type type, XElement el, Node node, Scope scope, HashSet<string> used)
        {
            foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var ps = ctor.GetParameters();
                var attrs = ps.Select(p => el.Attributes().FirstOrDefault(a => a.Name.Namespace == XNamespace.None
                    && string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase))).ToList();
                if (ps.Where((p, i) => attrs[i] == null && !p.IsOptional).Any())
                    continue;
                var values = ps.Select((p, i) => attrs[i] == null ? p.DefaultValue
                    : Convert(AttributeValue(attrs[i].Value, el, node, scope), p.ParameterType, null, el, node)).ToArray();
                foreach (var a in attrs.Where(a => a != null))
                    used.Add(a.Name.LocalName);
                return ctor.Invoke(values);
            }
            throw new XamlParseException($"Cannot create {type.FullName}: no default constructor and no constructor matching its attributes", el);
        }

        object Construct(Type type, List<object> args, XElement el, Node node)
        {
            foreach (var ctor in type.GetConstructors())
            {
                var ps = ctor.GetParameters();
                if (ps.Length < args.Count || ps.Skip(args.Count).Any(p => !p.IsOptional))
                    continue;
                try
                {
                    var values = ps.Select((p, i) => i < args.Count ? Convert(args[i], p.ParameterType, null, el, node) : p.DefaultValue).ToArray();
                    return ctor.Invoke(values);
                }
                catch (XamlParseException)
                {
                }
            }
            throw new XamlParseException($"No constructor of {type.FullName} takes these x:Arguments", el);
        }

        // Markup extensions

        object AttributeValue(string value, XElement el, Node node, Scope scope)
        {
            var trimmed = value.Trim();
            if (trimmed.StartsWith("{}"))
                return value.Substring(value.IndexOf("{}") + 2);
            if (trimmed.StartsWith("{") && trimmed.EndsWith("}"))
                return Markup(trimmed, el, node, scope);
            return value;
        }

        object Markup(string text, XElement el, Node node, Scope scope)
        {
            var inner = text.Substring(1, text.Length - 2).Trim();
            var end = 0;
            while (end < inner.Length && !char.IsWhiteSpace(inner[end]) && inner[end] != ',')
                end++;
            var name = inner.Substring(0, end);
            var positional = new List<string>();
            var named = new List<KeyValuePair<string, string>>();
            foreach (var part in SplitArgs(inner.Substring(end)))
            {
                var eq = TopLevelEquals(part);
                if (eq > 0)
                    named.Add(new KeyValuePair<string, string>(part.Substring(0, eq).Trim(), part.Substring(eq + 1).Trim()));
                else
                    positional.Add(part);
            }
            // quoted values are literal ('{0:MMM d}'); unquoted ones in braces are nested extensions
            object Arg(string raw) => raw != null && raw.StartsWith("{") ? Markup(raw, el, node, scope) : Unquote(raw);
            string Named(string key) => named.Where(p => p.Key == key).Select(p => p.Value).FirstOrDefault();
            string First(string key) => Unquote(positional.Count > 0 ? positional[0] : Named(key));

            // Extensions are matched by their literal text, so the XAML-namespace ones work only
            // when written with the x: prefix, and any other name throws. Xamarin.Forms maps the
            // prefix through xmlns, and it also creates custom IMarkupExtension types and calls
            // their ProvideValue.
            switch (name)
            {
                case "Binding":
                    {
                        var binding = new Binding(positional.Count > 0 ? Unquote(positional[0]) : ".");
                        foreach (var p in named)
                            SetBindingMember(binding, p.Key, Arg(p.Value), el, node);
                        return binding;
                    }
                case "TemplateBinding":
                    {
                        var binding = new TemplateBinding(First("Path") ?? ".");
                        foreach (var p in named.Where(p => p.Key != "Path"))
                        {
                            var pi = FindProperty(typeof(TemplateBinding), p.Key) ?? throw new XamlParseException($"TemplateBinding has no property {p.Key}", el);
                            pi.SetValue(binding, Convert(Arg(p.Value), pi.PropertyType, pi, el, node));
                        }
                        return binding;
                    }
                case "StaticResource":
                case "x:StaticResource":
                    return FindResource(First("Key"), node, el);
                case "DynamicResource":
                    return new DynamicResourceKey { Key = First("Key") };
                case "x:Static":
                    return StaticMember(First("Member"), el);
                case "x:Reference":
                case "Reference":
                    return Reference(First("Name"), scope, el);
                case "x:Type":
                    return ResolveTypeName(First("TypeName"), el);
                case "x:Null":
                    return null;
                case "RelativeSource":
                    {
                        var modeText = First("Mode");
                        var ancestor = Arg(Named("AncestorType"));
                        var type = ancestor as Type ?? (ancestor is string s ? ResolveTypeName(s, el) : null);
                        var level = Named("AncestorLevel") is string l ? int.Parse(Unquote(l)) : 1;
                        if (modeText == "Self")
                            return RelativeBindingSource.Self;
                        if (modeText == "TemplatedParent")
                            return RelativeBindingSource.TemplatedParent;
                        var mode = modeText != null ? (RelativeBindingSourceMode)Enum.Parse(typeof(RelativeBindingSourceMode), modeText)
                            : typeof(Element).IsAssignableFrom(type) ? RelativeBindingSourceMode.FindAncestor : RelativeBindingSourceMode.FindAncestorBindingContext;
                        return new RelativeBindingSource(mode, type, level);
                    }
                case "OnPlatform":
                case "OnIdiom":
                    {
                        var key = name == "OnPlatform" ? Device.RuntimePlatform : Device.Idiom.ToString();
                        var raw = Named(key) ?? Named("Default");
                        return Arg(raw);
                    }
            }
            throw new XamlParseException($"Unknown markup extension {{{name}}}", el);
        }

        void SetBindingMember(Binding binding, string key, object value, XElement el, Node node)
        {
            var pi = FindProperty(typeof(Binding), key);
            if (pi == null)
                throw new XamlParseException($"Binding has no property {key}", el);
            pi.SetValue(binding, Convert(value, pi.PropertyType, pi, el, node));
        }

        static IEnumerable<string> SplitArgs(string text)
        {
            var depth = 0;
            char quote = '\0';
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '"')
                    quote = c;
                else if (c == '{')
                    depth++;
                else if (c == '}')
                    depth--;
                else if (c == ',' && depth == 0)
                {
                    var part = text.Substring(start, i - start).Trim();
                    if (part.Length > 0)
                        yield return part;
                    start = i + 1;
                }
            }
            var last = text.Substring(start).Trim();
            if (last.Length > 0)
                yield return last;
        }

        static int TopLevelEquals(string part)
        {
            for (var i = 0; i < part.Length; i++)
            {
                if (part[i] == '{' || part[i] == '\'' || part[i] == '"')
                    return -1;
                if (part[i] == '=')
                    return i;
            }
            return -1;
        }

        static string Unquote(string s)
        {
            if (s == null)
                return null;
            s = s.Trim();
            if (s.Length >= 2 && (s[0] == '\'' && s[s.Length - 1] == '\'' || s[0] == '"' && s[s.Length - 1] == '"'))
                return s.Substring(1, s.Length - 2);
            return s;
        }

        object FindResource(string key, Node node, XElement el)
        {
            for (var n = node; n != null; n = n.Parent)
            {
                var rd = n.Value as ResourceDictionary;
                if (rd == null && n.Value != null)
                {
                    var pi = n.Value.GetType().GetProperty("Resources", typeof(ResourceDictionary));
                    rd = pi?.GetValue(n.Value) as ResourceDictionary;
                }
                if (rd != null && rd.TryGetValue(key, out var value))
                    return value;
            }
            var app = Application.Current?.Resources;
            if (app != null && app.TryGetValue(key, out var appValue))
                return appValue;
            throw new XamlParseException($"StaticResource not found for key {key}", el);
        }

        object Reference(string name, Scope scope, XElement el)
        {
            var value = scope.Find(name);
            if (value == null)
                throw new XamlParseException($"Can not find the object referenced by `{name}`", el);
            return value;
        }

        object StaticMember(string member, XElement el)
        {
            var dot = member.LastIndexOf('.');
            if (dot < 0)
                throw new XamlParseException($"x:Static needs Type.Member, got {member}", el);
            var type = ResolveTypeName(member.Substring(0, dot), el);
            var name = member.Substring(dot + 1);
            var fi = type.GetField(name, AnyStatic | BindingFlags.FlattenHierarchy);
            if (fi != null)
                return fi.GetValue(null);
            var pi = type.GetProperty(name, AnyStatic | BindingFlags.FlattenHierarchy);
            if (pi != null)
                return pi.GetValue(null);
            throw new XamlParseException($"No static member {name} on {type.FullName}", el);
        }

        // Types

        static bool IsX(XNamespace ns) => ns == X2009 || ns == X2006;

        (Type owner, string name) SplitMember(XName name, XElement el)
        {
            var local = name.LocalName;
            var dot = local.LastIndexOf('.');
            if (dot < 0)
                return (null, local);
            var ns = name.Namespace == XNamespace.None ? el.GetDefaultNamespace() : name.Namespace;
            return (ResolveType(ns, local.Substring(0, dot), null, el), local.Substring(dot + 1));
        }

        Type[] TypeArguments(XElement el)
        {
            var attr = el.Attribute(XName.Get("TypeArguments", X2009)) ?? el.Attribute(XName.Get("TypeArguments", X2006));
            return attr?.Value.Split(',').Select(t => ResolveTypeName(t.Trim(), el)).ToArray();
        }

        Type ResolveTypeName(string name, XElement el)
        {
            var colon = name.IndexOf(':');
            var ns = colon < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(name.Substring(0, colon));
            if (ns == null)
                throw new XamlParseException($"Unknown xmlns prefix in {name}", el);
            return ResolveType(ns, colon < 0 ? name : name.Substring(colon + 1), null, el);
        }

        static Type ResolveType(XNamespace ns, string name, Type[] typeArgs, XElement el)
        {
            if (IsX(ns))
            {
                switch (name)
                {
                    case "String": return typeof(string);
                    case "Boolean": return typeof(bool);
                    case "Int32": return typeof(int);
                    case "Int64": return typeof(long);
                    case "Double": return typeof(double);
                    case "Single": return typeof(float);
                    case "Decimal": return typeof(decimal);
                    case "Char": return typeof(char);
                    case "Byte": return typeof(byte);
                    case "Object": return typeof(object);
                    case "TimeSpan": return typeof(TimeSpan);
                    case "DateTime": return typeof(DateTime);
                    case "Uri": return typeof(Uri);
                    case "Type": return typeof(Type);
                }
            }
            string[] namespaces;
            string assemblyName = null;
            var uri = ns.NamespaceName;
            // Only the Forms URI and clr-namespace: or using: URIs are mapped here; any other URI
            // throws. Xamarin.Forms also maps URIs that referenced assemblies declare with
            // XmlnsDefinitionAttribute.
            if (uri == FormsNs)
                namespaces = new[] { "Xamarin.Forms", "Xamarin.Forms.Shapes", "Xamarin.Forms.Xaml" };
            else if (uri.StartsWith("clr-namespace:") || uri.StartsWith("using:"))
            {
                var parts = uri.Substring(uri.IndexOf(':') + 1).Split(';');
                namespaces = new[] { parts[0].Trim() };
                var asm = parts.Skip(1).FirstOrDefault(p => p.Trim().StartsWith("assembly="));
                assemblyName = asm?.Trim().Substring("assembly=".Length);
            }
            else
                throw new XamlParseException($"Unknown xmlns {uri} for {name}", el);

            var clrName = typeArgs != null && typeArgs.Length > 0 ? name + "`" + typeArgs.Length : name;
            var cacheKey = string.Join("|", namespaces) + "|" + clrName;
            Type type;
            lock (typeCache)
            {
                if (!typeCache.TryGetValue(cacheKey, out type))
                {
                    type = FindType(namespaces, clrName, assemblyName);
                    if (type == null && !allLoaded)
                    {
                        LoadAll();
                        type = FindType(namespaces, clrName, assemblyName);
                    }
                    if (type != null)
                        typeCache[cacheKey] = type;
                }
            }
            if (type == null)
                throw new XamlParseException($"Type {name} not found in xmlns {uri}", el);
            return typeArgs != null && typeArgs.Length > 0 ? type.MakeGenericType(typeArgs) : type;
        }

        static Type FindType(string[] namespaces, string name, string assemblyName)
        {
            if (assemblyName != null)
            {
                try
                {
                    Assembly.Load(new AssemblyName(assemblyName));
                }
                catch
                {
                }
            }
            var found = new List<Type>();
            foreach (var ns in namespaces)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.IsDynamic)
                        continue;
                    var t = assembly.GetType(ns + "." + name, false);
                    if (t != null && !found.Contains(t))
                        found.Add(t);
                }
            }
            return found.FirstOrDefault(t => typeof(BindableObject).IsAssignableFrom(t)) ?? found.FirstOrDefault();
        }

        // Assemblies that only the XAML names are not loaded yet: load the app folder's assemblies once.
        static void LoadAll()
        {
            allLoaded = true;
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            var dir = AppContext.BaseDirectory;
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                return;
            foreach (var file in Directory.GetFiles(dir, "*.dll"))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                if (loaded.Contains(name) || name.StartsWith("System.") || name.StartsWith("Microsoft."))
                    continue;
                try
                {
                    Assembly.Load(AssemblyName.GetAssemblyName(file));
                }
                catch
                {
                }
            }
        }

        // Values

        object Convert(object value, Type target, MemberInfo member, XElement el, Node node)
        {
            if (value == null || target == null || target.IsInstanceOfType(value))
                return value;
            target = Nullable.GetUnderlyingType(target) ?? target;
            if (value is string s)
            {
                try
                {
                    return ConvertString(s, target, member, el, node);
                }
                catch (XamlParseException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new XamlParseException($"Cannot convert \"{s}\" to {target.FullName}: {(e.InnerException ?? e).Message}", el, e);
                }
            }
            var implicitOp = FindImplicit(target, value.GetType(), target) ?? FindImplicit(value.GetType(), value.GetType(), target);
            if (implicitOp != null)
                return implicitOp.Invoke(null, new[] { value });
            if (value is IConvertible && (target.IsPrimitive || target.IsEnum || target == typeof(decimal)))
                return target.IsEnum ? Enum.ToObject(target, value) : System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
            if (target == typeof(string) && value is IConvertible convertible)
                return convertible.ToString(System.Globalization.CultureInfo.InvariantCulture);
            throw new XamlParseException($"Cannot assign a {value.GetType().FullName} to a {target.FullName}", el);
        }

        object ConvertString(string s, Type target, MemberInfo member, XElement el, Node node)
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            var converter = member != null ? ConverterFrom(member) : null;
            if (converter != null)
                return converter(s);
            if (target == typeof(string) || target == typeof(object))
                return s;
            var t = s.Trim();
            if (target.IsEnum)
                return Enum.Parse(target, t.Replace('|', ','), true);
            if (target == typeof(bool))
                return bool.Parse(t);
            if (target == typeof(double) && member?.Name.EndsWith("FontSize") == true && !double.TryParse(t, System.Globalization.NumberStyles.Float, inv, out _))
                return NamedFontSize(t, member.DeclaringType);
            if (target.IsPrimitive || target == typeof(decimal))
                return System.Convert.ChangeType(t, target, inv);
            if (target == typeof(Type))
                return ResolveTypeName(t, el);
            if (target == typeof(Uri))
                return new Uri(t, UriKind.RelativeOrAbsolute);
            if (target == typeof(TimeSpan))
                return TimeSpan.Parse(t, inv);
            if (target == typeof(BindableProperty))
                return PropertyByName(t, el, node);
            if (target == typeof(Color))
                return ParseColor(t, el);
            if (target == typeof(Brush))
                return new SolidColorBrush(ParseColor(t, el));
            if (target == typeof(Thickness))
            {
                var d = Numbers(t);
                return d.Length == 1 ? new Thickness(d[0]) : d.Length == 2 ? new Thickness(d[0], d[1]) : d.Length == 4 ? new Thickness(d[0], d[1], d[2], d[3])
                    : throw new XamlParseException($"Cannot convert \"{s}\" to Thickness", el);
            }
            if (target == typeof(GridLength))
                return ParseGridLength(t, el);
            if (typeof(IEnumerable<RowDefinition>).IsAssignableFrom(target))
            {
                var rows = Activator.CreateInstance(target);
                foreach (var part in t.Split(','))
                    AddToCollection(rows, new RowDefinition { Height = ParseGridLength(part.Trim(), el) }, el);
                return rows;
            }
            if (typeof(IEnumerable<ColumnDefinition>).IsAssignableFrom(target))
            {
                var columns = Activator.CreateInstance(target);
                foreach (var part in t.Split(','))
                    AddToCollection(columns, new ColumnDefinition { Width = ParseGridLength(part.Trim(), el) }, el);
                return columns;
            }
            // Only http and https URIs become a UriImageSource here, and everything else goes to
            // FromFile. Xamarin.Forms' ImageSourceConverter uses FromUri for any absolute URI
            // whose scheme is not file.
            if (typeof(ImageSource).IsAssignableFrom(target))
                return Uri.TryCreate(t, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https") ? ImageSource.FromUri(uri) : ImageSource.FromFile(t);
            if (target.Name == "CornerRadius" && target.IsValueType)
            {
                var d = Numbers(t);
                return d.Length == 1 ? Activator.CreateInstance(target, d[0]) : Activator.CreateInstance(target, d[0], d[1], d[2], d[3]);
            }
            if (target == typeof(IVisual))
                return StaticNamed(typeof(VisualMarker), t, target) ?? throw new XamlParseException($"Unknown Visual {t}", el);
            var named = StaticNamed(target, t, target);
            if (named != null)
                return named;
            var implicitOp = FindImplicit(target, typeof(string), target);
            if (implicitOp != null)
                return implicitOp.Invoke(null, new object[] { s });
            var typeConverter = ConverterFrom(target);
            if (typeConverter != null)
                return typeConverter(s);
            var ctor = target.GetConstructor(new[] { typeof(string) });
            if (ctor != null)
                return ctor.Invoke(new object[] { s });
            throw new XamlParseException($"Cannot convert \"{s}\" to {target.FullName}", el);
        }

        static double[] Numbers(string s) =>
            s.Split(',').Select(p => double.Parse(p.Trim(), System.Globalization.CultureInfo.InvariantCulture)).ToArray();

        /// <summary>
        /// Accepts only the #hex forms and the named static colors on Color. Xamarin.Forms'
        /// ColorTypeConverter also reads rgb(), rgba(), hsl() and hsla() values and names written
        /// as Color.Red.
        /// </summary>
        static Color ParseColor(string s, XElement el)
        {
            if (s.StartsWith("#"))
            {
                var hex = s.Substring(1);
                if (hex.Length != 3 && hex.Length != 4 && hex.Length != 6 && hex.Length != 8)
                    throw new XamlParseException($"Cannot convert \"{s}\" to Color", el);
                if (hex.Length <= 4)
                    hex = string.Concat(hex.Select(c => new string(c, 2)));
                var v = System.Convert.ToUInt32(hex, 16);
                var a = hex.Length == 8 ? (int)(v >> 24) & 255 : 255;
                return Color.FromRgba((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, a);
            }
            var named = StaticNamed(typeof(Color), s, typeof(Color));
            if (named != null)
                return (Color)named;
            throw new XamlParseException($"Cannot convert \"{s}\" to Color", el);
        }

        static GridLength ParseGridLength(string s, XElement el)
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            if (s.Equals("auto", StringComparison.OrdinalIgnoreCase))
                return GridLength.Auto;
            if (s.EndsWith("*"))
            {
                var factor = s.Length == 1 ? 1 : double.Parse(s.Substring(0, s.Length - 1), inv);
                return new GridLength(factor, GridUnitType.Star);
            }
            if (double.TryParse(s, System.Globalization.NumberStyles.Float, inv, out var value))
                return new GridLength(value, GridUnitType.Absolute);
            throw new XamlParseException($"Cannot convert \"{s}\" to GridLength", el);
        }

        static double NamedFontSize(string name, Type owner)
        {
            var size = (NamedSize)Enum.Parse(typeof(NamedSize), name, true);
            return Device.GetNamedSize(size, owner ?? typeof(Label));
        }

        static object StaticNamed(Type type, string name, Type result)
        {
            foreach (var fi in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                if (string.Equals(fi.Name, name, StringComparison.OrdinalIgnoreCase) && result.IsAssignableFrom(fi.FieldType))
                    return fi.GetValue(null);
            foreach (var pi in type.GetProperties(BindingFlags.Public | BindingFlags.Static))
                if (string.Equals(pi.Name, name, StringComparison.OrdinalIgnoreCase) && result.IsAssignableFrom(pi.PropertyType))
                    return pi.GetValue(null);
            return null;
        }

        static MethodInfo FindImplicit(Type holder, Type from, Type to) =>
            holder.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m =>
                (m.Name == "op_Implicit" || m.Name == "op_Explicit") && to.IsAssignableFrom(m.ReturnType)
                && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));

        // A [TypeConverter] on the member or type (Xamarin.Forms' or System.ComponentModel's), used through ConvertFromInvariantString.
        static Func<string, object> ConverterFrom(MemberInfo member)
        {
            foreach (var a in member.GetCustomAttributes(true))
            {
                if (a.GetType().Name != "TypeConverterAttribute")
                    continue;
                var typeName = a.GetType().GetProperty("ConverterTypeName")?.GetValue(a) as string;
                if (string.IsNullOrEmpty(typeName))
                    continue;
                var type = Type.GetType(typeName, false);
                if (type == null)
                {
                    var plain = typeName.Split(',')[0].Trim();
                    type = AppDomain.CurrentDomain.GetAssemblies().Select(x => x.GetType(plain, false)).FirstOrDefault(x => x != null);
                }
                var method = type?.GetMethod("ConvertFromInvariantString", new[] { typeof(string) });
                if (method == null)
                    continue;
                var converter = Activator.CreateInstance(type);
                return s => method.Invoke(converter, new object[] { s });
            }
            return null;
        }

        BindableProperty PropertyByName(string name, XElement el, Node node)
        {
            Type owner;
            var dot = name.LastIndexOf('.');
            if (dot >= 0)
            {
                owner = ResolveTypeName(name.Substring(0, dot), el);
                name = name.Substring(dot + 1);
            }
            else
            {
                owner = null;
                for (var n = node; n != null && owner == null; n = n.Parent)
                    owner = n.Value?.GetType().GetProperty("TargetType")?.GetValue(n.Value) as Type;
                if (owner == null)
                    throw new XamlParseException($"No TargetType to find property {name} on", el);
            }
            return FindBindableProperty(owner, name) ?? throw new XamlParseException($"No bindable property {name} on {owner.FullName}", el);
        }

        // XML helpers

        List<XElement> Children(XElement el) => el.Elements().Where(c => !ignorable.Contains(c.Name.Namespace)).ToList();

        static string Text(XElement el)
        {
            if (el.HasElements)
                return null;
            var text = el.Value;
            return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        }

        static string Attr(XElement el, string name) =>
            el.Attribute(name)?.Value ?? throw new XamlParseException($"{el.Name.LocalName} needs {name}", el);

        static string Where(XElement el) => ((IXmlLineInfo)el).HasLineInfo() ? $"line {((IXmlLineInfo)el).LineNumber}" : el.Name.LocalName;
    }
}
