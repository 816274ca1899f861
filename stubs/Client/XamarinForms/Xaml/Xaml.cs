// Stand-in for Xamarin.Forms (Xamarin.Forms.Xaml): the attributes the code-behind carries, XamlParseException,
// LoadFromXaml (the entry the generated InitializeComponent calls), and the markup-extension plumbing
// (IMarkupExtension, IProvideValueTarget, IXamlTypeResolver, IReferenceProvider, ...).
using System;
using System.Reflection;
using System.Xml;

namespace Xamarin.Forms.Xaml
{
    [Flags]
    public enum XamlCompilationOptions { Compile = 1 << 1 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class RuntimeNamePropertyAttribute : Attribute
    {
        public RuntimeNamePropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }

        public XamlParseException(string message, Exception innerException) : base(message, innerException) { }

        public XamlParseException(string message, IXmlLineInfo xmlInfo, Exception innerException = null)
            : base(FormatMessage(message, xmlInfo), innerException)
        {
            XmlInfo = xmlInfo;
            UnformattedMessage = message;
        }

        public IXmlLineInfo XmlInfo { get; }
        public string UnformattedMessage { get; }

        static string FormatMessage(string message, IXmlLineInfo info) =>
            info != null && info.HasLineInfo() ? $"Position {info.LineNumber}:{info.LinePosition}. {message}" : message;
    }

    public static class Extensions
    {
        /// <summary>Builds the object tree of the embedded resource "{callingType.FullName}.xaml" onto view.</summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, callingType);
            return view;
        }
    }

    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    /// <summary>
    /// In Xamarin.Forms this interface declares a typed ProvideValue that returns T, but here it
    /// adds no member, so an implementation only needs the untyped one.
    /// </summary>
    public interface IMarkupExtension<out T> : IMarkupExtension
    {
    }

    public interface IValueProvider
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IProvideValueTarget
    {
        /// <summary>
        /// Xamarin.Forms' IProvideValueTarget also has TargetObject, but this stub exposes only
        /// TargetProperty.
        /// </summary>
        object TargetProperty { get; }
    }

    public interface IRootObjectProvider
    {
    }

    public interface IXamlTypeResolver
    {
        Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null);
    }

    public interface IReferenceProvider
    {
        object FindByName(string name);
    }

    public interface IXmlLineInfoProvider
    {
        IXmlLineInfo XmlLineInfo { get; }
    }
}

namespace Xamarin.Forms
{
    /// <summary>Maps an XML namespace (http://...) to a CLR namespace for the XAML loader.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XmlnsDefinitionAttribute : Attribute
    {
        /// <summary>
        /// Xamarin.Forms sets XmlNamespace and ClrNamespace from its two constructor arguments, but
        /// this stub has no such constructor, so both stay null.
        /// </summary>
        public string XmlNamespace { get; }
        public string ClrNamespace { get; }
        public string AssemblyName { get; set; }
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>What {DynamicResource key} provides: the loader makes the property follow the key.</summary>
    public class DynamicResource
    {
        public DynamicResource(string key) { Key = key; }
        public string Key { get; }
    }
}
