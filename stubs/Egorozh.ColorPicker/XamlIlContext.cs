// Stand-in for the context that Avalonia's XAML compiler gives compiled XAML (CompiledAvaloniaXaml
// .XamlIlContext), written from the first commit's compiled styles (001_CompiledAvaloniaXaml), which call
// it. It answers the services that markup extensions and deferred templates ask for: the root object,
// the parent stack, the name scope, the base URI and the XML namespaces ("local" is Solrazo.ColorPicker).
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;

namespace CompiledAvaloniaXaml
{
    public static class XamlIlContext
    {
        public class Context<TTarget> : IServiceProvider, IRootObjectProvider, IAvaloniaXamlIlEagerParentStackProvider, IUriContext
        {
            private readonly IServiceProvider _parent;
            private readonly object[] _staticProviders;
            private readonly List<object> _parents = new List<object>();
            private readonly IAvaloniaXamlIlEagerParentStackProvider _parentStack;

            public Context(IServiceProvider parentServices, object[] staticProviders, string baseUri)
            {
                _parent = parentServices;
                _staticProviders = staticProviders ?? Array.Empty<object>();
                _parentStack = parentServices?.GetService(typeof(IAvaloniaXamlIlParentStackProvider)) as IAvaloniaXamlIlEagerParentStackProvider;
                if (!string.IsNullOrEmpty(baseUri))
                    BaseUri = new Uri(baseUri);
                AvaloniaNameScope = parentServices?.GetService(typeof(INameScope)) as INameScope ?? new NameScope();
                if (parentServices?.GetService(typeof(IRootObjectProvider)) is IRootObjectProvider root)
                    RootObject = (TTarget)(root.RootObject is TTarget t ? t : default);
            }

            public TTarget RootObject { get; set; }

            object IRootObjectProvider.RootObject => RootObject;

            /// <summary>The object being built at the top, before it is handed over.</summary>
            public object IntermediateRoot { get; set; }

            public object IntermediateRootObject => IntermediateRoot;

            public INameScope AvaloniaNameScope { get; }

            public Uri BaseUri { get; set; }

            public void PushParent(object parent) => _parents.Add(parent);

            public void PopParent() => _parents.RemoveAt(_parents.Count - 1);

            /// <summary>The objects being built, innermost first, then those of the context this one was made in.</summary>
            public IEnumerable<object> Parents =>
                Enumerable.Reverse(_parents).Concat(_parentStack?.Parents ?? Enumerable.Empty<object>());

            public IReadOnlyList<object> DirectParentsStack => _parents;

            public IAvaloniaXamlIlEagerParentStackProvider ParentProvider => _parentStack;

            public object GetService(Type serviceType)
            {
                if (serviceType == typeof(IRootObjectProvider) || serviceType == typeof(IAvaloniaXamlIlParentStackProvider)
                    || serviceType == typeof(IAvaloniaXamlIlEagerParentStackProvider) || serviceType == typeof(IUriContext))
                    return this;
                if (serviceType == typeof(INameScope))
                    return AvaloniaNameScope;
                if (serviceType == typeof(IXamlTypeResolver))
                    return new TypeResolver(_staticProviders.OfType<IAvaloniaXamlIlXmlNamespaceInfoProvider>().FirstOrDefault());
                foreach (var provider in _staticProviders)
                    if (serviceType.IsInstanceOfType(provider))
                        return provider;
                return _parent?.GetService(serviceType);
            }
        }

        /// <summary>Finds the type a "prefix:Name" names, through the XML namespaces of the context.</summary>
        private sealed class TypeResolver : IXamlTypeResolver
        {
            private readonly IAvaloniaXamlIlXmlNamespaceInfoProvider _namespaces;

            public TypeResolver(IAvaloniaXamlIlXmlNamespaceInfoProvider namespaces) => _namespaces = namespaces;

            public Type Resolve(string qualifiedTypeName)
            {
                var parts = qualifiedTypeName.Split(':', 2);
                var prefix = parts.Length == 2 ? parts[0] : string.Empty;
                var name = parts[^1];
                if (_namespaces != null && _namespaces.XmlNamespaces.TryGetValue(prefix, out var infos))
                    foreach (var info in infos)
                    {
                        var type = Type.GetType($"{info.ClrNamespace}.{name}, {info.ClrAssemblyName}");
                        if (type != null)
                            return type;
                    }
                throw new InvalidOperationException($"Unable to resolve type {qualifiedTypeName}");
            }
        }
    }

    /// <summary>The services every context of these compiled styles is given: their XML namespaces.</summary>
    public static class SingletonServices
    {
        public static readonly object Singleton = new NamespaceInfo();

        private sealed class NamespaceInfo : IAvaloniaXamlIlXmlNamespaceInfoProvider
        {
            public IReadOnlyDictionary<string, IReadOnlyList<AvaloniaXamlIlXmlNamespaceInfo>> XmlNamespaces { get; } =
                new Dictionary<string, IReadOnlyList<AvaloniaXamlIlXmlNamespaceInfo>>
                {
                    ["local"] = new[]
                    {
                        new AvaloniaXamlIlXmlNamespaceInfo { ClrNamespace = "Solrazo.ColorPicker", ClrAssemblyName = typeof(Solrazo.ColorPicker.ColorPalette).Assembly.GetName().Name }
                    },
                    [string.Empty] = new[]
                    {
                        new AvaloniaXamlIlXmlNamespaceInfo { ClrNamespace = "Avalonia.Controls", ClrAssemblyName = typeof(Control).Assembly.GetName().Name }
                    }
                };
        }
    }
}
