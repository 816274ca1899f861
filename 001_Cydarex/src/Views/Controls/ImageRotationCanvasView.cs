/*
 * Draws a photo scaled to fit and rotates it on request. The rotate command turns its parameter
 * into a float angle, and rotation builds a new bitmap sized to the turned photo, which replaces
 * Bitmap. Bitmap's change callback invalidates the surface, so the paint handler redraws the photo
 * centred on white.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Cydarex.Views.Controls
{
    /// <summary>
    /// Shows a photo fitted into the view. <see cref="RotateCanvasCommand"/>, executed with an angle in degrees
    /// (e.g. 90 or -90), replaces <see cref="Bitmap"/> with the photo rotated by that angle; bind Bitmap two-way to read it back.
    /// </summary>
    public class ImageRotationCanvasView : SKCanvasView
    {
        #region Bindable properties

        /// <summary>
        /// Two-way by default, so a view model bound to Bitmap gets each rotated bitmap back
        /// without setting a mode in the binding.
        /// </summary>
        public static readonly BindableProperty BitmapProperty =
            BindableProperty.Create(nameof(Bitmap), typeof(SKBitmap), typeof(ImageRotationCanvasView), null, BindingMode.TwoWay,
                propertyChanged: OnBitmapChanged);

        #endregion

        #region Constructors

        public ImageRotationCanvasView()
        {
            // The invariant culture means a string parameter such as "-90.5" must use a dot; a
            // null parameter converts to 0, which Rotate ignores.
            RotateCanvasCommand = new Command(angle => Rotate(Convert.ToSingle(angle, CultureInfo.InvariantCulture)));
        }

        #endregion

        #region Public Properties

        public SKBitmap Bitmap
        {
            get => (SKBitmap)GetValue(BitmapProperty);
            set => SetValue(BitmapProperty, value);
        }

        public ICommand RotateCanvasCommand { get; }

        #endregion

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            var info = e.Info;
            var canvas = e.Surface.Canvas;
            canvas.Clear(SKColors.White);

            var bitmap = Bitmap;
            if (bitmap == null)
                return;

            // The smaller ratio keeps the whole photo visible; for example, a 1000×500 photo in a
            // 400×400 view gives scale 0.4, a 400×200 image, left 0 and top 100.
            float scale = Math.Min((float)info.Width / bitmap.Width, (float)info.Height / bitmap.Height);
            float left = (info.Width - bitmap.Width * scale) / 2;
            float top = (info.Height - bitmap.Height * scale) / 2;
            canvas.DrawBitmap(bitmap, new SKRect(left, top, left + bitmap.Width * scale, top + bitmap.Height * scale));
        }

        private static void OnBitmapChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ImageRotationCanvasView)bindable).InvalidateSurface();
        }

        private void Rotate(float angle)
        {
            var bitmap = Bitmap;
            if (bitmap == null || angle % 360 == 0)
                return;

            Bitmap = RotateBitmap(bitmap, angle);
        }

        private static SKBitmap RotateBitmap(SKBitmap bitmap, float angle)
        {
            double radians = angle * Math.PI / 180;
            double sine = Math.Abs(Math.Sin(radians));
            double cosine = Math.Abs(Math.Cos(radians));
            // This is the bounding box of the turned photo: 1000×500 at 90° becomes 500×1000, and
            // at 45°, where both factors are about 0.707, it becomes 1061×1061.
            int width = (int)Math.Round(cosine * bitmap.Width + sine * bitmap.Height);
            int height = (int)Math.Round(sine * bitmap.Width + cosine * bitmap.Height);

            var rotatedBitmap = new SKBitmap(new SKImageInfo(width, height, bitmap.ColorType, bitmap.AlphaType));
            using (var canvas = new SKCanvas(rotatedBitmap))
            {
                canvas.Clear();
                // The origin moves to the new centre and the canvas rotates about it, then shifts
                // back by half the source size, so the photo's centre lands on the new bitmap's
                // centre.
                canvas.Translate(width / 2f, height / 2f);
                canvas.RotateDegrees(angle);
                canvas.Translate(-bitmap.Width / 2f, -bitmap.Height / 2f);
                canvas.DrawBitmap(bitmap, 0, 0);
            }
            return rotatedBitmap;
        }
    }
}
