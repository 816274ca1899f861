// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): the value types and enums the app and its XAML use
// (Color, Thickness, CornerRadius, GridLength, LayoutOptions, Rectangle, Size, Point, Keyboard, ...).
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    [TypeConverter(typeof(ColorTypeConverter))]
    public readonly struct Color : IEquatable<Color>
    {
        readonly bool isDefault;

        public Color(double r, double g, double b, double a)
        {
            R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a);
            isDefault = false;
        }

        Color(bool isDefault) { R = G = B = A = -1; this.isDefault = isDefault; }

        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public static Color Default => new Color(true);

        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        /// <summary>"#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB" (the '#' is optional).</summary>
        public static Color FromHex(string hex)
        {
            if (hex == null)
                throw new ArgumentNullException(nameof(hex));
            hex = hex.Trim().TrimStart('#');
            int H(int i, int n) => int.Parse(hex.Substring(i, n), NumberStyles.HexNumber, CultureInfo.InvariantCulture) * (n == 1 ? 17 : 1);
            switch (hex.Length)
            {
                case 3: return FromRgb(H(0, 1), H(1, 1), H(2, 1));
                case 4: return FromRgba(H(1, 1), H(2, 1), H(3, 1), H(0, 1));
                case 6: return FromRgb(H(0, 2), H(2, 2), H(4, 2));
                case 8: return FromRgba(H(2, 2), H(4, 2), H(6, 2), H(0, 2));
                // Xamarin.Forms returns Color.Default for a hex string of any other length instead
                // of throwing, but in this stub a malformed colour in code or XAML ends in a
                // FormatException.
                default: throw new FormatException("Not a colour: #" + hex);
            }
        }

        public string ToHex()
        {
            int C(double v) => (int)Math.Round(v * 255);
            return isDefault ? "Default" : $"#{C(A):X2}{C(R):X2}{C(G):X2}{C(B):X2}";
        }

        public static implicit operator System.Drawing.Color(Color c)
        {
            if (c.isDefault)
                return System.Drawing.Color.Empty;
            int C(double v) => (int)Math.Round(v * 255);
            return System.Drawing.Color.FromArgb(C(c.A), C(c.R), C(c.G), C(c.B));
        }

        public static implicit operator Color(System.Drawing.Color c) =>
            c.IsEmpty ? Default : FromRgba(c.R, c.G, c.B, c.A);

        public bool Equals(Color other) => isDefault == other.isDefault && R == other.R && G == other.G && B == other.B && A == other.A;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(isDefault, R, G, B, A);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        /// <summary>
        /// Xamarin.Forms formats a colour as "[Color: A=..., R=..., G=..., B=..., Hue=...,
        /// Saturation=..., Luminosity=...]", but this stub returns the ToHex form instead, so Red
        /// gives #FFFF0000 and Default gives "Default".
        /// </summary>
        public override string ToString() => ToHex();

        // The named colours the code and the XAML use (more are resolved by the converter through System.Drawing).
        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color DarkGray = FromRgb(169, 169, 169);
        public static readonly Color SteelBlue = FromRgb(70, 130, 180);
        public static readonly Color Orange = FromRgb(255, 165, 0);
    }

    [TypeConverter(typeof(ThicknessTypeConverter))]
    public struct Thickness : IEquatable<Thickness>
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public static implicit operator Thickness(Size size) => new Thickness(size.Width, size.Height);

        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public override string ToString() => FormattableString.Invariant($"{Left},{Top},{Right},{Bottom}");
    }

    [TypeConverter(typeof(CornerRadiusTypeConverter))]
    public struct CornerRadius : IEquatable<CornerRadius>
    {
        public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
        public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight)
        {
            TopLeft = topLeft; TopRight = topRight; BottomLeft = bottomLeft; BottomRight = bottomRight;
        }

        public double TopLeft { get; }
        public double TopRight { get; }
        public double BottomLeft { get; }
        public double BottomRight { get; }

        public static implicit operator CornerRadius(double uniformRadius) => new CornerRadius(uniformRadius);

        public bool Equals(CornerRadius o) => TopLeft == o.TopLeft && TopRight == o.TopRight && BottomLeft == o.BottomLeft && BottomRight == o.BottomRight;
        public override bool Equals(object obj) => obj is CornerRadius c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(TopLeft, TopRight, BottomLeft, BottomRight);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    [TypeConverter(typeof(GridLengthTypeConverter))]
    public readonly struct GridLength : IEquatable<GridLength>
    {
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);

        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type)
        {
            if (value < 0 || double.IsNaN(value))
                throw new ArgumentException("value is less than 0 or is not a number", nameof(value));
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);

        public bool Equals(GridLength o) => Value == o.Value && GridUnitType == o.GridUnitType;
        public override bool Equals(object obj) => obj is GridLength g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);
        public override string ToString() => IsAuto ? "Auto" : IsStar ? FormattableString.Invariant($"{Value}*") : FormattableString.Invariant($"{Value}");
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    [TypeConverter(typeof(LayoutOptionsConverter))]
    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }

        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public bool Equals(LayoutOptions o) => Alignment == o.Alignment && Expands == o.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions l && Equals(l);
        public override int GetHashCode() => HashCode.Combine(Alignment, Expands);
        public override string ToString() => Alignment + (Expands ? "AndExpand" : "");
    }

    [TypeConverter(typeof(RectangleTypeConverter))]
    public struct Rectangle : IEquatable<Rectangle>
    {
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Point Location => new Point(X, Y);

        public bool Equals(Rectangle o) => X == o.X && Y == o.Y && Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is Rectangle r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
        public override string ToString() => FormattableString.Invariant($"{{X={X} Y={Y} Width={Width} Height={Height}}}");
    }

    public struct Size : IEquatable<Size>
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool Equals(Size o) => Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is Size s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(Width, Height);
        public override string ToString() => FormattableString.Invariant($"{{Width={Width} Height={Height}}}");
    }

    public struct SizeRequest
    {
        public SizeRequest(Size request, Size minimum) { Request = request; Minimum = minimum; }
        public SizeRequest(Size request) : this(request, request) { }
        public Size Request { get; set; }
        public Size Minimum { get; set; }
    }

    public struct Point : IEquatable<Point>
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public bool Equals(Point o) => X == o.X && Y == o.Y;
        public override bool Equals(object obj) => obj is Point p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(X, Y);
    }

    /// <summary>
    /// Xamarin.Forms also defines CapitalizeWord (8), CapitalizeCharacter (16) and CapitalizeNone
    /// (32), while this stub has only the flags listed here.
    /// </summary>
    [Flags]
    public enum KeyboardFlags { None = 0, CapitalizeSentence = 1, Spellcheck = 2, Suggestions = 4, All = -1 }

    [TypeConverter(typeof(KeyboardTypeConverter))]
    public class Keyboard
    {
        readonly string name;
        Keyboard(string name, KeyboardFlags flags = KeyboardFlags.None) { this.name = name; Flags = flags; }

        public KeyboardFlags Flags { get; }

        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Plain { get; } = new Keyboard("Plain");
        public static Keyboard Chat { get; } = new Keyboard("Chat");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Url { get; } = new Keyboard("Url");

        public static Keyboard Create(KeyboardFlags flags) => new Keyboard("Custom", flags);

        public override string ToString() => name == "Custom" ? "Custom(" + Flags + ")" : name;
    }

    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }
    public enum TextAlignment { Start, Center, End }
    /// <summary>
    /// Xamarin.Forms also has MiddleTruncation, which this stub lacks.
    /// </summary>
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation }
    /// <summary>
    /// Xamarin.Forms also has Italic (2) here, while this stub has only Bold.
    /// </summary>
    [Flags] public enum FontAttributes { None = 0, Bold = 1 }
    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }
    /// <summary>
    /// Xamarin.Forms also has Strikethrough (2), which this stub lacks.
    /// </summary>
    [Flags] public enum TextDecorations { None = 0, Underline = 1 }
    /// <summary>
    /// Xamarin.Forms also has Lowercase and Uppercase, which this stub lacks.
    /// </summary>
    public enum TextTransform { None, Default }
    public enum StackOrientation { Vertical, Horizontal }
    /// <summary>
    /// Xamarin.Forms also has Both, which this stub lacks.
    /// </summary>
    public enum ScrollOrientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    /// <summary>
    /// Xamarin.Forms also has Fill, which stretches the image, and this stub does not.
    /// </summary>
    public enum Aspect { AspectFit, AspectFill }
    /// <summary>
    /// Xamarin.Forms also names the single flags XProportional (1), YProportional (2),
    /// WidthProportional (4), HeightProportional (8) and SizeProportional (12), but this stub keeps
    /// only None, PositionProportional and All, so XAML that names the others does not parse here.
    /// </summary>
    [Flags] public enum AbsoluteLayoutFlags { None = 0, PositionProportional = 3, All = -1 }
    public enum ReturnType { Default, Done, Go, Next, Search, Send }
    public enum EditorAutoSizeOption { Disabled, TextChanges }
    public enum SeparatorVisibility { Default, None }
    /// <summary>
    /// Xamarin.Forms also has RightToLeft (2), so this stub offers no right-to-left option.
    /// </summary>
    public enum FlowDirection { MatchParent, LeftToRight }
    public enum SelectionMode { None, Single, Multiple }
    public enum ListViewSelectionMode { None, Single }
}
