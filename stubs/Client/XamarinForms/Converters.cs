// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): TypeConverter, TypeConverterAttribute, the value converters used
// by XAML attributes and style setters (colours, thickness, grid lengths, layout options, bounds, keyboards,
// named font sizes, image sources) and the one conversion routine shared by SetValue, bindings and the XAML loader.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public abstract class TypeConverter
    {
        public virtual object ConvertFromInvariantString(string value) =>
            throw new NotSupportedException(GetType().Name + " cannot convert from a string");
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class TypeConverterAttribute : Attribute
    {
        public TypeConverterAttribute(Type type) { ConverterTypeName = type.AssemblyQualifiedName; ConverterType = type; }
        public string ConverterTypeName { get; }
        internal Type ConverterType { get; }
    }

    static class ConverterText
    {
        public static string[] Split(string value) =>
            value.Split(value.Contains(',') ? new[] { ',' } : new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                 .Select(s => s.Trim()).ToArray();

        public static double Number(string s) => double.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture);

        public static string StripPrefix(string value, string prefix) =>
            value.StartsWith(prefix + ".", StringComparison.Ordinal) ? value.Substring(prefix.Length + 1) : value;
    }

    public class ColorTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            value = value?.Trim();
            if (string.IsNullOrEmpty(value))
                throw new InvalidOperationException("Cannot convert an empty string into a Color");
            if (value.StartsWith("#", StringComparison.Ordinal))
                return Color.FromHex(value);
            // Only '#' hex values, static Color fields and System.Drawing colour names are read
            // here; Xamarin.Forms' converter also reads rgb(), rgba(), hsl() and hsla() values,
            // which this stub rejects with InvalidOperationException.
            value = ConverterText.StripPrefix(value, "Color");
            if (value.Equals("Default", StringComparison.OrdinalIgnoreCase))
                return Color.Default;
            var field = typeof(Color).GetField(value, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (field != null && field.FieldType == typeof(Color))
                return field.GetValue(null);
            var named = System.Drawing.Color.FromName(value);
            if (named.IsKnownColor)
                return (Color)named;
            throw new InvalidOperationException($"Cannot convert \"{value}\" into a Color");
        }
    }

    public class ThicknessTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var p = ConverterText.Split(value ?? "").Select(ConverterText.Number).ToArray();
            switch (p.Length)
            {
                case 1: return new Thickness(p[0]);
                case 2: return new Thickness(p[0], p[1]);
                case 4: return new Thickness(p[0], p[1], p[2], p[3]);
                default: throw new InvalidOperationException($"Cannot convert \"{value}\" into a Thickness");
            }
        }
    }

    public class CornerRadiusTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var p = ConverterText.Split(value ?? "").Select(ConverterText.Number).ToArray();
            switch (p.Length)
            {
                case 1: return new CornerRadius(p[0]);
                case 4: return new CornerRadius(p[0], p[1], p[2], p[3]);
                default: throw new InvalidOperationException($"Cannot convert \"{value}\" into a CornerRadius");
            }
        }
    }

    public class GridLengthTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            value = value?.Trim() ?? "";
            if (value.Equals("auto", StringComparison.OrdinalIgnoreCase))
                return GridLength.Auto;
            if (value == "*")
                return GridLength.Star;
            if (value.EndsWith("*", StringComparison.Ordinal))
                return new GridLength(ConverterText.Number(value.TrimEnd('*')), GridUnitType.Star);
            return new GridLength(ConverterText.Number(value));
        }
    }

    public class RowDefinitionCollectionTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var c = new RowDefinitionCollection();
            foreach (var part in value.Split(','))
                c.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString(part) });
            return c;
        }
    }

    public class ColumnDefinitionCollectionTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var c = new ColumnDefinitionCollection();
            foreach (var part in value.Split(','))
                c.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString(part) });
            return c;
        }
    }

    public class LayoutOptionsConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var name = ConverterText.StripPrefix(value?.Trim() ?? "", "LayoutOptions");
            var field = typeof(LayoutOptions).GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (field == null)
                throw new InvalidOperationException($"Cannot convert \"{value}\" into LayoutOptions");
            return field.GetValue(null);
        }
    }

    /// <summary>"x,y,width,height"; "AutoSize" stands for AbsoluteLayout.AutoSize (-1).</summary>
    public class RectangleTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            // Two numbers give AutoSize for width and height, and "AutoSize" is taken in any of
            // the four places, for this class and for BoundsTypeConverter alike; in Xamarin.Forms
            // RectangleTypeConverter takes exactly four numbers, and only BoundsTypeConverter
            // accepts two values or AutoSize, and then only for width and height.
            var p = (value ?? "").Split(',').Select(s => s.Trim())
                .Select(s => s.Equals("AutoSize", StringComparison.OrdinalIgnoreCase) ? AbsoluteLayout.AutoSize : ConverterText.Number(s)).ToArray();
            if (p.Length == 2)
                return new Rectangle(p[0], p[1], AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
            if (p.Length != 4)
                throw new InvalidOperationException($"Cannot convert \"{value}\" into a Rectangle");
            return new Rectangle(p[0], p[1], p[2], p[3]);
        }
    }

    public class BoundsTypeConverter : RectangleTypeConverter { }

    public class KeyboardTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var name = ConverterText.StripPrefix(value?.Trim() ?? "", "Keyboard");
            var prop = typeof(Keyboard).GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (prop == null)
                throw new InvalidOperationException($"Cannot convert \"{value}\" into a Keyboard");
            return prop.GetValue(null);
        }
    }

    /// <summary>Numbers, or the names of NamedSize (FontSize="Small") as plain point sizes.</summary>
    public class FontSizeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            value = value?.Trim() ?? "";
            if (double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var size))
                return size;
            if (Enum.TryParse(ConverterText.StripPrefix(value, "NamedSize"), true, out NamedSize named))
                return Device.GetNamedSize(named, typeof(Label));
            throw new InvalidOperationException($"Cannot convert \"{value}\" into a font size");
        }
    }

    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value == null)
                return null;
            return Uri.TryCreate(value, UriKind.Absolute, out var uri) && uri.Scheme != "file"
                ? ImageSource.FromUri(uri)
                : ImageSource.FromFile(value);
        }
    }

    /// <summary>The conversion of values to a property's type: instances, null, strings through type converters,
    /// enums and primitives, implicit operators (double to Thickness, string to ImageSource, ...), numbers.</summary>
    static class ValueConversion
    {
        static readonly ConcurrentDictionary<Type, TypeConverter> typeConverters = new ConcurrentDictionary<Type, TypeConverter>();
        static readonly ConcurrentDictionary<(Type, Type), MethodInfo> implicits = new ConcurrentDictionary<(Type, Type), MethodInfo>();

        public static bool TryConvert(object value, Type to, out object result, MemberInfo member = null)
        {
            result = value;
            if (to == null || to == typeof(object))
                return true;
            var underlying = Nullable.GetUnderlyingType(to);
            if (value == null)
                return !to.IsValueType || underlying != null;
            if (to.IsInstanceOfType(value))
                return true;
            var target = underlying ?? to;
            try
            {
                if (value is string text)
                {
                    var converter = ConverterOf(member) ?? ConverterOf(target);
                    if (converter != null)
                    {
                        result = converter.ConvertFromInvariantString(text);
                        return true;
                    }
                    if (target.IsEnum)
                    {
                        result = ParseEnum(target, text);
                        return true;
                    }
                    if (target == typeof(Uri))
                    {
                        result = new Uri(text, UriKind.RelativeOrAbsolute);
                        return true;
                    }
                    if (target == typeof(TimeSpan))
                    {
                        result = TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                        return true;
                    }
                    if (target == typeof(Guid))
                    {
                        result = Guid.Parse(text);
                        return true;
                    }
                }
                if (target == typeof(string))
                {
                    result = value.ToString();
                    return true;
                }
                var op = ImplicitOperator(value.GetType(), target);
                if (op != null)
                {
                    result = op.Invoke(null, new[] { value });
                    return true;
                }
                if (target.IsEnum && value.GetType().IsPrimitive)
                {
                    result = Enum.ToObject(target, value);
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target) && !target.IsEnum)
                {
                    result = System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException
                                       || ex is InvalidOperationException || ex is ArgumentException || ex is TargetInvocationException)
            {
            }
            result = value;
            return false;
        }

        public static object Convert(object value, Type to, MemberInfo member = null)
        {
            if (TryConvert(value, to, out var result, member))
                return result;
            throw new InvalidOperationException($"Cannot convert \"{value}\" ({value?.GetType().Name}) into {to.Name}");
        }

        public static object ParseEnum(Type type, string text)
        {
            text = ConverterText.StripPrefix(text.Trim(), type.Name);
            if (type.IsDefined(typeof(FlagsAttribute), false) && text.Contains(","))
                text = string.Join(",", text.Split(',').Select(s => ConverterText.StripPrefix(s.Trim(), type.Name)));
            return Enum.Parse(type, text, true);
        }

        public static TypeConverter ConverterOf(MemberInfo member)
        {
            if (member == null)
                return null;
            foreach (var attribute in member.GetCustomAttributes(true))
            {
                Type converterType = null;
                if (attribute is TypeConverterAttribute xf)
                    converterType = xf.ConverterType ?? Type.GetType(xf.ConverterTypeName);
                else if (attribute is System.ComponentModel.TypeConverterAttribute cm && !(member is Type t && t.Namespace?.StartsWith("System") == true))
                    converterType = Type.GetType(cm.ConverterTypeName);
                if (converterType == null)
                    continue;
                return typeConverters.GetOrAdd(converterType, ct =>
                {
                    var instance = Activator.CreateInstance(ct);
                    return instance as TypeConverter ?? new ComponentModelConverter((System.ComponentModel.TypeConverter)instance);
                });
            }
            return null;
        }

        static MethodInfo ImplicitOperator(Type from, Type to) =>
            implicits.GetOrAdd((from, to), key =>
            {
                bool Match(MethodInfo m) => m.Name == "op_Implicit"
                                            && m.ReturnType == key.Item2
                                            && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(key.Item1);
                for (var t = key.Item1; t != null; t = t.BaseType)
                {
                    var found = t.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(Match);
                    if (found != null)
                        return found;
                }
                return key.Item2.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(Match);
            });

        sealed class ComponentModelConverter : TypeConverter
        {
            readonly System.ComponentModel.TypeConverter inner;
            public ComponentModelConverter(System.ComponentModel.TypeConverter inner) { this.inner = inner; }
            public override object ConvertFromInvariantString(string value) => inner.ConvertFromInvariantString(value);
        }
    }
}
