/*
 * Displays one image supplied through navigation. InitializeWithParam sets the image only when the
 * device is online, then keeps IsBusy true for one more second. When offline, the image stays
 * unset and IsBusy is cleared straight away. A connectivity change re-raises the IsBusy
 * notification.
 */
using System;
using Cydarex.Infrastructure;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    public class ImagePageViewModel : PageViewModelBase, IInitializable<ImageParam>
    {
        private ImageSource _image;

        public ImagePageViewModel(IOrientationHandler orientationHandler, INavigationService navigationService) : base(navigationService, orientationHandler)
        {
            RotatePortait();
        }

        public async Task InitializeWithParam(ImageParam param = null)
        {
            IsBusy = true;

            if (!IsNetworkOffline)
            {
                Image = param.ImageContent;

                // The fixed one-second wait after setting the image keeps the busy indicator
                // showing for that time before IsBusy is cleared.
                await Task.Delay(1000);
            }

            IsBusy = false;
        }

        public override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
            // Raises a change for IsBusy without altering its value, so bindings re-read it after
            // the base handler has run.
            OnPropertyChanged(nameof(IsBusy));
        }

        public ImageSource Image
        {
            get => _image;
            set => SetProperty(ref _image, value);
        }
    }
}
