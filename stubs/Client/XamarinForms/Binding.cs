// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Binding, MultiBinding, TemplateBinding, RelativeBindingSource,
// value converters and the live binding expressions: a path ("A.B[2].C") is watched through INotifyPropertyChanged
// at every step, so a view model's change updates the view, and TwoWay/OneWayToSource bindings write back.
// Changes raised off the UI thread are applied on it (Cydarex.Stubs.UiThread), as the platform requires.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cydarex.Stubs;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public interface IMultiValueConverter
    {
        object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);
        object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        /// <summary>
        /// These setters take any value at any time; Xamarin.Forms instead throws
        /// InvalidOperationException when Mode, StringFormat, TargetNullValue or FallbackValue is
        /// changed on a binding that is already applied.
        /// </summary>
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }

        internal abstract BindingExpression CreateExpression(BindableObject target, BindableProperty property);

        internal BindingMode RealizedMode(BindableProperty property) =>
            Mode != BindingMode.Default ? Mode : property.DefaultBindingMode;

        internal object FormatSourceValue(object value)
        {
            if (value == null && TargetNullValue != null)
                return TargetNullValue;
            return StringFormat != null ? string.Format(CultureInfo.CurrentCulture, StringFormat, value) : value;
        }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
        public string UpdateSourceEventName { get; set; }

        internal override BindingExpression CreateExpression(BindableObject target, BindableProperty property) =>
            new PathBindingExpression(target, property, this, Path, Source, Converter, ConverterParameter);
    }

    /// <summary>A binding to a property of the templated parent (the page or view whose ControlTemplate made the target).</summary>
    public sealed class TemplateBinding : BindingBase
    {
        public TemplateBinding() { }

        public TemplateBinding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        internal override BindingExpression CreateExpression(BindableObject target, BindableProperty property) =>
            new PathBindingExpression(target, property, this, Path, RelativeBindingSource.TemplatedParent, Converter, ConverterParameter);
    }

    [ContentProperty(nameof(Bindings))]
    public sealed class MultiBinding : BindingBase
    {
        public IList<BindingBase> Bindings { get; set; } = new List<BindingBase>();
        public IMultiValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        internal override BindingExpression CreateExpression(BindableObject target, BindableProperty property) =>
            new MultiBindingExpression(target, property, this);
    }

    public enum RelativeBindingSourceMode { TemplatedParent, Self, FindAncestor, FindAncestorBindingContext }

    public sealed class RelativeBindingSource
    {
        public RelativeBindingSource(RelativeBindingSourceMode mode, Type ancestorType = null, int ancestorLevel = 1)
        {
            Mode = mode;
            AncestorType = ancestorType;
            AncestorLevel = ancestorLevel;
        }

        public RelativeBindingSourceMode Mode { get; }
        public Type AncestorType { get; }
        public int AncestorLevel { get; }

        public static RelativeBindingSource Self { get; } = new RelativeBindingSource(RelativeBindingSourceMode.Self);
        public static RelativeBindingSource TemplatedParent { get; } = new RelativeBindingSource(RelativeBindingSourceMode.TemplatedParent);

        internal object Resolve(BindableObject target)
        {
            switch (Mode)
            {
                case RelativeBindingSourceMode.Self:
                    return target;
                case RelativeBindingSourceMode.TemplatedParent:
                    return (target as Element)?.TemplatedParent;
                default:
                    int level = Math.Max(1, AncestorLevel);
                    for (var e = (target as Element)?.Parent; e != null; e = e.Parent)
                        if (AncestorType != null && AncestorType.IsInstanceOfType(e) && --level == 0)
                            return e;
                    return null;
            }
        }
    }

    /// <summary>A live binding on one property of one target.</summary>
    internal abstract class BindingExpression
    {
        protected BindingExpression(BindableObject target, BindableProperty property, BindingBase binding)
        {
            Target = target;
            Property = property;
            Binding = binding;
        }

        public BindableObject Target { get; }
        public BindableProperty Property { get; }
        public BindingBase Binding { get; }
        public BindingMode RealizedMode => Binding.RealizedMode(Property);
        public abstract bool UsesContext { get; }
        public abstract bool UsesRelativeSource { get; }

        /// <summary>(Re)attaches to the source and updates the target (or the source for OneWayToSource).</summary>
        public abstract void Apply();

        public abstract void ApplyToSource();

        public abstract void Detach();

        protected object ContextOf(object source)
        {
            if (source is RelativeBindingSource relative)
                return relative.Resolve(Target);
            if (source != null)
                return source;
            return Property == BindableObject.BindingContextProperty ? Target.InheritedBindingContext : Target.BindingContext;
        }

        protected void SetTarget(object value, bool resolved)
        {
            if (!resolved || value == BindableProperty.UnsetValue)
                value = Binding.FallbackValue ?? Target.DefaultValueOf(Property);
            if (!ValueConversion.TryConvert(value, Property.ReturnType, out var converted, Property.Member))
            {
                if (value != null)
                    return;
                converted = Target.DefaultValueOf(Property);
            }
            Target.SetLocal(Property, converted, clearBindings: false, fromBinding: this);
        }

        internal static void OnUiThread(Action action)
        {
            if (UiThread.IsStarted && !UiThread.IsCurrent)
                UiThread.Post(action);
            else
                action();
        }
    }

    sealed class PathBindingExpression : BindingExpression
    {
        readonly PathObserver observer;
        readonly object source;
        readonly IValueConverter converter;
        readonly object converterParameter;
        bool applying;

        public PathBindingExpression(BindableObject target, BindableProperty property, BindingBase binding, string path, object source,
            IValueConverter converter, object converterParameter) : base(target, property, binding)
        {
            this.source = source;
            this.converter = converter;
            this.converterParameter = converterParameter;
            var parts = PathObserver.Parse(path);
            if (source is RelativeBindingSource r && r.Mode == RelativeBindingSourceMode.FindAncestorBindingContext)
                parts = PathObserver.Parse("BindingContext").Concat(parts).ToArray();
            observer = new PathObserver(parts, OnSourceChanged);
        }

        public override bool UsesContext => source == null;
        public override bool UsesRelativeSource => source is RelativeBindingSource;

        public override void Apply()
        {
            var mode = RealizedMode;
            observer.Attach(ContextOf(source), listen: mode == BindingMode.OneWay || mode == BindingMode.TwoWay);
            if (mode == BindingMode.OneWayToSource)
                ApplyToSource();
            else
                ApplyToTarget();
        }

        void OnSourceChanged() => ApplyToTarget();

        void ApplyToTarget()
        {
            bool resolved = observer.TryGetValue(out var value);
            if (resolved)
            {
                if (converter != null)
                    value = converter.Convert(value, Property.ReturnType, converterParameter, CultureInfo.CurrentUICulture);
                if (value != BindableProperty.UnsetValue)
                    value = Binding.FormatSourceValue(value);
            }
            applying = true;
            try { SetTarget(value, resolved); }
            finally { applying = false; }
        }

        public override void ApplyToSource()
        {
            var mode = RealizedMode;
            if (applying || (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource))
                return;
            var leafType = observer.LeafType;
            if (leafType == null)
                return;
            var value = Target.GetValue(Property);
            if (converter != null)
                value = converter.ConvertBack(value, leafType, converterParameter, CultureInfo.CurrentUICulture);
            if (value is string text && (text == "-0" || text.EndsWith(".")) && (leafType == typeof(double) || leafType == typeof(decimal) || leafType == typeof(float)))
                return;
            if (!ValueConversion.TryConvert(value, leafType, out var converted))
                return;
            applying = true;
            try { observer.TrySetValue(converted); }
            finally { applying = false; }
        }

        public override void Detach() => observer.Detach();
    }

    sealed class MultiBindingExpression : BindingExpression
    {
        readonly MultiBinding multi;
        readonly List<(Binding binding, PathObserver observer)> parts = new List<(Binding, PathObserver)>();

        public MultiBindingExpression(BindableObject target, BindableProperty property, MultiBinding multi) : base(target, property, multi)
        {
            this.multi = multi;
            // Only plain Binding children are kept, so nested MultiBinding or TemplateBinding
            // entries in Bindings are dropped without error, while Xamarin.Forms evaluates any
            // BindingBase in the collection, nested multi-bindings included.
            foreach (var b in multi.Bindings.OfType<Binding>())
                parts.Add((b, new PathObserver(PathObserver.Parse(b.Path), Update)));
        }

        public override bool UsesContext => parts.Any(p => p.binding.Source == null);
        public override bool UsesRelativeSource => parts.Any(p => p.binding.Source is RelativeBindingSource);

        public override void Apply()
        {
            foreach (var (binding, observer) in parts)
                observer.Attach(ContextOf(binding.Source), RealizedMode != BindingMode.OneTime);
            Update();
        }

        void Update()
        {
            var values = parts.Select(p =>
            {
                if (!p.observer.TryGetValue(out var v))
                    return p.binding.FallbackValue;
                if (p.binding.Converter != null)
                    v = p.binding.Converter.Convert(v, typeof(object), p.binding.ConverterParameter, CultureInfo.CurrentUICulture);
                return p.binding.FormatSourceValue(v);
            }).ToArray();
            object value = multi.Converter != null
                ? multi.Converter.Convert(values, Property.ReturnType, multi.ConverterParameter, CultureInfo.CurrentUICulture)
                : multi.StringFormat != null ? string.Format(CultureInfo.CurrentCulture, multi.StringFormat, values) : values.FirstOrDefault();
            if (multi.Converter != null && value != BindableProperty.UnsetValue)
                value = multi.FormatSourceValue(value);
            SetTarget(value, true);
        }

        /// <summary>
        /// Nothing is written back here, so TwoWay and OneWayToSource multi-bindings never reach
        /// their sources, unlike Xamarin.Forms, which calls IMultiValueConverter.ConvertBack and
        /// pushes each returned value to the matching child binding.
        /// </summary>
        public override void ApplyToSource() { }

        public override void Detach()
        {
            foreach (var p in parts)
                p.observer.Detach();
        }
    }

    /// <summary>Follows a property path from a root object, listening to every object on the way.</summary>
    sealed class PathObserver
    {
        internal readonly struct Part
        {
            public Part(string name, string index) { Name = name; Index = index; }
            public string Name { get; }
            public string Index { get; }
            public bool IsIndexer => Index != null;
        }

        static readonly ConcurrentDictionary<(Type, string), PropertyInfo> propertyCache = new ConcurrentDictionary<(Type, string), PropertyInfo>();
        static readonly ConcurrentDictionary<(Type, string), BindableProperty> bindablePropertyCache = new ConcurrentDictionary<(Type, string), BindableProperty>();

        readonly Part[] parts;
        readonly Action changed;
        readonly List<(INotifyPropertyChanged source, PropertyChangedEventHandler handler)> subscriptions = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object root;
        bool listen;
        int generation;

        public PathObserver(Part[] parts, Action changed)
        {
            this.parts = parts;
            this.changed = changed;
        }

        public static Part[] Parse(string path)
        {
            var result = new List<Part>();
            path = path?.Trim();
            if (string.IsNullOrEmpty(path) || path == ".")
                return result.ToArray();
            foreach (var raw in path.Split('.'))
            {
                var segment = raw.Trim();
                if (segment.Length == 0)
                    continue;
                int bracket = segment.IndexOf('[');
                if (bracket < 0)
                {
                    result.Add(new Part(segment, null));
                    continue;
                }
                if (bracket > 0)
                    result.Add(new Part(segment.Substring(0, bracket).Trim(), null));
                while (bracket >= 0)
                {
                    int close = segment.IndexOf(']', bracket);
                    result.Add(new Part(null, segment.Substring(bracket + 1, close - bracket - 1).Trim()));
                    bracket = segment.IndexOf('[', close);
                }
            }
            return result.ToArray();
        }

        public void Attach(object root, bool listen)
        {
            Detach();
            this.root = root;
            this.listen = listen;
            Subscribe();
        }

        public void Detach()
        {
            generation++;
            foreach (var (source, handler) in subscriptions)
                source.PropertyChanged -= handler;
            subscriptions.Clear();
        }

        void Subscribe()
        {
            if (!listen)
                return;
            int gen = generation;
            object current = root;
            for (int i = 0; i < parts.Length && current != null; i++)
            {
                if (current is INotifyPropertyChanged notifying)
                {
                    var part = parts[i];
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (!Matches(part, e.PropertyName))
                            return;
                        BindingExpression.OnUiThread(() =>
                        {
                            if (gen != generation)
                                return;
                            Detach();
                            Subscribe();
                            changed();
                        });
                    };
                    notifying.PropertyChanged += handler;
                    subscriptions.Add((notifying, handler));
                }
                if (!TryGet(current, parts[i], out current))
                    return;
            }
        }

        static bool Matches(Part part, string name)
        {
            if (string.IsNullOrEmpty(name))
                return true;
            if (!part.IsIndexer)
                return name == part.Name;
            return name == "Item[]" || name == "Item" || name == "Item[" + part.Index + "]" || name == part.Index;
        }

        public bool TryGetValue(out object value)
        {
            value = root;
            if (root == null)
                return false;
            foreach (var part in parts)
            {
                if (value == null || !TryGet(value, part, out value))
                {
                    value = null;
                    return false;
                }
            }
            return true;
        }

        /// <summary>The type of the last property of the path on the current source (null when the path is broken).</summary>
        public Type LeafType
        {
            get
            {
                if (parts.Length == 0 || !TryGetParent(out var parent))
                    return null;
                var last = parts[parts.Length - 1];
                if (last.IsIndexer)
                    return Indexer(parent.GetType())?.PropertyType ?? typeof(object);
                var property = PropertyOf(parent.GetType(), last.Name);
                if (property != null)
                    return property.PropertyType;
                return parent is BindableObject ? BindablePropertyOf(parent.GetType(), last.Name)?.ReturnType : null;
            }
        }

        public bool TrySetValue(object value)
        {
            if (parts.Length == 0 || !TryGetParent(out var parent))
                return false;
            var last = parts[parts.Length - 1];
            if (last.IsIndexer)
            {
                var indexer = Indexer(parent.GetType());
                if (indexer?.CanWrite != true)
                    return false;
                indexer.SetValue(parent, value, new[] { IndexValue(indexer, last.Index) });
                return true;
            }
            var property = PropertyOf(parent.GetType(), last.Name);
            if (property?.CanWrite == true && property.SetMethod.IsPublic)
            {
                property.SetValue(parent, value);
                return true;
            }
            if (parent is BindableObject bindable && BindablePropertyOf(parent.GetType(), last.Name) is BindableProperty bp)
            {
                bindable.SetValue(bp, value);
                return true;
            }
            return false;
        }

        bool TryGetParent(out object parent)
        {
            parent = root;
            for (int i = 0; i < parts.Length - 1; i++)
                if (parent == null || !TryGet(parent, parts[i], out parent))
                    return false;
            return parent != null;
        }

        static bool TryGet(object source, Part part, out object value)
        {
            value = null;
            var type = source.GetType();
            if (part.IsIndexer)
            {
                if (source is Array array)
                {
                    value = array.GetValue(int.Parse(part.Index, CultureInfo.InvariantCulture));
                    return true;
                }
                var indexer = Indexer(type);
                if (indexer == null)
                    return false;
                try
                {
                    value = indexer.GetValue(source, new[] { IndexValue(indexer, part.Index) });
                    return true;
                }
                catch (TargetInvocationException ex) when (ex.InnerException is ArgumentOutOfRangeException || ex.InnerException is KeyNotFoundException)
                {
                    return false;
                }
            }
            var property = PropertyOf(type, part.Name);
            if (property != null)
            {
                value = property.GetValue(source);
                return true;
            }
            if (source is BindableObject bindable && BindablePropertyOf(type, part.Name) is BindableProperty bp)
            {
                value = bindable.GetValue(bp);
                return true;
            }
            return false;
        }

        static PropertyInfo PropertyOf(Type type, string name) =>
            propertyCache.GetOrAdd((type, name), key =>
            {
                for (var t = key.Item1; t != null; t = t.BaseType)
                {
                    var p = t.GetProperty(key.Item2, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (p != null && p.GetIndexParameters().Length == 0)
                        return p;
                }
                return key.Item1.IsInterface ? key.Item1.GetInterfaces().Select(i => i.GetProperty(key.Item2)).FirstOrDefault(p => p != null) : null;
            });

        internal static BindableProperty BindablePropertyOf(Type type, string name) =>
            bindablePropertyCache.GetOrAdd((type, name), key =>
                key.Item1.GetField(key.Item2 + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty);

        static PropertyInfo Indexer(Type type) =>
            propertyCache.GetOrAdd((type, "[]"), key =>
            {
                var name = key.Item1.GetCustomAttribute<DefaultMemberAttribute>(true)?.MemberName ?? "Item";
                return key.Item1.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.GetIndexParameters().Length == 1)
                    .OrderBy(p => p.Name == name ? 0 : 1)
                    .ThenBy(p => p.GetIndexParameters()[0].ParameterType == typeof(int) ? 0 : 1)
                    .FirstOrDefault();
            });

        static object IndexValue(PropertyInfo indexer, string index) =>
            ValueConversion.Convert(index, indexer.GetIndexParameters()[0].ParameterType);
    }
}
