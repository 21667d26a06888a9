/*
 * Holds three view-model helpers. PaletteEntry pairs a palette colour with a grey colour built
 * from its W byte and raises change notices for its selection and highlight flags. An extension
 * reads AutoDependsOn attributes by reflection and re-raises change notices for dependent
 * properties on a ReactiveObject. RelayCommand is a generic ICommand that wraps an execute
 * delegate and an optional predicate.
 */
using Avalonia.Media;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using ReactiveUI;
using static FenbeRa.ProtectedStrings;

namespace FenbeRa.GUIUtils
{
    public class PaletteEntry : INotifyPropertyChanged
    {
        private bool _isSelected;
        private bool _isHighlighted;

        /// <summary>
        /// WhiteColor is opaque grey with every RGB channel set to w; for example, w = 128 gives
        /// ARGB (255, 128, 128, 128).
        /// </summary>
        public PaletteEntry(Color color, byte w)
        {
            Color = color;
            W = w;
            WhiteColor = Color.FromArgb(255, w, w, w);
        }

        public Color Color { get; }
        // 对应的 W 分量
        public byte W { get; }
        // 对应的 WhiteColor（灰度）
        public Color WhiteColor { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Notifies only on a real change, so assigning the current value again raises
                // nothing.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    // The name comes from GetString and must match the name that bindings listen
                    // for.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(GetString(-886318237)));
                }
            }
        }

        public bool IsHighlighted
        {
            get => _isHighlighted;
            set
            {
                if (_isHighlighted != value)
                {
                    _isHighlighted = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(GetString(-886318222)));
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }

    public static class ReactiveObjectExtensions
    {
        /// <summary>
        /// Each call adds another handler, so calling it twice on one object doubles every
        /// dependent notice; call it once, for example in the constructor.
        /// </summary>
        public static void WireAutoDependsOn(this ReactiveUI.ReactiveObject obj)
        {
            // 获取所有属性
            var properties = obj.GetType().GetProperties();

            // 找出带有 AutoDependsOn 特性的属性与依赖关系
            var dependencyMap = properties
                .Select(p => new
                {
                    Property = p,
                    Dependencies = p.GetCustomAttributes<AutoDependsOn>()
                        .SelectMany(a => a.DependencyNames)
                        .ToList()
                })
                .Where(x => x.Dependencies.Count > 0)
                .ToList();

            // 监听属性变更，触发依赖属性的变更通知
            obj.PropertyChanged += (s, e) =>
            {
                // Example: if Total carries AutoDependsOn naming Price, a change to Price raises
                // Total. Raising Total re-enters this handler, so properties that depend on Total
                // are notified as well.
                foreach (var item in dependencyMap)
                {
                    if (!string.IsNullOrEmpty(e.PropertyName) &&
                        item.Dependencies.Contains(e.PropertyName))
                    {
                        obj.RaisePropertyChanged(item.Property.Name);
                    }
                }
            };
        }
    }

    public class RelayCommand<T> : System.Windows.Input.ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool>? _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool>? canExecute = null)
        {
            // A null execute delegate fails at construction rather than when the command runs.
            _execute = execute ?? throw new ArgumentNullException(GetString(-886318258));
            _canExecute = canExecute;
        }

        // 判断命令是否可执行
        public bool CanExecute(object? parameter)
        {
            // With no predicate, the command is always executable.
            if (_canExecute == null)
                return true;

            if (parameter is T param)
                return _canExecute(param);

            // A parameter that is not a T, including null, is replaced by default(T), such as 0
            // for int or null for reference types; Execute does the same.
            return _canExecute(default(T)!);
        }

        // 执行命令
        public void Execute(object? parameter)
        {
            if (parameter is T param)
                _execute(param);
            else
                _execute(default(T)!);
        }

        // CanExecuteChanged 事件
        public event EventHandler? CanExecuteChanged;

        // 手动触发命令状态变化的方法
        public void RaiseCanExecuteChanged()
        {
            // Nothing raises this automatically; callers must call it so that bound controls query
            // CanExecute again.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
