/*
 * Hosts a photo cropper: the page binds its Bitmap to the view model's BitmapToCrop, and each
 * non-null bitmap that arrives is wrapped in a new PhotoCropperCanvasView placed in gridHost.
 * CropperCanvasView exposes that control as a two-way bindable property, and CroppedBitmap is a
 * two-way property with no logic here.
 */
using Cydarex.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using Cydarex.ViewModels;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoCroppingPage : ContentPage
    {
        public PhotoCroppingPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent so gridHost exists by the time a bound bitmap
            // triggers OnBitmapChanged.
            SetBitmapBinding();
        }

        public static readonly BindableProperty CropperCanvasViewProperty =
            BindableProperty.Create("CropperCanvasView", typeof(PhotoCropperCanvasView),
                typeof(PhotoCroppingPage), null, BindingMode.TwoWay, null, null, null, null);

        public PhotoCropperCanvasView CropperCanvasView
        {
            get => (PhotoCropperCanvasView)GetValue(CropperCanvasViewProperty);
            set => SetValue(CropperCanvasViewProperty, value);
        }

        private void SetBitmapBinding()
        {
            // The binding gives only a path, so its value comes from whatever BindingContext the
            // page is given.
            this.SetBinding(BitmapProperty, nameof(PhotoCroppingPageViewModel.BitmapToCrop));
        }

        static void OnBitmapChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PhotoCroppingPage page = (PhotoCroppingPage)bindable;

            // A null bitmap leaves the existing cropper in place.
            if (page.Bitmap != null)
            {
                page.CropperCanvasView = new PhotoCropperCanvasView(page.Bitmap, 1);
                // Clearing first leaves the grid holding only the new cropper.
                page.gridHost.Children.Clear();
                page.gridHost.Children.Add(page.CropperCanvasView);
            }
        }

        public static readonly BindableProperty BitmapProperty =
            BindableProperty.Create("Bitmap", typeof(SKBitmap), typeof(PhotoCroppingPage),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnBitmapChanged);

        public static readonly BindableProperty CroppedBitmapProperty =
            BindableProperty.Create("CroppedBitmap", typeof(SKBitmap), typeof(PhotoCroppingPage),
            defaultBindingMode: BindingMode.TwoWay);

        public SKBitmap Bitmap
        {
            get => (SKBitmap)GetValue(BitmapProperty);
            set => SetValue(BitmapProperty, value);
        }

        public SKBitmap CroppedBitmap
        {
            get => (SKBitmap)GetValue(CroppedBitmapProperty);
            set => SetValue(CroppedBitmapProperty, value);
        }
    }
}
