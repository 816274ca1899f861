using System;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace Cydarex.Views.Controls
{
    /// <summary>
    /// Shows a photo with a crop rectangle of the given aspect (width to height, 1 = square), centred and as large as
    /// the photo allows; the area outside it is dimmed. <see cref="CroppedBitmap"/> is the photo inside the rectangle.
    /// </summary>
    public class PhotoCropperCanvasView : SKCanvasView
    {
        #region Fields

        private readonly SKBitmap _bitmap;
        private readonly SKRectI _cropRect;

        #endregion

        #region Constructors

        public PhotoCropperCanvasView(SKBitmap bitmap, int aspect)
        {
            _bitmap = bitmap ?? throw new ArgumentNullException(nameof(bitmap));
            _cropRect = GetCenteredCropRect(bitmap.Width, bitmap.Height, aspect);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// A new bitmap holding the part of the photo inside the crop rectangle.
        /// </summary>
        public SKBitmap CroppedBitmap
        {
            get
            {
                var croppedBitmap = new SKBitmap(_cropRect.Width, _cropRect.Height);
                using (var canvas = new SKCanvas(croppedBitmap))
                {
                    canvas.Clear();
                    canvas.DrawBitmap(_bitmap, _cropRect, new SKRect(0, 0, _cropRect.Width, _cropRect.Height));
                }
                return croppedBitmap;
            }
        }

        #endregion

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            var info = e.Info;
            var canvas = e.Surface.Canvas;
            canvas.Clear(SKColors.Black);

            // the photo, fitted into the view
            float scale = Math.Min((float)info.Width / _bitmap.Width, (float)info.Height / _bitmap.Height);
            float left = (info.Width - _bitmap.Width * scale) / 2;
            float top = (info.Height - _bitmap.Height * scale) / 2;
            var photoRect = new SKRect(left, top, left + _bitmap.Width * scale, top + _bitmap.Height * scale);
            canvas.DrawBitmap(_bitmap, photoRect);

            var cropRect = new SKRect(left + _cropRect.Left * scale, top + _cropRect.Top * scale,
                left + _cropRect.Right * scale, top + _cropRect.Bottom * scale);

            using (var outside = new SKPath { FillType = SKPathFillType.EvenOdd })
            using (var dimPaint = new SKPaint { Color = SKColors.Black.WithAlpha(0x80), Style = SKPaintStyle.Fill })
            using (var borderPaint = new SKPaint { Color = SKColors.White, Style = SKPaintStyle.Stroke, StrokeWidth = 3, IsAntialias = true })
            {
                outside.AddRect(photoRect);
                outside.AddRect(cropRect);
                canvas.DrawPath(outside, dimPaint);
                canvas.DrawRect(cropRect, borderPaint);
            }
        }

        private static SKRectI GetCenteredCropRect(int width, int height, int aspect)
        {
            if (aspect <= 0)
                return new SKRectI(0, 0, width, height);

            // the largest rectangle of that aspect that fits
            int cropWidth = Math.Min(width, height * aspect);
            int cropHeight = Math.Min(height, cropWidth / aspect);
            cropWidth = cropHeight * aspect;

            int left = (width - cropWidth) / 2;
            int top = (height - cropHeight) / 2;
            return new SKRectI(left, top, left + cropWidth, top + cropHeight);
        }
    }
}
