// Stand-in for Xamarin.FFImageLoading.Forms (FFImageLoading.Forms, FFImageLoading.Forms.Platform): CachedImage, a view
// that loads its Source in the background — a file must exist, a stream is read, a URI is fetched with HttpClient —
// and checks that the bytes are an image (SkiaSharp); then raises Success or Error, and Finish, on the UI thread.
// While loading it shows LoadingPlaceholder; its one logical child is an Image of what is shown, so the text screen
// reads "[image ...]". LoadingDelay is waited before loading, as the library does. Nothing is cached or drawn.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Cydarex.Stubs;
using SkiaSharp;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public static class CachedImageEvents
    {
        public class SuccessEventArgs : EventArgs
        {
        }

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(Exception exception) { Exception = exception; }

            public Exception Exception { get; }
        }

        public class FinishEventArgs : EventArgs
        {
        }
    }

    /// <summary>Image source strings: an http(s) address is a URI source, anything else a file.</summary>
    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            value = value.Trim();
            return Uri.TryCreate(value, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                ? ImageSource.FromUri(uri)
                : ImageSource.FromFile(value);
        }
    }

    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null,
            propertyChanged: (b, o, n) => ((CachedImage)b).Load());
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);
        public static readonly BindableProperty LoadingPlaceholderProperty = BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage), null,
            propertyChanged: (b, o, n) => { var image = (CachedImage)b; if (image.loading) image.shown.Source = (ImageSource)n; });
        public static readonly BindableProperty LoadingDelayProperty = BindableProperty.Create(nameof(LoadingDelay), typeof(int), typeof(CachedImage), 0);
        /// <summary>
        /// This value is only stored here and the picture is never resized, whereas the library
        /// downsamples the decoded image to the view's size when this is true.
        /// </summary>
        public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        static readonly HttpClient http = new HttpClient();

        readonly Image shown = new Image();
        readonly Element[] children;
        int generation;
        bool loading;

        public CachedImage()
        {
            Adopt(shown);
            children = new Element[] { shown };
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource LoadingPlaceholder { get => (ImageSource)GetValue(LoadingPlaceholderProperty); set => SetValue(LoadingPlaceholderProperty, value); }
        public int LoadingDelay { get => (int)GetValue(LoadingDelayProperty); set => SetValue(LoadingDelayProperty, value); }
        public bool DownsampleToViewSize { get => (bool)GetValue(DownsampleToViewSizeProperty); set => SetValue(DownsampleToViewSizeProperty, value); }

        public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;
        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;
        public event EventHandler<CachedImageEvents.FinishEventArgs> Finish;

        /// <summary>What the view shows: the placeholder while loading, then the source once it loaded.</summary>
        public override System.Collections.Generic.IReadOnlyList<Element> LogicalChildren => children;

        void Load()
        {
            var source = Source;
            var gen = Interlocked.Increment(ref generation);
            loading = source != null && !source.IsEmpty;
            if (!loading)
            {
                shown.Source = null;
                return;
            }
            shown.Source = LoadingPlaceholder;
            // Read the source's values here, on the thread that owns the view.
            Func<Task<byte[]>> read;
            switch (source)
            {
                case FileImageSource file:
                    var path = file.File;
                    read = () => File.Exists(path) ? File.ReadAllBytesAsync(path) : throw new FileNotFoundException("No image file " + path, path);
                    break;
                case UriImageSource uri:
                    var address = uri.Uri;
                    read = () => http.GetByteArrayAsync(address);
                    break;
                case StreamImageSource stream:
                    var open = stream.Stream;
                    read = async () =>
                    {
                        using var s = await open(CancellationToken.None) ?? throw new InvalidOperationException("The image stream is null");
                        using var copy = new MemoryStream();
                        await s.CopyToAsync(copy);
                        return copy.ToArray();
                    };
                    break;
                default:
                    read = () => throw new NotSupportedException("Cannot load a " + source.GetType().Name);
                    break;
            }
            var delay = LoadingDelay;
            Task.Run(async () =>
            {
                Exception error = null;
                try
                {
                    if (delay > 0)
                        await Task.Delay(delay);
                    var bytes = await read();
                    using var data = SKData.CreateCopy(bytes);
                    using var codec = SKCodec.Create(data);
                    if (codec == null)
                        throw new InvalidDataException("Not an image: " + source.Describe());
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                UiThread.Post(() => Loaded(gen, source, error));
            });
        }

        void Loaded(int gen, ImageSource source, Exception error)
        {
            if (gen != Volatile.Read(ref generation))
                return;
            loading = false;
            if (error == null)
            {
                shown.Source = source;
                Success?.Invoke(this, new CachedImageEvents.SuccessEventArgs());
            }
            else
            {
                shown.Source = null;
                Error?.Invoke(this, new CachedImageEvents.ErrorEventArgs(error));
            }
            Finish?.Invoke(this, new CachedImageEvents.FinishEventArgs());
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        /// <summary>Registers the Android renderer; nothing is drawn here.</summary>
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}
