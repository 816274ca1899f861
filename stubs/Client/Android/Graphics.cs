// Stand-in for Mono.Android's Android.Graphics (Bitmap, BitmapFactory), built on SkiaSharp — the library Android's
// own graphics stack uses: pictures are really decoded, scaled and encoded.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : IDisposable
    {
        SKBitmap pixels;

        internal Bitmap(SKBitmap pixels) { this.pixels = pixels; }

        SKBitmap Pixels => pixels ?? throw new InvalidOperationException("Can't use a recycled bitmap");

        public int Width => Pixels.Width;

        public int Height => Pixels.Height;

        /// <summary>The source scaled to the size (the source itself when the size is the same, as on Android).</summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (dstWidth <= 0 || dstHeight <= 0)
                throw new ArgumentException("width and height must be > 0");
            if (src.Width == dstWidth && src.Height == dstHeight)
                return src;
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
            return new Bitmap(src.Pixels.Resize(new SKImageInfo(dstWidth, dstHeight, src.Pixels.ColorType, src.Pixels.AlphaType), sampling));
        }

        /// <summary>Writes the picture to the stream in the format; quality 0-100.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var output = new SKManagedWStream(stream))
                return Pixels.Encode(output, format.Format, Math.Clamp(quality, 0, 100));
        }

        public void Recycle()
        {
            pixels?.Dispose();
            pixels = null;
        }

        public void Dispose() => Recycle();

        public sealed class CompressFormat
        {
            CompressFormat(SKEncodedImageFormat format) { Format = format; }

            internal SKEncodedImageFormat Format { get; }

            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
        }
    }

    public static class BitmapFactory
    {
        /// <summary>The decoded picture, or null when the bytes are not one (as on Android).</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            using (var bytes = SKData.CreateCopy(new ReadOnlySpan<byte>(data, offset, length)))
            using (var codec = SKCodec.Create(bytes))
            {
                var pixels = codec == null ? null : SKBitmap.Decode(codec);
                return pixels == null ? null : new Bitmap(pixels);
            }
        }
    }
}
