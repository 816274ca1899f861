// Stand-in for SkiaSharp.Views.Forms: SKCanvasView, a view drawn by its PaintSurface handlers (or an OnPaintSurface
// override) on a real SkiaSharp raster surface. Nothing draws by itself here: InvalidateSurface() paints at once, on a
// surface as large as the view (its bounds, else WidthRequest/HeightRequest, else 400 x 400).
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        const int DefaultSize = 400;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>The size of the surface last painted.</summary>
        public SKSize CanvasSize { get; private set; }

        /// <summary>Paints the view now: a new surface is made and PaintSurface raised on it.</summary>
        public void InvalidateSurface()
        {
            var info = new SKImageInfo(SizeOf(Width, WidthRequest), SizeOf(Height, HeightRequest));
            using var surface = SKSurface.Create(info) ?? throw new InvalidOperationException("Cannot make a " + info.Width + " x " + info.Height + " surface");
            CanvasSize = new SKSize(info.Width, info.Height);
            OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        static int SizeOf(double laidOut, double requested) =>
            laidOut > 0 ? (int)Math.Ceiling(laidOut) : requested > 0 ? (int)Math.Ceiling(requested) : DefaultSize;
    }
}
