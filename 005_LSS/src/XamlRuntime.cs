using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.XamlIl.Runtime;

/// <summary>
/// The context that the hand-built templates (the code form of compiled markup: DockStyles,
/// OldDesignGlobalStyles) build their controls in: it answers the services that markup extensions
/// ask for while a template is built (the root object, the parents being built, the name scope of
/// the template, the property a value is provided for), then those of the services it was made in.
/// </summary>
public static class XamlRuntime
{
    public class XamlContext<TTarget> : IServiceProvider, IRootObjectProvider, IAvaloniaXamlIlEagerParentStackProvider, IProvideValueTarget, IUriContext
    {
        private readonly IServiceProvider? parent;
        private readonly List<object> parents = new List<object>();
        private readonly IAvaloniaXamlIlEagerParentStackProvider? parentStack;

        public XamlContext(IServiceProvider? parentServices)
        {
            parent = parentServices;
            parentStack = parentServices?.GetService(typeof(IAvaloniaXamlIlParentStackProvider)) as IAvaloniaXamlIlEagerParentStackProvider;
            NameScope = new NameScope();
            if (parentServices?.GetService(typeof(IRootObjectProvider)) is IRootObjectProvider root)
                RootObject = root.RootObject;
            if (parentServices?.GetService(typeof(IUriContext)) is IUriContext uri)
                BaseUri = uri.BaseUri;
        }

        /// <summary>The object the template builds (the templates set it to their root control).</summary>
        public object RootObject { get; set; }

        /// <summary>The object being built at the top, before it is handed over.</summary>
        public object IntermediateRoot { get; set; }

        public object IntermediateRootObject => IntermediateRoot ?? RootObject;

        /// <summary>The name scope of the template's parts.</summary>
        public INameScope NameScope { get; }

        /// <summary>The property a markup extension now provides a value for.</summary>
        public object ProvideTargetProperty { get; set; }

        public Uri BaseUri { get; set; }

        public void PushParent(object parentObject) => parents.Add(parentObject);

        public void PopParent() => parents.RemoveAt(parents.Count - 1);

        /// <summary>The objects being built, innermost first, then those of the context this one was made in.</summary>
        public IEnumerable<object> Parents =>
            Enumerable.Reverse(parents).Concat(parentStack?.Parents ?? Enumerable.Empty<object>());

        public IReadOnlyList<object> DirectParentsStack => parents;

        public IAvaloniaXamlIlEagerParentStackProvider ParentProvider => parentStack;

        object IProvideValueTarget.TargetObject => parents.Count != 0 ? parents[parents.Count - 1] : IntermediateRootObject;

        object IProvideValueTarget.TargetProperty => ProvideTargetProperty;

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IRootObjectProvider) || serviceType == typeof(IAvaloniaXamlIlParentStackProvider)
                || serviceType == typeof(IAvaloniaXamlIlEagerParentStackProvider) || serviceType == typeof(IUriContext)
                || serviceType == typeof(IProvideValueTarget))
                return this;
            if (serviceType == typeof(INameScope))
                return NameScope;
            return parent?.GetService(serviceType);
        }
    }
}

/// <summary>
/// The properties the hand-built templates name as the target of a value they provide (the
/// property a binding is added to).
/// </summary>
public static class PropertyInfoFactory
{
    public static object GetBindingsProperty() => typeof(Avalonia.Data.MultiBinding).GetProperty(nameof(Avalonia.Data.MultiBinding.Bindings))!;
}
