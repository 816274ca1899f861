/*
 * Builds Xamarin.Forms pages through the Ninject-backed service and attaches their viewmodels. A
 * page is resolved from the container, and its viewmodel type is looked up in the static
 * PageBindingsMap and resolved from the same container. The viewmodel is initialized first, and
 * for the typed overload it is also given a parameter; only then is it assigned as the page's
 * BindingContext, and the navigation bar is hidden. Separately, connectivity changes are pushed to
 * every viewmodel whose page sits on the main page's navigation stack.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Cydarex.Enums;
using Cydarex.Infrastructure;
using Cydarex.Infrastructure.IOC;
using Cydarex.ViewModels;
using Cydarex.ViewModels.Daily;
using Cydarex.ViewModels.Weekly;
using Cydarex.Views.Pages;
using Cydarex.Views.Pages.Daily;
using Cydarex.Views.Pages.Weekly;
using Xamarin.Forms;

namespace Cydarex.Services
{
    public class PageFactory : IPageFactory
    {
        /// <summary>
        /// Container wrapper that supplies both the page instances and the viewmodel instances, so
        /// their lifetimes follow its bindings.
        /// </summary>
        private readonly INinjectService _ninjectService;

        public PageFactory(INinjectService ninjectService)
        {
            _ninjectService = ninjectService;
        }

        /// <summary>
        /// This is to map pages to viewmodels where the page or VM isn't named as per the usual convention i.e. FooPage, FooPageViewModel
        /// </summary>
        public static List<PageBindingsInstanceTypeMapItem> PageBindingsMap = new List<PageBindingsInstanceTypeMapItem>()
        {
            new PageBindingsInstanceTypeMapItem(typeof(WeeklyHistoricalSalesPage), typeof(WeeklyHistoricalSalesPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(WeeklyEntryPage), typeof(WeeklyEntryPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(WeeklyMenuPage), typeof(WeeklyMenuPageViewModel), InstanceScope.Singleton),
            new PageBindingsInstanceTypeMapItem(typeof(DailyEntryPage), typeof(DailyEntryPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(DailyAmendmentEntryPage), typeof(DailyAmendmentEntryPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(DailyMissingSalesPage), typeof(DailyMissingSalesPageViewModel), InstanceScope.Singleton),
            new PageBindingsInstanceTypeMapItem(typeof(TurnoverHistoricalSalesPage), typeof(TurnoverHistoricalSalesPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(TurnoverMenuPage), typeof(TurnoverMenuPageViewModel), InstanceScope.Singleton),
            new PageBindingsInstanceTypeMapItem(typeof(LoginLauncherPage), typeof(LoginLauncherPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(TurnoverEntryPage), typeof(TurnoverEntryPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(InitErrorPage), typeof(InitErrorPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(ThanksPage), typeof(ThanksPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(SettingsPage), typeof(SettingsPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(ProfilePage), typeof(ProfilePageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(ReportsPage), typeof(ReportsPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(FootfallSummaryPage), typeof(FootfallSummaryPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(QuestionPage), typeof(QuestionPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(DocumentsLinksPage), typeof(DocumentsLinksPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(AnnouncementListPage), typeof(AnnouncementListPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(ChatPage), typeof(ChatPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(CreateChatPage), typeof(CreateChatPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(MessagePage), typeof(MessagePageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(VideoPage), typeof(VideoPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(ImagePage), typeof(ImagePageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(WebPage), typeof(WebPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(MenuHomePage), typeof(MenuHomePageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(StaffCardPage), typeof(StaffCardPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(PhotoCroppingPage), typeof(PhotoCroppingPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(EventPage), typeof(EventPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(EventsPage), typeof(EventsPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(DiscountsPage), typeof(DiscountsPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(DiscountPage), typeof(DiscountPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(ImageRotationPage), typeof(ImageRotationPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(AnnouncementDetailPage), typeof(AnnouncementDetailPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(LoginPage), typeof(LoginPageViewModel), InstanceScope.Transient),
            new PageBindingsInstanceTypeMapItem(typeof(ResetPasswordPage), typeof(ResetPasswordPageViewModel), InstanceScope.Transient),                                             
            new PageBindingsInstanceTypeMapItem(typeof(ForgotPasswordPage), typeof(ForgotPasswordPageViewModel), InstanceScope.Transient),                                             
        };

        public Page GetInitialTempPage()
        {
            // Created directly rather than through the container, and given no viewmodel or
            // navigation bar change.
            return new InitTempPage();
        }

        /// <summary>
        /// Being async void, callers cannot await completion, and the method returns to them at its
        /// first await while the handlers still run.
        /// </summary>
        public async void BroadcastInternetConnectivityStateChange(bool isOnline)
        {
            // Only the main page's pushed NavigationStack is read; pages on the modal stack are
            // not notified.
            var navigation = App.CurrentMainPage.Navigation;
            var pagesToNotify = new List<Page>();

            // Copied into a separate list so the filtering below works on a snapshot and never on
            // the live stack.
            pagesToNotify.AddRange(navigation.NavigationStack);

            // only interested in pages with PageViewModelBase
            pagesToNotify = pagesToNotify.Where(pg => pg.BindingContext is PageViewModelBase).ToList();

            var pageViewModels =
                pagesToNotify.Select(s => s.BindingContext as PageViewModelBase).ToList();

            var tasks = new List<Task>();

            // new up a task for each page that has a PageViewModelBase, then fire all tasks in one go using WhenAll to minimise waits that block on Network call return
            foreach (var vm in pageViewModels)
            {
                // Task.Run puts each handler on the thread pool, so handlers run in parallel and
                // off the UI thread. Each iteration captures its own vm.
                tasks.Add(Task.Run(() => vm.OnConnectivityStateChanged(isOnline)));
            }

            // With no pages, or none bound to a PageViewModelBase, nothing is awaited.
            if (tasks.Any())
            {
                await Task.WhenAll(tasks);
            }
        }

        // this is for pages that aren't Shell tab's or for when we are going outside of the Shell e.g. Login page / Reset password
        public async Task<Page> GetPageWithViewModel<TPage>()
        {
            // The `as` cast yields null when the container returns something that is not a Page,
            // and callers then receive null rather than an exception.
            var page = _ninjectService.Get<TPage>() as Page;
            if (page == null)
            {
                return null;
            }

            // Uses the runtime type, so a subclass of a mapped page does not match its parent's
            // entry.
            var vm = ResolveViewModel(page.GetType());
            if (vm != null)
            {
                var vmBase = vm as PageViewModelBase;
                if (vmBase != null)
                {
                    // Awaited before the BindingContext is set, so bindings first see the
                    // initialized state rather than an empty viewmodel.
                    await vmBase.Initialize();
                }

                //set bindingcontext for page and update bindings
                page.BindingContext = vm;
            }

            // Applied to every page returned here, including pages with no mapped viewmodel.
            NavigationPage.SetHasNavigationBar(page, false);

            return page;
        }

        /// <summary>
        /// Page type is chosen at runtime. When param is omitted it is default(TParam), e.g. 0 for
        /// int or null for a class, and that value is still passed on.
        /// </summary>
        public async Task<Page> GetPageWithViewModel<TParam>(Type pageType, TParam param = default(TParam))
        {
          
              var page = _ninjectService.Get(pageType) as Page;
              if (page == null)
              {
                  return null;
              }

              var vm = ResolveViewModel(page.GetType());
              if (vm != null)
              {
                  // if we have a param then the consumer should have derived the viewmodel from PageViewModelBaseParam<TParam> which also implements IInitializable<TParam>
                  var vmBase = vm as PageViewModelBase;
                  if (vmBase != null)
                  {
                      await vmBase.Initialize();
                  }

                  // Runs after the parameterless Initialize. For
                  // GetPageWithViewModel<int>(pageType, 5), InitializeWithParam(5) is called only
                  // if the viewmodel implements IInitializable<int>. A viewmodel built for another
                  // parameter type silently skips this step.
                  var initializableVM = vm as IInitializable<TParam>;
                  if (initializableVM != null)
                  {
                      await initializableVM.InitializeWithParam(param);
                  }

                //set bindingcontext for page and update bindings
                  page.BindingContext = vm;
             }

            NavigationPage.SetHasNavigationBar(page, false);

            return page;
        }

        /// <summary>
        /// Returns null when the page type is unmapped or when the resolved object does not
        /// implement INotifyPropertyChanged. Despite its name, vmType holds the instance, not a
        /// type.
        /// </summary>
        private INotifyPropertyChanged ResolveViewModel(Type pageType)
        {
            INotifyPropertyChanged vmType = null;
            var lookupItem = PageBindingsMap.FirstOrDefault(f => f.PageType == pageType);
            var mappedVmType = lookupItem?.ViewModelType;
            if (mappedVmType != null)
            {
                // Singleton or transient behaviour comes from the container, so a singleton
                // viewmodel is shared by every page that resolves it.
                var dc = _ninjectService.Get(mappedVmType);
                if (dc is INotifyPropertyChanged vm)
                {
                    vmType = vm;
                }
            }

            return vmType;
        }
    }
}
