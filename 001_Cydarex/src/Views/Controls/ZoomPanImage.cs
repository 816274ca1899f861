using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Cydarex.Views.Controls
{
    /// <summary>
    /// A cached image shown full screen that zooms in and out on a double tap; a new image starts unzoomed.
    /// </summary>
    public class ZoomPanImage : CachedImage
    {
        private const double ZoomedScale = 2;

        public ZoomPanImage()
        {
            var doubleTapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            doubleTapGestureRecognizer.Tapped += OnDoubleTapped;
            GestureRecognizers.Add(doubleTapGestureRecognizer);

            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == SourceProperty.PropertyName)
                    ResetZoom();
            };
        }

        private void OnDoubleTapped(object sender, EventArgs e)
        {
            if (Scale > 1)
            {
                ResetZoom();
            }
            else
            {
                Scale = ZoomedScale;
            }
        }

        private void ResetZoom()
        {
            Scale = 1;
            TranslationX = 0;
            TranslationY = 0;
        }
    }
}
