using Xamarin.Forms;
using System.Threading.Tasks;
using System;

namespace Cydarex.Services
{
    public interface IPageFactory
    {
        /// <summary>
        /// Creates temp page
        /// </summary>
        /// <returns>temporary page</returns>
        Page GetInitialTempPage();

        /// <summary>
        /// Creates page with internal viewmodel in it
        /// </summary>
        /// <typeparam name="TPage">parameter to create page with initializing viewmodel</typeparam>
        Task<Page> GetPageWithViewModel<TPage>();

        /// <summary>
        /// Creates page with viewmodel in it
        /// </summary>
        /// <typeparam name="TParam">parameter to pass to viewmodel</typeparam>
        /// <param name="pageType">custom page type passed optional from navigation service</param>
        /// <param name="param">"parameter to pass to viewmodel"</param>
        Task<Page> GetPageWithViewModel<TParam>(System.Type pageType, TParam param = default(TParam));

        /// <summary>
        /// Forwards broadcast state change to viewmodel with router to connectivity state.
        /// </summary>
        /// <param name="isOnline"></param>
        void BroadcastInternetConnectivityStateChange(bool isOnline);
    }
}
