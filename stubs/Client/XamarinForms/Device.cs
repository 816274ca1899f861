// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Device (the platform is Android; main-thread work and timers go
// through Cydarex.Stubs.UiThread; named font sizes are plain point sizes), Command / Command<T>, OnPlatform<T> / On,
// and the Forms class whose Android Init the Android stand-in adds in its own part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cydarex.Stubs;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";

        /// <summary>"Android" (settable for tests of platform branches).</summary>
        public static string RuntimePlatform { get; set; } = Android;

        /// <summary>
        /// Always left-to-right in this stub; Xamarin.Forms reports the device's own layout
        /// direction, which is right-to-left for such languages.
        /// </summary>
        public static FlowDirection FlowDirection => FlowDirection.LeftToRight;

        public static void BeginInvokeOnMainThread(Action action) => UiThread.Post(action);

        /// <summary>Android's sizes for the named font sizes.</summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes = false)
        {
            // targetElementType and useOldSizes are ignored here; Xamarin.Forms hands both to the
            // platform, whose sizes can differ by element type.
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());
    }

    public class Command : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public Command(Action<object> execute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action execute) : this(o => execute()) { if (execute == null) throw new ArgumentNullException(nameof(execute)); }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// canExecute is never assigned, so this is always true and CanExecuteChanged is never
        /// raised; Xamarin.Forms' Command also takes a canExecute function and raises the event
        /// from ChangeCanExecute.
        /// </summary>
        public bool CanExecute(object parameter) => canExecute?.Invoke(parameter) ?? true;

        public void Execute(object parameter) => execute(parameter);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => { if (IsValidParameter(o)) execute((T)o); })
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
        }

        static bool IsValidParameter(object o)
        {
            if (o != null)
                return o is T;
            var t = typeof(T);
            return Nullable.GetUnderlyingType(t) != null || !t.IsValueType;
        }
    }

    public class ListStringTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) =>
            value?.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
    }

    [ContentProperty(nameof(Value))]
    public sealed class On
    {
        [TypeConverter(typeof(ListStringTypeConverter))]
        public IList<string> Platform { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty(nameof(Platforms))]
    public class OnPlatform<T>
    {
        bool hasDefault;
        T defaultValue;

        public IList<On> Platforms { get; } = new List<On>();

        public T Default
        {
            get => defaultValue;
            set { hasDefault = true; defaultValue = value; }
        }

        public T Android { set => Platforms.Add(new On { Platform = new[] { Device.Android }, Value = value }); }
        public T iOS { set => Platforms.Add(new On { Platform = new[] { Device.iOS }, Value = value }); }
        public T WinPhone { set => Platforms.Add(new On { Platform = new[] { "WinPhone" }, Value = value }); }

        /// <summary>The value for Device.RuntimePlatform, else Default, else default(T).</summary>
        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            foreach (var on in onPlatform.Platforms)
                if (on.Platform != null && on.Platform.Contains(Device.RuntimePlatform))
                    return (T)ValueConversion.Convert(on.Value, typeof(T));
            return onPlatform.hasDefault ? onPlatform.defaultValue : default;
        }
    }


    /// <summary>Xamarin.Forms' start-up class; the Android stand-in adds Init(Activity, Bundle) in its own part.</summary>
    public static partial class Forms
    {
        public static bool IsInitialized { get; internal set; }
    }
}
