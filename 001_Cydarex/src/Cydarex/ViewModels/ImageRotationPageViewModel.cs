/*
 * Holds a bitmap while the user turns it in 90-degree steps, then passes it on to the photo
 * cropping page. The rotate commands receive the canvas view as their parameter and forward a
 * signed angle to that canvas's own RotateCanvasCommand; the view model never changes
 * SelectedBitmap itself. InitializeWithParam supplies SelectedBitmap, which must be set before
 * Next builds the cropping parameters.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using SkiaSharp;
using Cydarex.Constants;
using System.IO;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Cydarex.Infrastructure;
using Cydarex.Infrastructure.EnvironmentConfigurations;


namespace Cydarex.ViewModels
{
    public class ImageRotationPageViewModel : PageViewModelBase, IInitializable<ImageRotationPageParam>
    {
        #region Private Fields
        readonly INavigationService _navigationService;
        private string _navigationBarTitle;
        private SKBitmap _selectedBitmap;
        #endregion
        #region Constructor
        /// <summary>
        /// Sets the page chrome and forces portrait. The rotate commands are typed to
        /// ImageRotationCanvasView, so the binding must pass that canvas as the command parameter.
        /// </summary>
        public ImageRotationPageViewModel(IOrientationHandler orientationHandler, INavigationService navigationService ) : base(navigationService, orientationHandler)
        {
            _navigationService = navigationService;
            ShowNavigationBar = true;
            NavigationBarTitle = "Rotate Image";
            FriendlyErrorMessage = ErrorMessageConstants.MessageGenericRetryAgain;
            RotatePortait();
            RotateRightCommand = new Command<Views.Controls.ImageRotationCanvasView>(OnRightRotate);
            RotateLeftCommand = new Command<Views.Controls.ImageRotationCanvasView>(OnLeftRotate);
            // Navigation is queued onto the main thread, so the command returns before the push
            // has finished.
            NextCommand = new Command(() => Device.BeginInvokeOnMainThread(async () => await NavigateToCroppingPage()));
        }

        public ICommand NextCommand { get; set; }
        public ICommand RotateRightCommand { get; set; }
        public ICommand RotateLeftCommand { get; set; }
        public string NavigationBarTitle { get => _navigationBarTitle; set { SetProperty(ref _navigationBarTitle, value); } }
        public SKBitmap SelectedBitmap { get => _selectedBitmap; set { SetProperty(ref _selectedBitmap, value); } }

        #endregion
        #region Public Methods
        public async Task InitializeWithParam(ImageRotationPageParam param = null)
        {
            // Reads from param directly, so a non-null param is required here despite the default.
            SelectedBitmap = param.SKBitmap;
        }

        private async Task NavigateToCroppingPage()
        {
            // The same fixed file name under local application data is used on every run, so each
            // crop is given the same target path.
            string filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "sb360_profile_photo.jpg");            
            PhotoCroppingPageParam param = new PhotoCroppingPageParam() {
                BitmapToCrop = SelectedBitmap,
                CroppedImageFilename = filename
            };
            await _navigationService.PushToPhotoCroppingPage(param);
        }


        /// <summary>
        /// Rotate Image to right  by 90 degree
        /// </summary>
        private void OnRightRotate(Views.Controls.ImageRotationCanvasView canvas)
        {
            float angle = 90;
            // The null-conditional call does nothing when the canvas has no rotate command
            // attached; a positive angle turns right.
            canvas.RotateCanvasCommand?.Execute(angle);
        }

        /// <summary>
        /// Rotate Image to left by 90 degree
        /// </summary>
        private void OnLeftRotate(Views.Controls.ImageRotationCanvasView canvas)
        {
            // Minus 90 mirrors the right turn, so one left plus one right returns the image to
            // where it started.
            float angle = -90;
            canvas.RotateCanvasCommand?.Execute(angle);
        }
        #endregion
    }
}
