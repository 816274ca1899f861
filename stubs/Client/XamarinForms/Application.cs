// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Application (Current, MainPage, Resources, the lifecycle entry points
// the Android stand-in calls, the modal stack), Page/TemplatedPage/ContentPage, NavigationPage and INavigation.
// Appearing/Disappearing are raised when a page becomes or stops being the visible top page; back presses go to the
// top page as on Android (a NavigationPage pops, a modal page pops itself).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Xamarin.Forms' INavigation also declares the modal calls (PushModalAsync, PopModalAsync,
    /// ModalStack) and InsertPageBefore and RemovePage; this stub declares only these four members.
    /// </summary>
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        Task<Page> PopAsync();
        Task PopToRootAsync();
        Task PushAsync(Page page);
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) { Page = page ?? throw new ArgumentNullException(nameof(page)); }
        public Page Page { get; }
    }

    public class ModalEventArgs : EventArgs
    {
        public ModalEventArgs(Page modal) { Modal = modal; }
        public Page Modal { get; }
    }

    public class Application : Element, IResourcesProvider
    {
        Page mainPage;
        ResourceDictionary resources;
        readonly List<Page> modalStack = new List<Page>();
        readonly ObservableCollection<Element> children;

        public Application()
        {
            children = new HookedCollection<Element>(Adopt, Release);
            Current = this;
        }

        public static Application Current { get; set; }

        public Page MainPage
        {
            get => mainPage;
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (mainPage == value)
                    return;
                OnPropertyChanging();
                var old = mainPage;
                bool wasVisible = modalStack.Count == 0;
                if (old != null)
                {
                    if (wasVisible)
                        old.SendDisappearing();
                    children.Remove(old);
                }
                mainPage = value;
                children.Insert(0, value);
                OnPropertyChanged();
                if (wasVisible)
                    value.SendAppearing();
            }
        }

        public ResourceDictionary Resources
        {
            get => resources ??= new ResourceDictionary();
            set
            {
                if (resources == value)
                    return;
                OnPropertyChanging();
                resources = value;
                OnPropertyChanged();
                OnAncestryChanged();
            }
        }

        bool IResourcesProvider.IsResourcesCreated => resources != null;

        public override IReadOnlyList<Element> LogicalChildren => children;

        /// <summary>The modal pages, the top one last.</summary>
        public IReadOnlyList<Page> ModalStack => modalStack.ToList();

        public event EventHandler<ModalEventArgs> ModalPopped;
        public event EventHandler<Page> PageAppearing;
        public event EventHandler<Page> PageDisappearing;

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }
        protected virtual void OnAppLinkRequestReceived(Uri uri) { }

        // Entry points for the platform (the Android stand-in's activity calls these).
        public void SendStart() => OnStart();
        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();
        public void SendOnAppLinkRequestReceived(Uri uri) => OnAppLinkRequestReceived(uri);

        internal void OnPageAppearing(Page page) => PageAppearing?.Invoke(this, page);
        internal void OnPageDisappearing(Page page) => PageDisappearing?.Invoke(this, page);

        /// <summary>The page a person sees (the top modal page, else MainPage).</summary>
        internal Page VisibleRoot => modalStack.LastOrDefault() ?? mainPage;

        internal Task<Page> PopModalAsync()
        {
            if (modalStack.Count == 0)
                throw new InvalidOperationException("PopModalAsync failed because the modal stack is empty");
            var page = modalStack[modalStack.Count - 1];
            page.SendDisappearing();
            modalStack.RemoveAt(modalStack.Count - 1);
            children.Remove(page);
            VisibleRoot?.SendAppearing();
            ModalPopped?.Invoke(this, new ModalEventArgs(page));
            return Task.FromResult(page);
        }
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);

        internal readonly ObservableCollection<Element> InternalChildren;
        bool hasAppeared;

        public Page()
        {
            InternalChildren = new HookedCollection<Element>(Adopt, Release);
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }

        public override IReadOnlyList<Element> LogicalChildren => InternalChildren;

        /// <summary>Whether the page is currently shown (between Appearing and Disappearing).</summary>
        public bool HasAppeared => hasAppeared;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }

        public void SendAppearing()
        {
            if (hasAppeared)
                return;
            hasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            (this as NavigationPage)?.CurrentPage?.SendAppearing();
            Application.Current?.OnPageAppearing(this);
        }

        public void SendDisappearing()
        {
            if (!hasAppeared)
                return;
            hasAppeared = false;
            (this as NavigationPage)?.CurrentPage?.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
            Application.Current?.OnPageDisappearing(this);
        }

        /// <summary>What Android's back button does to this page: true when the page handled it.</summary>
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        /// <summary>By default a modal page closes itself; other pages leave the press to the activity.</summary>
        protected virtual bool OnBackButtonPressed()
        {
            var application = Parent as Application;
            if (application == null || this == application.MainPage || !application.ModalStack.Contains(this))
                return false;
            if (application.ModalStack.LastOrDefault() == this)
                application.PopModalAsync();
            return true;
        }
    }

    public class TemplatedPage : Page, Element.ITemplatedOwner
    {
        public static readonly BindableProperty ControlTemplateProperty = BindableProperty.Create(nameof(ControlTemplate), typeof(ControlTemplate), typeof(TemplatedPage), null,
            propertyChanged: (b, o, n) => ((TemplatedPage)b).Host.TemplateChanged((ControlTemplate)n, (b as ContentPage)?.Content));

        TemplateHost host;
        internal TemplateHost Host => host ??= new TemplateHost(this, InternalChildren);

        public ControlTemplate ControlTemplate { get => (ControlTemplate)GetValue(ControlTemplateProperty); set => SetValue(ControlTemplateProperty, value); }

        Element ITemplatedOwner.TemplateRoot => host?.Root;
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => ((ContentPage)b).Host.ContentChanged((View)o, (View)n));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(NavigationPage), null);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);

        public NavigationPage() { }

        public NavigationPage(Page root)
        {
            if (root == null)
                throw new ArgumentNullException(nameof(root));
            InternalChildren.Add(root);
        }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);
        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);

        internal IReadOnlyList<Page> Stack => InternalChildren.Cast<Page>().ToList();
        public Page CurrentPage => (Page)InternalChildren.LastOrDefault();

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;
        public event EventHandler<NavigationEventArgs> PoppedToRoot;

        public Task PushAsync(Page page) => PushAsync(page, true);

        /// <summary>
        /// The animated flag is ignored and the returned task is already complete, whereas in
        /// Xamarin.Forms the flag goes to the platform renderer and the task finishes only when the
        /// platform's push does.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (InternalChildren.Contains(page))
                throw new InvalidOperationException("Page must not already have a parent.");
            var previous = CurrentPage;
            if (HasAppeared)
                previous?.SendDisappearing();
            InternalChildren.Add(page);
            if (HasAppeared)
                page.SendAppearing();
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        /// <summary>Animated, as Android's renderer does, the page leaves the stack once the UI work under way is done
        /// (MainActivity.OnBackPressed still finds it on top after base.OnBackPressed).</summary>
        public Task<Page> PopAsync(bool animated)
        {
            if (InternalChildren.Count <= 1)
                return Task.FromResult<Page>(null);
            var page = CurrentPage;
            if (animated && Cydarex.Stubs.UiThread.IsCurrent)
            {
                var popped = new TaskCompletionSource<Page>();
                Cydarex.Stubs.UiThread.Post(() =>
                {
                    if (page == CurrentPage)
                        PopAsync(false);
                    else
                        InternalChildren.Remove(page);
                    popped.SetResult(page);
                });
                return popped.Task;
            }
            if (HasAppeared)
                page.SendDisappearing();
            InternalChildren.Remove(page);
            if (HasAppeared)
                CurrentPage?.SendAppearing();
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return Task.FromResult(page);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);

        /// <summary>
        /// As with PushAsync, animated is ignored here and the pages are removed at once, with an
        /// already completed task returned, while Xamarin.Forms hands the flag to the renderer and
        /// completes the task after the platform's pop.
        /// </summary>
        public Task PopToRootAsync(bool animated)
        {
            if (InternalChildren.Count <= 1)
                return Task.CompletedTask;
            var top = CurrentPage;
            if (HasAppeared)
                top.SendDisappearing();
            while (InternalChildren.Count > 1)
                InternalChildren.RemoveAt(InternalChildren.Count - 1);
            if (HasAppeared)
                CurrentPage.SendAppearing();
            PoppedToRoot?.Invoke(this, new NavigationEventArgs(top));
            return Task.CompletedTask;
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true)
                return true;
            if (InternalChildren.Count > 1)
            {
                PopAsync();
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>The INavigation of an element: its NavigationPage's stack, or (as Android's platform does) the application's
    /// top stack for pages outside one; modal operations always go to the application.</summary>
    static class NavigationFinder
    {
        public static INavigation For(VisualElement element) => new NavigationImpl(element);

        sealed class NavigationImpl : INavigation
        {
            readonly VisualElement element;

            public NavigationImpl(VisualElement element) { this.element = element; }

            NavigationPage NavigationPage
            {
                get
                {
                    for (Element e = element; e != null; e = e.Parent)
                        if (e is NavigationPage nav)
                            return nav;
                    return null;
                }
            }

            static Application App => Application.Current ?? throw new InvalidOperationException("There is no Application.Current");

            bool IsInApplication()
            {
                for (Element e = element; e != null; e = e.Parent)
                    if (e is Application)
                        return true;
                return false;
            }

            NavigationPage RequireNavigationPage() => NavigationPage ??
                throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

            public IReadOnlyList<Page> NavigationStack
            {
                get
                {
                    var nav = NavigationPage;
                    if (nav != null)
                        return nav.Stack;
                    if (!IsInApplication())
                        return new List<Page>();
                    var root = App.VisibleRoot;
                    return root == null ? new List<Page>() : new List<Page> { root };
                }
            }

            public Task<Page> PopAsync() => RequireNavigationPage().PopAsync();
            public Task PopToRootAsync() => RequireNavigationPage().PopToRootAsync();
            public Task PushAsync(Page page) => RequireNavigationPage().PushAsync(page);
        }
    }
}
