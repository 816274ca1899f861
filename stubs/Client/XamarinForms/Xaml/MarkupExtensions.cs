// Stand-in for Xamarin.Forms (Xamarin.Forms.Xaml): the markup extensions the app's XAML uses — Binding,
// StaticResource, DynamicResource, x:Static, x:Type, x:Reference, x:Null, TemplateBinding, OnPlatform and
// RelativeSource.
using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    /// <summary>Resource lookup through the objects being built, their parents and the application (loader service).</summary>
    internal interface IResourceFinder
    {
        bool TryFindResource(string key, out object value);
    }

    static class MarkupServices
    {
        public static IXmlLineInfo LineInfo(IServiceProvider sp) => (sp?.GetService(typeof(IXmlLineInfoProvider)) as IXmlLineInfoProvider)?.XmlLineInfo;

        public static T Get<T>(IServiceProvider sp) where T : class => sp?.GetService(typeof(T)) as T;

        /// <summary>The type of the property the extension's value goes to, when known.</summary>
        public static (Type type, MemberInfo member) TargetType(IServiceProvider sp)
        {
            var target = Get<IProvideValueTarget>(sp);
            switch (target?.TargetProperty)
            {
                case BindableProperty bp: return (bp.ReturnType, bp.Member);
                case PropertyInfo pi: return (pi.PropertyType, pi);
                default: return (null, null);
            }
        }

        public static object ConvertForTarget(object value, IServiceProvider sp)
        {
            var (type, member) = TargetType(sp);
            if (type == null || value == null)
                return value;
            return ValueConversion.Convert(value, type, member);
        }
    }

    [ContentProperty(nameof(Path))]
    public sealed class BindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = Binding.SelfPath;
        public BindingMode Mode { get; set; } = BindingMode.Default;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }
        public object Source { get; set; }
        public string UpdateSourceEventName { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider) =>
            new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source)
            {
                UpdateSourceEventName = UpdateSourceEventName,
                TargetNullValue = TargetNullValue,
                FallbackValue = FallbackValue,
            };

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty(nameof(Path))]
    public sealed class TemplateBindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = Binding.SelfPath;
        public BindingMode Mode { get; set; } = BindingMode.Default;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider) =>
            new TemplateBinding(Path, Mode, Converter, ConverterParameter, StringFormat);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty(nameof(Key))]
    public sealed class StaticResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null)
                throw new XamlParseException("you must specify a key in {StaticResource}", MarkupServices.LineInfo(serviceProvider));
            var finder = MarkupServices.Get<IResourceFinder>(serviceProvider);
            object value = null;
            bool found = finder != null ? finder.TryFindResource(Key, out value) : Application.Current?.Resources.TryGetValue(Key, out value) == true;
            if (!found)
                throw new XamlParseException($"StaticResource not found for key {Key}", MarkupServices.LineInfo(serviceProvider));
            return value;
        }
    }

    [ContentProperty(nameof(Key))]
    public sealed class DynamicResourceExtension : IMarkupExtension<DynamicResource>
    {
        public string Key { get; set; }

        public DynamicResource ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null)
                throw new XamlParseException("DynamicResource markup require a Key", MarkupServices.LineInfo(serviceProvider));
            return new DynamicResource(Key);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    /// <summary>x:Static: a static field, property, constant or enum member ("prefix:Type.Member").</summary>
    [ContentProperty(nameof(Member))]
    public sealed class StaticExtension : IMarkupExtension
    {
        public string Member { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var resolver = MarkupServices.Get<IXamlTypeResolver>(serviceProvider) ?? throw new ArgumentException("No IXamlTypeResolver in IServiceProvider");
            int dot = Member?.LastIndexOf('.') ?? -1;
            if (dot < 0)
                throw new XamlParseException("Syntax for x:Static is [Member=][prefix:]typeName.staticMemberName", MarkupServices.LineInfo(serviceProvider));
            var typeName = Member.Substring(0, dot);
            var memberName = Member.Substring(dot + 1);
            var type = resolver.Resolve(typeName, serviceProvider);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var field = type.GetField(memberName, flags);
            if (field != null)
                return field.GetValue(null);
            var property = type.GetProperty(memberName, flags);
            if (property != null)
                return property.GetValue(null);
            throw new XamlParseException($"No static member found for {Member}", MarkupServices.LineInfo(serviceProvider));
        }
    }

    [ContentProperty(nameof(TypeName))]
    public sealed class TypeExtension : IMarkupExtension<Type>
    {
        public string TypeName { get; set; }

        public Type ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(TypeName))
                throw new InvalidOperationException("TypeName isn't set.");
            var resolver = MarkupServices.Get<IXamlTypeResolver>(serviceProvider) ?? throw new ArgumentException("No IXamlTypeResolver in IServiceProvider");
            return resolver.Resolve(TypeName, serviceProvider);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty(nameof(Name))]
    public sealed class ReferenceExtension : IMarkupExtension
    {
        public string Name { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var references = MarkupServices.Get<IReferenceProvider>(serviceProvider) ?? throw new ArgumentException("No IReferenceProvider in IServiceProvider");
            return references.FindByName(Name)
                   ?? throw new XamlParseException($"Can not find the object referenced by `{Name}`", MarkupServices.LineInfo(serviceProvider));
        }
    }

    /// <summary>{OnPlatform Android=..., iOS=..., Default=...}: the Android value (else Default) for the target's type.</summary>
    public sealed class OnPlatformExtension : IMarkupExtension
    {
        public object Default { get; set; }
        public object Android { get; set; }
        public object iOS { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            object value;
            switch (Device.RuntimePlatform)
            {
                case Device.Android: value = Android ?? Default; break;
                case Device.iOS: value = iOS ?? Default; break;
                // Only the Android and iOS values are read here, so any other platform gets
                // Default. Xamarin.Forms also has UWP, macOS, Tizen, GTK and WPF values, and
                // Converter and ConverterParameter.
                default: value = Default; break;
            }
            var (type, _) = MarkupServices.TargetType(serviceProvider);
            // When no value applies, this stub gives a value-type target its type's default and
            // any other target null. Xamarin.Forms instead returns the target bindable property's
            // own default, so a property declared with default 30.0 would get 0.0 here.
            if (value == null)
                return type != null && type.IsValueType ? Activator.CreateInstance(type) : null;
            return MarkupServices.ConvertForTarget(value, serviceProvider);
        }
    }


    [ContentProperty(nameof(Mode))]
    public sealed class RelativeSourceExtension : IMarkupExtension<RelativeBindingSource>
    {
        public RelativeBindingSourceMode Mode { get; set; } = RelativeBindingSourceMode.FindAncestor;
        public Type AncestorType { get; set; }
        public int AncestorLevel { get; set; } = 1;

        public RelativeBindingSource ProvideValue(IServiceProvider serviceProvider)
        {
            if (AncestorType != null && Mode == RelativeBindingSourceMode.FindAncestor && !typeof(Element).IsAssignableFrom(AncestorType))
                Mode = RelativeBindingSourceMode.FindAncestorBindingContext;
            switch (Mode)
            {
                case RelativeBindingSourceMode.Self: return RelativeBindingSource.Self;
                case RelativeBindingSourceMode.TemplatedParent: return RelativeBindingSource.TemplatedParent;
                default: return new RelativeBindingSource(Mode, AncestorType, AncestorLevel);
            }
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
