/*
 * Shows a video whose content comes from a VideoParam. While online, initialisation copies the
 * param's content into VideoPath and holds IsBusy through a one-second delay; offline, it only
 * toggles IsBusy.
 */
using Cydarex.Infrastructure;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using System.Threading.Tasks;

namespace Cydarex.ViewModels
{
    public class VideoPageViewModel : PageViewModelBase, IInitializable<VideoParam>
    {
        private string _videoPath;
        public VideoPageViewModel(
            IOrientationHandler orientationHandler,
            INavigationService navigationService) : base(navigationService, orientationHandler)
        {
            ShowNavigationBar = true;
            RotatePortait();
        }

        public async Task InitializeWithParam(VideoParam param = null)
        {
            IsBusy = true;
            if (!IsNetworkOffline)
            {

                VideoPath = param.VideoContent;
                // Keeps the page busy for one second after the path is set, before IsBusy is
                // cleared.
                await Task.Delay(1000);
            }
            IsBusy = false;
        }

        public override void OnConnectivityStateChanged(bool isOnline)
        {
            base.OnConnectivityStateChanged(isOnline);
            // Raises IsBusy so bindings that also depend on connectivity are re-evaluated.
            OnPropertyChanged("IsBusy");
        }

        public string VideoPath { get => _videoPath; set => base.SetProperty(ref _videoPath, value); }

    }
}
