// Stand-in for MAUI Xaml (not served here): the run-time XAML loader. LoadFromXaml finds, among the
// embedded resources of the calling type's assembly, the XAML whose x:Class is that type, and applies
// it to the instance: attributes, property elements, content, events, x:Name, markup extensions,
// resources (ResourceDictionary Source relative to the XAML's resource path) and data templates.
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Maui.Controls.Internals;

namespace Microsoft.Maui.Controls.Xaml
{
    /// <summary>
    /// Builds an object tree from XAML that is embedded in the calling type's assembly.
    /// XamlResources indexes each assembly's .xaml resources once, by x:Class and by resource path,
    /// and that index is cached per assembly. XamlLoader then applies the root element to the
    /// existing instance. As Build, Populate and Assign recurse, it keeps a stack of the objects
    /// being built in _ancestors, which both StaticResource lookup and Setter property resolution
    /// read. ResourceDictionary Source and each DataTemplate instantiation start a new loader with
    /// a copy of that stack and a fresh name scope. Check parses XAML without building anything and
    /// returns the names it could not resolve.
    /// </summary>
    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var (path, root) = XamlResources.Find(callingType);
            new XamlLoader(callingType.Assembly, path, view, NameScope.GetNameScope(view as BindableObject) ?? new NameScope(), new List<object>())
                .ApplyRoot(root, view);
            return view;
        }
    }

    // The assembly's embedded .xaml resources, by x:Class and by resource path
    static class XamlResources
    {
        static readonly ConcurrentDictionary<Assembly, (Dictionary<string, string> ByClass, Dictionary<string, string> ByPath)> _index = new();

        public static (string Path, XElement Root) Find(Type type)
        {
            var index = Index(type.Assembly);
            if (!index.ByClass.TryGetValue(type.FullName, out string path))
            {
                throw new XamlParseException($"No embedded XAML with x:Class=\"{type.FullName}\" in {type.Assembly.GetName().Name}");
            }
            return (path, Load(type.Assembly, index.ByPath[path]));
        }

        public static (string Path, XElement Root) FindPath(Assembly assembly, string path)
        {
            var index = Index(assembly);
            var key = index.ByPath.Keys.FirstOrDefault(k => string.Equals(k, path, StringComparison.OrdinalIgnoreCase))
                ?? index.ByPath.Keys.FirstOrDefault(k => k.EndsWith("/" + path, StringComparison.OrdinalIgnoreCase))
                ?? throw new XamlParseException($"No embedded XAML at \"{path}\" in {assembly.GetName().Name}");
            return (key, Load(assembly, index.ByPath[key]));
        }

        static (Dictionary<string, string> ByClass, Dictionary<string, string> ByPath) Index(Assembly assembly) => _index.GetOrAdd(assembly, a =>
        {
            var byClass = new Dictionary<string, string>();
            var byPath = new Dictionary<string, string>();
            foreach (var name in a.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
            {
                string path = name.Replace('\\', '/');
                byPath[path] = name;
                var root = Load(a, name);
                var xClass = root.Attribute(XamlLoader.X + "Class")?.Value;
                if (xClass != null)
                {
                    byClass[xClass] = path;
                }
            }
            return (byClass, byPath);
        });

        static XElement Load(Assembly assembly, string resource)
        {
            using var stream = assembly.GetManifestResourceStream(resource);
            return XDocument.Load(stream, LoadOptions.SetLineInfo).Root;
        }
    }

    sealed class XamlLoader
    {
        public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly XNamespace X2006 = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly XNamespace Maui = "http://schemas.microsoft.com/dotnet/2021/maui";
        static readonly XNamespace Forms = "http://xamarin.com/schemas/2014/forms";
        static readonly XNamespace Toolkit = "http://schemas.microsoft.com/dotnet/2022/maui/toolkit";
        static readonly string[] MauiNamespaces = { "Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui.Graphics", "Microsoft.Maui" };
        static readonly string[] ToolkitNamespaces = { "CommunityToolkit.Maui.Views", "CommunityToolkit.Maui.Behaviors", "CommunityToolkit.Maui.Converters", "CommunityToolkit.Maui" };
        static readonly Dictionary<string, Type> Primitives = new Dictionary<string, Type>
        {
            ["String"] = typeof(string), ["Double"] = typeof(double), ["Int32"] = typeof(int), ["Int64"] = typeof(long),
            ["Boolean"] = typeof(bool), ["Single"] = typeof(float), ["Decimal"] = typeof(decimal), ["Char"] = typeof(char),
            ["Byte"] = typeof(byte), ["TimeSpan"] = typeof(TimeSpan), ["DateTime"] = typeof(DateTime), ["Object"] = typeof(object), ["Uri"] = typeof(Uri)
        };
        static readonly ConcurrentDictionary<(string, string), Type> _types = new();
        static readonly ConcurrentDictionary<Assembly, bool> _referencesLoaded = new();

        readonly Assembly _assembly;
        readonly string _path;
        readonly object _root;
        readonly INameScope _scope;
        readonly List<object> _ancestors;

        public XamlLoader(Assembly assembly, string path, object root, INameScope scope, List<object> ancestors)
        {
            _assembly = assembly;
            _path = path;
            _root = root;
            _scope = scope;
            _ancestors = ancestors;
            if (_referencesLoaded.TryAdd(assembly, true))
            {
                foreach (var reference in assembly.GetReferencedAssemblies())
                {
                    try
                    {
                        Assembly.Load(reference);
                    }
                    catch (Exception)
                    {
                        // an assembly that cannot load holds no XAML types
                    }
                }
            }
        }

        public void ApplyRoot(XElement root, object instance)
        {
            var type = ResolveType(root);
            if (type != null && !type.IsInstanceOfType(instance))
            {
                throw Error(root, $"{instance.GetType().Name} is no {type.Name}");
            }
            if (instance is BindableObject bindable && NameScope.GetNameScope(bindable) == null)
            {
                NameScope.SetNameScope(bindable, _scope);
            }
            Populate(instance, root, null);
        }

        static XamlParseException Error(XObject at, string message, Exception inner = null)
        {
            var line = (IXmlLineInfo)at;
            return new XamlParseException(line.HasLineInfo() ? $"Position {line.LineNumber}:{line.LinePosition}. {message}" : message, inner);
        }

        // ---- types ----

        static IEnumerable<Assembly> Assemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic);

        internal static Type ResolveType(XNamespace ns, string name) => _types.GetOrAdd((ns.NamespaceName, name), key =>
        {
            string uri = key.Item1;
            if ((uri == X.NamespaceName || uri == X2006.NamespaceName) && Primitives.TryGetValue(name, out var primitive))
            {
                return primitive;
            }
            IEnumerable<string> namespaces;
            if (uri == Maui.NamespaceName || uri == Forms.NamespaceName)
            {
                namespaces = MauiNamespaces;
            }
            else if (uri == Toolkit.NamespaceName)
            {
                namespaces = ToolkitNamespaces;
            }
            else if (uri.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                namespaces = new[] { uri.Substring("clr-namespace:".Length).Split(';')[0].Trim() };
            }
            else if (uri.StartsWith("using:", StringComparison.Ordinal))
            {
                namespaces = new[] { uri.Substring("using:".Length).Trim() };
            }
            else
            {
                return null;
            }
            foreach (var clrNamespace in namespaces)
            {
                foreach (var assembly in Assemblies())
                {
                    var type = assembly.GetType(clrNamespace + "." + name);
                    if (type != null && type.IsPublic)
                    {
                        return type;
                    }
                }
            }
            return null;
        });

        static Type ResolveType(XElement element) => ResolveType(element.Name.Namespace, element.Name.LocalName);

        // "prefix:Name" or "Name" (the default namespace) as written in attribute text
        static Type ResolveTypeName(string qualified, XElement context)
        {
            qualified = qualified.Trim();
            int colon = qualified.IndexOf(':');
            XNamespace ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            string name = colon < 0 ? qualified : qualified.Substring(colon + 1);
            return ns == null ? null : ResolveType(ns, name);
        }

        static bool IsMaui(XName name, string local) => (name.Namespace == Maui || name.Namespace == Forms) && name.LocalName == local;

        static bool IsDirective(XAttribute attribute) =>
            attribute.IsNamespaceDeclaration || attribute.Name.Namespace == X || attribute.Name.Namespace == X2006
            || attribute.Name.NamespaceName == "http://schemas.openxmlformats.org/markup-compatibility/2006"
            || attribute.Name.NamespaceName == "http://schemas.microsoft.com/expression/blend/2008";

        static BindableProperty FindBindableProperty(Type type, string name) =>
            type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;

        static PropertyInfo FindProperty(Type type, string name) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.Name == name && p.GetIndexParameters().Length == 0)
                .OrderBy(p => Depth(type, p.DeclaringType)).FirstOrDefault();

        static int Depth(Type type, Type declaring)
        {
            int depth = 0;
            for (; type != null && type != declaring; type = type.BaseType)
            {
                depth++;
            }
            return depth;
        }

        // ---- objects ----

        object Build(XElement element)
        {
            var name = element.Name;
            if (IsMaui(name, "OnPlatform"))
            {
                // In this stub, OnPlatform always takes the WinUI value and falls back to Default,
                // whatever device the code runs on; MAUI takes the entry for the current platform.
                return Choose(n => element.Attribute(n)?.Value);
            }
            if (IsMaui(name, "StaticResource"))
            {
                return Resource(Attr(element, "Key"), element);
            }
            if (IsMaui(name, "DataTemplate"))
            {
                return Template(element);
            }
            var type = ResolveType(element) ?? throw Error(element, $"Type {name.LocalName} not found in xmlns {name.NamespaceName}");
            string text = element.HasElements ? null : element.Value.Trim();
            if (text != null && (Primitives.ContainsValue(type) || type.IsValueType || type == typeof(Graphics.Color)))
            {
                return text.Length == 0 && type == typeof(string) ? string.Empty : Convert(text, type, element);
            }
            var consumed = new HashSet<string>();
            object instance = Create(type, element, consumed);
            Populate(instance, element, consumed);
            return instance;
        }

        static string Attr(XElement element, string name) =>
            element.Attribute(name)?.Value ?? throw Error(element, $"{element.Name.LocalName} needs {name}");

        // With a parameterless constructor, or one whose parameters are all named by attributes (Style TargetType)
        object Create(Type type, XElement element, HashSet<string> consumed)
        {
            if (type.GetConstructor(Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance(type);
            }
            foreach (var constructor in type.GetConstructors())
            {
                var parameters = constructor.GetParameters();
                var attributes = parameters.Select(p => element.Attributes().FirstOrDefault(a => !IsDirective(a) && string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase))).ToList();
                if (parameters.Length > 0 && attributes.All(a => a != null))
                {
                    var arguments = parameters.Select((p, i) => Convert(Value(attributes[i].Value, element), p.ParameterType, element)).ToArray();
                    foreach (var attribute in attributes)
                    {
                        consumed.Add(attribute.Name.LocalName);
                    }
                    return constructor.Invoke(arguments);
                }
            }
            throw Error(element, $"Cannot create {type.Name}: no parameterless constructor");
        }

        void Populate(object instance, XElement element, HashSet<string> consumed)
        {
            _ancestors.Add(instance);
            try
            {
                string name = element.Attribute(X + "Name")?.Value ?? element.Attribute(X2006 + "Name")?.Value;
                if (name != null)
                {
                    _scope.RegisterName(name, instance);
                    if (instance is Element named && named.StyleId == null)
                    {
                        named.StyleId = name;
                    }
                }
                // a setter's value takes its property's type, so Property goes first
                foreach (var attribute in element.Attributes().OrderBy(a => instance is Setter && a.Name.LocalName == "Value" ? 1 : 0))
                {
                    if (IsDirective(attribute) || consumed?.Contains(attribute.Name.LocalName) == true)
                    {
                        continue;
                    }
                    try
                    {
                        SetAttribute(instance, attribute, element);
                    }
                    catch (XamlParseException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        throw Error(attribute, $"{attribute.Name.LocalName}=\"{attribute.Value}\": {e.Message}", e);
                    }
                }
                foreach (var node in element.Nodes())
                {
                    if (node is XElement child)
                    {
                        int dot = child.Name.LocalName.IndexOf('.');
                        if (dot > 0)
                        {
                            PropertyElement(instance, child, dot);
                        }
                        else
                        {
                            Content(instance, child);
                        }
                    }
                    else if (node is XText text && text.Value.Trim().Length > 0 && element.HasElements)
                    {
                        ContentValue(instance, text.Value.Trim(), element);
                    }
                }
                if (!element.HasElements && element.Value.Trim().Length > 0 && !(instance is string))
                {
                    ContentValue(instance, element.Value.Trim(), element);
                }
            }
            finally
            {
                _ancestors.RemoveAt(_ancestors.Count - 1);
            }
        }

        void SetAttribute(object instance, XAttribute attribute, XElement element)
        {
            string local = attribute.Name.LocalName;
            if (instance is ResourceDictionary dictionary && local == "Source")
            {
                LoadSource(dictionary, attribute.Value, element);
                return;
            }
            if (instance is Setter setter && local == "Property")
            {
                // This stub takes a setter's target type only from the nearest Style ancestor and
                // throws otherwise. MAUI also resolves setters inside an element's own
                // VisualStateGroups or Triggers, where there is no Style.
                var target = _ancestors.OfType<Style>().LastOrDefault()?.TargetType ?? throw Error(attribute, "Setter outside a Style");
                setter.Property = FindBindableProperty(target, attribute.Value) ?? throw Error(attribute, $"No property {attribute.Value} on {target.Name}");
                return;
            }
            int dot = local.IndexOf('.');
            if (dot > 0)
            {
                var ns = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
                var owner = ResolveType(ns, local.Substring(0, dot));
                if (owner == null)
                {
                    return; // a platform-specific (ios:Page.UseSafeArea) or unknown owner: ignored
                }
                string member = local.Substring(dot + 1);
                if (owner.IsInstanceOfType(instance) && FindProperty(instance.GetType(), member) != null)
                {
                    Assign(instance, member, Value(attribute.Value, element), element);
                    return;
                }
                var attached = FindBindableProperty(owner, member) ?? throw Error(attribute, $"No attached property {local}");
                SetBindable((BindableObject)instance, attached, Value(attribute.Value, element), element);
                return;
            }
            var handlerEvent = instance.GetType().GetEvent(local, BindingFlags.Public | BindingFlags.Instance);
            if (handlerEvent != null)
            {
                var method = FindHandler(_root.GetType(), attribute.Value) ?? throw Error(attribute, $"No method {attribute.Value} on {_root.GetType().Name} for {local}");
                handlerEvent.AddEventHandler(instance, Delegate.CreateDelegate(handlerEvent.EventHandlerType, _root, method));
                return;
            }
            Assign(instance, local, Value(attribute.Value, element), element);
        }

        static MethodInfo FindHandler(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var method = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name);
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }

        // An attribute's text: a markup extension's value, or the text
        object Value(string text, XElement context)
        {
            if (Markup.IsMarkup(text))
            {
                return Evaluate(Markup.Parse(text), context);
            }
            return text.StartsWith("{}", StringComparison.Ordinal) ? text.Substring(2) : text;
        }

        object Convert(object value, Type type, XElement context)
        {
            if (value is string text && type == typeof(Type))
            {
                return ResolveTypeName(text, context);
            }
            return TypeConversion.Convert(value, type);
        }

        void Assign(object instance, string name, object value, XElement context)
        {
            var type = instance.GetType();
            if (instance is Setter setter && name == "Value")
            {
                setter.Value = setter.Property != null && !(value is BindingBase) ? Convert(value, setter.Property.ReturnType, context) : value;
                return;
            }
            var bindable = instance is BindableObject ? FindBindableProperty(type, name) : null;
            var property = FindProperty(type, name);
            if (bindable != null && (property == null || value is BindingBase || !property.CanWrite))
            {
                SetBindable((BindableObject)instance, bindable, value, context);
                return;
            }
            if (property == null)
            {
                throw Error(context, $"No property, BindableProperty, or event found for \"{name}\" on {type.Name}");
            }
            if (value is BindingBase binding && !property.PropertyType.IsInstanceOfType(binding))
            {
                if (bindable == null)
                {
                    throw Error(context, $"{type.Name}.{name} cannot be bound");
                }
                ((BindableObject)instance).SetBinding(bindable, binding);
                return;
            }
            if (!property.CanWrite)
            {
                throw Error(context, $"{type.Name}.{name} is read-only");
            }
            property.SetValue(instance, Convert(value, property.PropertyType, context));
        }

        void SetBindable(BindableObject target, BindableProperty property, object value, XElement context)
        {
            if (value is BindingBase binding)
            {
                target.SetBinding(property, binding);
                return;
            }
            target.SetValue(property, Convert(value, property.ReturnType, context));
        }

        // <Owner.Property>: one value set, or children added to the property's collection
        void PropertyElement(object instance, XElement element, int dot)
        {
            string name = element.Name.LocalName.Substring(dot + 1);
            var owner = ResolveType(element.Name.Namespace, element.Name.LocalName.Substring(0, dot));
            if (owner == null)
            {
                return;
            }
            var children = element.Elements().ToList();
            var property = FindProperty(instance.GetType(), name);
            if (!owner.IsInstanceOfType(instance) || property == null)
            {
                var attached = FindBindableProperty(owner, name) ?? throw Error(element, $"No property {element.Name.LocalName}");
                SetBindable((BindableObject)instance, attached, children.Count == 0 ? element.Value.Trim() : Build(children[0]), element);
                return;
            }
            var propertyType = property.PropertyType;
            bool collection = typeof(IEnumerable).IsAssignableFrom(propertyType) && propertyType != typeof(string)
                && (children.Count > 1 || (ResolveType(children.FirstOrDefault()?.Name.Namespace ?? XNamespace.None, children.FirstOrDefault()?.Name.LocalName ?? "") is Type childType
                    && !propertyType.IsAssignableFrom(childType)));
            if (propertyType == typeof(ResourceDictionary) && collection)
            {
                var dictionary = (ResourceDictionary)property.GetValue(instance);
                _ancestors.Add(dictionary);
                try
                {
                    foreach (var child in children)
                    {
                        AddResource(dictionary, child, Build(child));
                    }
                }
                finally
                {
                    _ancestors.RemoveAt(_ancestors.Count - 1);
                }
                return;
            }
            if (collection)
            {
                var target = property.GetValue(instance) ?? throw Error(element, $"{element.Name.LocalName} is null");
                foreach (var child in children)
                {
                    AddTo(target, Build(child), child);
                }
                return;
            }
            if (children.Count == 0)
            {
                Assign(instance, name, element.Value.Trim(), element);
                return;
            }
            Assign(instance, name, Build(children[0]), children[0]);
        }

        // A child element: the type's content property (a collection takes it as one more item)
        void Content(object instance, XElement child)
        {
            if (instance is ResourceDictionary dictionary)
            {
                AddResource(dictionary, child, Build(child));
                return;
            }
            if (instance is IList list && instance.GetType().GetCustomAttribute<ContentPropertyAttribute>(true) == null)
            {
                list.Add(Build(child));
                return;
            }
            var content = instance.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)
                ?? throw Error(child, $"{instance.GetType().Name} takes no content");
            var property = FindProperty(instance.GetType(), content.Name);
            object value = Build(child);
            if (property != null && typeof(IEnumerable).IsAssignableFrom(property.PropertyType) && property.PropertyType != typeof(string)
                && property.GetValue(instance) is object collection)
            {
                AddTo(collection, value, child);
                return;
            }
            Assign(instance, content.Name, value, child);
        }

        void ContentValue(object instance, string text, XElement element)
        {
            var content = instance.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
            if (content != null)
            {
                Assign(instance, content.Name, text, element);
            }
        }

        void AddTo(object collection, object value, XElement context)
        {
            var itemType = collection.GetType().GetInterfaces().Concat(new[] { collection.GetType() })
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>)).Select(i => i.GetGenericArguments()[0]).FirstOrDefault();
            if (itemType != null)
            {
                var converted = Convert(value, itemType, context);
                typeof(ICollection<>).MakeGenericType(itemType).GetMethod("Add").Invoke(collection, new[] { converted });
                return;
            }
            if (collection is IList list)
            {
                list.Add(value);
                return;
            }
            throw Error(context, $"Cannot add to {collection.GetType().Name}");
        }

        void AddResource(ResourceDictionary dictionary, XElement child, object value)
        {
            string key = child.Attribute(X + "Key")?.Value ?? child.Attribute(X2006 + "Key")?.Value;
            if (key != null)
            {
                dictionary[key] = value;
            }
            else
            {
                throw Error(child, "A resource needs x:Key");
            }
        }

        // <ResourceDictionary Source="..."/>: the XAML at that path (relative to this XAML's folder) fills it
        void LoadSource(ResourceDictionary dictionary, string source, XElement context)
        {
            string folder = _path.Contains('/') ? _path.Substring(0, _path.LastIndexOf('/') + 1) : string.Empty;
            string path = source.StartsWith("/", StringComparison.Ordinal) ? source.TrimStart('/') : folder + source;
            var parts = new List<string>();
            foreach (var part in path.Split('/'))
            {
                if (part == "..")
                {
                    parts.RemoveAt(parts.Count - 1);
                }
                else if (part != "." && part.Length > 0)
                {
                    parts.Add(part);
                }
            }
            var (found, root) = XamlResources.FindPath(_assembly, string.Join("/", parts));
            dictionary.Source = new Uri(source, UriKind.RelativeOrAbsolute);
            new XamlLoader(_assembly, found, dictionary, new NameScope(), new List<object>(_ancestors)).Populate(dictionary, root, null);
        }

        DataTemplate Template(XElement element)
        {
            var content = element.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains('.'));
            var ancestors = new List<object>(_ancestors);
            return new DataTemplate(() =>
            {
                if (content == null)
                {
                    return null;
                }
                var scope = new NameScope();
                var made = new XamlLoader(_assembly, _path, _root, scope, new List<object>(ancestors)).Build(content);
                if (made is BindableObject bindable)
                {
                    NameScope.SetNameScope(bindable, scope);
                }
                return made;
            });
        }

        // ---- markup extensions ----

        object Evaluate(Markup markup, XElement context)
        {
            string qualified = markup.Name;
            int colon = qualified.IndexOf(':');
            XNamespace ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            string name = colon < 0 ? qualified : qualified.Substring(colon + 1);
            if (name.EndsWith("Extension", StringComparison.Ordinal))
            {
                name = name.Substring(0, name.Length - "Extension".Length);
            }
            object Arg(string key, int position = -1)
            {
                var raw = markup.Argument(key, position);
                return raw is Markup nested ? Evaluate(nested, context) : raw;
            }
            // Only x:Static and x:Type are handled in this stub. {x:Null}, {x:Reference} and other
            // x: extensions fall through to the type lookup below and throw, whereas MAUI supports
            // them.
            if (ns == X || ns == X2006)
            {
                switch (name)
                {
                    case "Static":
                        return StaticMember((string)Arg("Member", 0), context);
                    case "Type":
                        return ResolveTypeName((string)Arg("TypeName", 0), context);
                }
            }
            if (ns == Maui || ns == Forms)
            {
                switch (name)
                {
                    case "Binding":
                        // This stub reads only Path, Mode, Converter, ConverterParameter,
                        // StringFormat and Source, and drops other Binding arguments such as
                        // FallbackValue or TargetNullValue without an error; MAUI's Binding
                        // extension applies them.
                        var binding = new Binding { Path = (string)Arg("Path", 0) ?? "." };
                        if (Arg("Mode") is string mode)
                        {
                            binding.Mode = Enum.Parse<BindingMode>(mode, true);
                        }
                        binding.Converter = (IValueConverter)Arg("Converter");
                        binding.ConverterParameter = Arg("ConverterParameter");
                        binding.StringFormat = (string)Arg("StringFormat");
                        binding.Source = Arg("Source");
                        return binding;
                    case "StaticResource":
                        return Resource((string)Arg("Key", 0), context);
                    case "RelativeSource":
                        var ancestorType = Arg("AncestorType") as Type;
                        string modeText = Arg("Mode", 0) as string;
                        if (modeText == null && ancestorType == null)
                        {
                            modeText = "Self";
                        }
                        var relativeMode = modeText != null ? Enum.Parse<RelativeBindingSourceMode>(modeText, true)
                            : typeof(Element).IsAssignableFrom(ancestorType) ? RelativeBindingSourceMode.FindAncestor : RelativeBindingSourceMode.FindAncestorBindingContext;
                        return relativeMode == RelativeBindingSourceMode.Self ? RelativeBindingSource.Self : new RelativeBindingSource(relativeMode, ancestorType);
                    case "DataTemplate":
                        return new DataTemplate(ResolveTypeName((string)Arg("TypeName", 0), context) ?? throw Error(context, $"DataTemplate type {Arg("TypeName", 0)} not found"));
                    case "OnPlatform":
                        return Choose(key => Arg(key));
                }
            }
            var type = ResolveType(ns, name) ?? ResolveType(ns, name + "Extension") ?? throw Error(context, $"Markup extension {qualified} not found");
            var instance = Activator.CreateInstance(type);
            foreach (var named in markup.Named)
            {
                Assign(instance, named.Key, named.Value is Markup nested ? Evaluate(nested, context) : named.Value, context);
            }
            // This stub passes null to ProvideValue, while MAUI passes a service provider that
            // describes the target and the root.
            return instance is IMarkupExtension extension ? extension.ProvideValue(null) : instance;
        }

        // OnPlatform: the WinUI value, else Default
        static object Choose(Func<string, object> value) => value("WinUI") ?? value("Default");

        object StaticMember(string qualified, XElement context)
        {
            int dot = qualified.LastIndexOf('.');
            var type = ResolveTypeName(qualified.Substring(0, dot), context) ?? throw Error(context, $"x:Static type of {qualified} not found");
            string member = qualified.Substring(dot + 1);
            var flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var property = type.GetProperty(member, flags);
            if (property != null)
            {
                return property.GetValue(null);
            }
            var field = type.GetField(member, flags) ?? throw Error(context, $"x:Static {qualified} not found");
            return field.IsLiteral ? field.GetRawConstantValue() : field.GetValue(null);
        }

        // Up the XAML being built, up the tree of the root, then the application's resources
        object Resource(string key, XElement context)
        {
            for (int i = _ancestors.Count - 1; i >= 0; i--)
            {
                var dictionary = _ancestors[i] switch
                {
                    ResourceDictionary d => d,
                    VisualElement { HasResources: true } v => v.Resources,
                    Application a => a.Resources,
                    _ => null
                };
                if (dictionary != null && dictionary.TryGetValue(key, out var found))
                {
                    return found;
                }
            }
            for (var element = (_root as Element)?.Parent; element != null; element = element.Parent)
            {
                if (element is VisualElement { HasResources: true } visual && visual.Resources.TryGetValue(key, out var found))
                {
                    return found;
                }
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var application))
            {
                return application;
            }
            throw Error(context, $"StaticResource not found for key {key}");
        }

        // ---- dry run ----

        // Parses a XAML text and lists what the loader could not resolve: element types, attribute members, markup names
        internal static List<string> Check(XElement root)
        {
            var problems = new List<string>();
            foreach (var element in root.DescendantsAndSelf())
            {
                string local = element.Name.LocalName;
                int dot = local.IndexOf('.');
                Type type;
                if (dot > 0)
                {
                    var owner = ResolveType(element.Name.Namespace, local.Substring(0, dot));
                    string member = local.Substring(dot + 1);
                    if (owner == null || (FindProperty(owner, member) == null && FindBindableProperty(owner, member) == null))
                    {
                        problems.Add($"{Line(element)} property element {local}");
                    }
                    continue;
                }
                if (element.Name.Namespace == X || IsMaui(element.Name, "OnPlatform") || IsMaui(element.Name, "StaticResource"))
                {
                    continue;
                }
                type = ResolveType(element);
                if (type == null)
                {
                    problems.Add($"{Line(element)} type {local} ({element.Name.NamespaceName})");
                    continue;
                }
                foreach (var attribute in element.Attributes().Where(a => !IsDirective(a)))
                {
                    string name = attribute.Name.LocalName;
                    int attributeDot = name.IndexOf('.');
                    if (attributeDot > 0)
                    {
                        var ns = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
                        var owner = ResolveType(ns, name.Substring(0, attributeDot));
                        if (owner == null)
                        {
                            if (!ns.NamespaceName.Contains("PlatformConfiguration"))
                            {
                                problems.Add($"{Line(attribute)} attached {name}");
                            }
                        }
                        else if (FindBindableProperty(owner, name.Substring(attributeDot + 1)) == null && FindProperty(owner, name.Substring(attributeDot + 1)) == null)
                        {
                            problems.Add($"{Line(attribute)} attached {name}");
                        }
                    }
                    else if (FindProperty(type, name) == null && FindBindableProperty(type, name) == null && type.GetEvent(name) == null
                        && !(typeof(ResourceDictionary).IsAssignableFrom(type) && name == "Source")
                        && !type.GetConstructors().Any(c => c.GetParameters().Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))))
                    {
                        problems.Add($"{Line(attribute)} {type.Name}.{name}");
                    }
                    if (Markup.IsMarkup(attribute.Value))
                    {
                        CheckMarkup(Markup.Parse(attribute.Value), element, problems);
                    }
                }
            }
            return problems;
        }

        static void CheckMarkup(Markup markup, XElement context, List<string> problems)
        {
            string qualified = markup.Name;
            int colon = qualified.IndexOf(':');
            XNamespace ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            string name = colon < 0 ? qualified : qualified.Substring(colon + 1);
            var known = new[] { "Binding", "StaticResource", "RelativeSource", "DataTemplate", "OnPlatform" };
            bool ok = ns == X || ns == X2006 ? new[] { "Static", "Type" }.Contains(name)
                : (ns == Maui && known.Contains(name)) || ResolveType(ns, name) != null || ResolveType(ns, name + "Extension") != null;
            if (!ok)
            {
                problems.Add($"{Line(context)} markup {qualified}");
            }
            if (ok && (ns == X || ns == X2006) && name == "Static")
            {
                var member = markup.Argument("Member", 0) as string;
                int dot = member?.LastIndexOf('.') ?? -1;
                var type = dot > 0 ? ResolveTypeName(member.Substring(0, dot), context) : null;
                if (type == null)
                {
                    problems.Add($"{Line(context)} x:Static {member}");
                }
            }
            foreach (var nested in markup.Positional.Concat(markup.Named.Values).OfType<Markup>())
            {
                CheckMarkup(nested, context, problems);
            }
        }

        static string Line(XObject at) => ((IXmlLineInfo)at).HasLineInfo() ? $"{((IXmlLineInfo)at).LineNumber}:" : string.Empty;
    }
}
