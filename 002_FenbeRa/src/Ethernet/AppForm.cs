/*
 * Loads assemblies that this assembly asks for, mapping each requested name to an embedded
 * resource group. AttachResourceResolver hooks the handler onto the AppDomain ResourceResolve
 * event. The handler passes on only requests from this assembly that are not already being
 * resolved on the same thread. The name table is built once under a lock. Each group then loads
 * its assembly at most once and caches it, falling back to Assembly.Load with the group name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FenbeRa.Ethernet;

internal static class AppForm
{
    static readonly Assembly _resolveAssembly;
    static volatile Dictionary<string, AssemblyRef> _assemblyList;
    /// <summary>
    /// Per-thread flag, so a nested resolve on the same thread returns null while other threads can
    /// still resolve.
    /// </summary>
    [ThreadStatic]
    static bool _resolveInUse;
    static AppForm()
    {
        _resolveAssembly = typeof (AppForm).Assembly;
    }
    internal static void AttachResourceResolver()
    {
        AppDomain.CurrentDomain.ResourceResolve += AssemblyResolver;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    static Assembly AssemblyResolver(object sender, ResolveEventArgs args)
    {
        if (args.RequestingAssembly != _resolveAssembly) {
            // 请求方不是本应用程序集；返回空，让运行时使用其他方式继续尝试解析
            return null;
        }
        if (_resolveInUse) {
            // 阻止加载器陷入死循环
            return null;
        }
        return ResolveAssembly(args.Name);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    static Assembly ResolveAssembly(string assemblyName)
    {
        // Set before LoadResourceList, so any resolve raised while building the table or loading
        // hits the reentrancy check; cleared in finally even when loading throws.
        _resolveInUse = true;
        try {
            LoadResourceList();
            // 使用请求的名称作为查找键，在内部列表中查找相关资源组
            if (!_assemblyList.TryGetValue(assemblyName, out var assemblyRef)) return null;
            // 找到资源组后，检查缓存中是否已有已经加载的程序集；如果没有就加载该程序集
            return assemblyRef.AssemblyCachedRead();
        }
        finally {
            _resolveInUse = false;
        }
    }
    static void LoadResourceList()
    {
        // 确保只加载一次内置资源列表
        if (_assemblyList != null) return;
        lock (_resolveAssembly) {
            // Checked again inside the lock because another thread may have built the table while
            // this one waited.
            if (_assemblyList != null) return;
            // 读取嵌入的名称列表。各资源组以冒号分隔，组内名称以竖线分隔
            static Dictionary<string, AssemblyRef> ResourceNameList()
            {
                var resourceNameList = StringDecryptor.Get(-1032088399).Split(':');
                var len = resourceNameList.Length;
                var assemblyList = new Dictionary<string, AssemblyRef>(3, StringComparer.Ordinal);
                for (var i = 0; i != len; i++) {
                    var names = resourceNameList[i].Split('|');
                    var assemblyRef = new AssemblyRef(names[0]);
                    // 将资源组中的每一项与该组绑定
                    var j = 1;
                    for (int count = names.Length; j != count; j++) {
                        var n = names[j];
                        // A name listed twice makes Add throw, leaving the table unset so the next
                        // request tries again.
                        assemblyList.Add(n, assemblyRef);
                    }
                }
                return assemblyList;
            }
            _assemblyList = ResourceNameList();
        }
    }
    sealed class AssemblyRef
    {
        readonly string _assemblyName;
        volatile Assembly _assemblyCache;
        internal AssemblyRef(string resourceName)
        {
            _assemblyName = resourceName;
        }
        internal Assembly AssemblyCachedRead()
        {
            if (_assemblyCache == null) {
                lock (this) {
                    // The lock keeps two threads from loading the same group at once.
                    _assemblyCache ??= AssemblyRead(_assemblyName);
                }
            }
            return _assemblyCache;
        }
        static Assembly AssemblyRead(string assemblyFileName)
        {
            return EmbeddedAssemblyLoader.Load(assemblyFileName) ?? Assembly.Load(assemblyFileName);
        }
    }
}
