using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using SkiaSharp;
using Cydarex.Constants;
using Cydarex.Infrastructure;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Cydarex.Views.Controls;
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    /// <summary>
    /// Photo cropping.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PhotoCroppingPageViewModel : PageViewModelBase, IInitializable<PhotoCroppingPageParam>
    {
        private readonly IFileHandler _fileHandler;
        /// <summary>
        /// The base class keeps its navigation service private, so this class keeps its own
        /// reference.
        /// </summary>
        private readonly INavigationService _navigationService;
        private readonly IMessagingHub _messagingHub;
        private string _croppedImageFilename;
        private bool _saveCroppedImage;
        private string _navigationBarTitle;
        private SKBitmap _bitmapToCrop;
        private bool _isSubmitEnabled;

        /// <summary>
        /// Initializes a new instance of the <see cref="PhotoCroppingPageViewModel"/> class.
        /// </summary>
        /// <param name="orientationHandler">Orientation handler.</param>
        /// <param name="fileHandler">File handler.</param>
        /// <param name="navigationService">Navigation service.</param>
        /// <param name="messagingHub">Messaging hub.</param>
        public PhotoCroppingPageViewModel(
            IOrientationHandler orientationHandler,
            IFileHandler fileHandler,
            INavigationService navigationService,
            IMessagingHub messagingHub)
            : base(navigationService, orientationHandler)
        {
            CropCommand = new Command<PhotoCropperCanvasView>(OnCrop);
            _fileHandler = fileHandler;
            _navigationService = navigationService;
            _messagingHub = messagingHub;

            ShowNavigationBar = true;
            FriendlyErrorMessage = ErrorMessageConstants.MessageGenericRetryAgain;

            // This page is always shown in portrait, and the rotation is requested from the
            // constructor.
            NavigationBarTitle = "Crop Image";
            RotatePortait();
        }

        /// <summary>
        /// Gets the crop command.
        /// </summary>
        /// <value>The crop command.</value>
        public ICommand CropCommand { get; set; }

        /// <summary>
        /// Gets the rotate left command.
        /// </summary>
        /// <value>The rotate left command.</value>
        public ICommand RotateCommand { get; set; }

        /// <summary>
        /// Gets or sets the navigation bar title.
        /// </summary>
        /// <value>The navigation bar title.</value>
        public string NavigationBarTitle
        {
            get => _navigationBarTitle;
            set => SetProperty(ref _navigationBarTitle, value);
        }

        /// <summary>
        /// Gets or sets the bitmap to crop.
        /// </summary>
        /// <value>The bitmap to crop.</value>
        public SKBitmap BitmapToCrop
        {
            get => _bitmapToCrop;
            set => SetProperty(ref _bitmapToCrop, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether submit button is enabled.
        /// </summary>
        /// <value><c>true</c> if is submit enabled; otherwise, <c>false</c>.</value>
        public bool IsSubmitEnabled
        {
            get => _isSubmitEnabled;
            set => SetProperty(ref _isSubmitEnabled, value);
        }

        /// <inheritdoc />
        public override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);

            // Submitting is only possible while online.
            IsSubmitEnabled = isOnline;
        }

        /// <summary>
        /// Initliaze this instance with the parameters.
        /// </summary>
        /// <param name="param">Parameter.</param>
        public Task InitializeWithParam(PhotoCroppingPageParam param = null)
        {
            // A null param leaves BitmapToCrop null and turns saving off.
            BitmapToCrop = param?.BitmapToCrop;
            // The cropped image is written to disk only when a non-empty file name is supplied.
            // Otherwise it is only broadcast.
            _saveCroppedImage = !string.IsNullOrEmpty(param?.CroppedImageFilename);

            if (_saveCroppedImage)
            {
                _croppedImageFilename = param.CroppedImageFilename;
            }

            // This uses the last known network state. Before Initialize or any connectivity change
            // has run, IsNetworkOffline is false, so submit starts enabled.
            IsSubmitEnabled = !IsNetworkOffline;

            return Task.CompletedTask;
        }

        private void BroadcastPhotoCropped(SKBitmap croppedBitmap)
        {
            // Subscribers must listen on the same "PhotoCropped" key to receive the bitmap.
            _messagingHub.BroadcastMessage("PhotoCropped", croppedBitmap);
        }

        /// <summary>
        /// Process crop of the photo.
        /// </summary>
        /// <param name="cropper">Cropper.</param>
        private async void OnCrop(PhotoCropperCanvasView cropper)
        {
            var croppedBitmap = cropper?.CroppedBitmap;

            // Nothing happens when there is no cropper or no cropped result; the page stays open.
            if (croppedBitmap == null) return;

            if (_saveCroppedImage)
            {
                // The file is written before the broadcast and the pop, so listeners can read it
                // as soon as they are notified.
                await SaveCroppedBitmap(croppedBitmap);
            }

            BroadcastPhotoCropped(croppedBitmap);
            await _navigationService.PopPage(1);
        }

        private Task SaveCroppedBitmap(SKBitmap bitmap)
        {
            return _fileHandler.SaveBitmap(
                bitmap,
                _croppedImageFilename,
                SKEncodedImageFormat.Jpeg,
                Convert.ToInt32(100 / 2));
        }
    }
}
