/*
 * Shows one announcement in full, with a culture-dependent title and portrait orientation set at
 * construction. The navigation parameter arrives later through InitializeWithParam, and each
 * display property reads straight from it.
 */
using System.Threading.Tasks;
using Cydarex.Infrastructure;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Xamarin.Forms;

namespace Cydarex.ViewModels
{
    public class AnnouncementDetailPageViewModel : PageViewModelBase, IInitializable<AnnouncementDetailPageParam>
    {
        private AnnouncementDetailPageParam _announcementData;
        private string _navigationBarTitle;
        
        public AnnouncementDetailPageViewModel(IOrientationHandler orientationHandler, INavigationService navigationService) : base(navigationService, orientationHandler)
        {
            // A culture name of exactly "en-GB" gives the British spelling. Any other culture, or
            // missing retailer or culture info, gives "Center News".
            NavigationBarTitle = App.RetailerInfo?.CultureInfo?.Name.Equals("en-GB") == true ? "Centre News" : "Center News";
            ShowNavigationBar = true;
            RotatePortait();
        }
        public Task InitializeWithParam(AnnouncementDetailPageParam param = null)
        {
            _announcementData = param;
            return Task.CompletedTask;
        }
        
        public string NavigationBarTitle
        {
            get => _navigationBarTitle;
            set => SetProperty(ref _navigationBarTitle, value);
        }
        /// <summary>
        /// These four properties dereference the stored parameter directly, so InitializeWithParam
        /// must have run with a non-null value before the view reads them.
        /// </summary>
        public ImageSource ImageSource => _announcementData.ImageSource;
        public string ElapsedTimeText => _announcementData.ElapsedTimeText;
        public string PostText => _announcementData.PostText;
        public string PostDateText => _announcementData.PostDateText;
    }
}
