/*
 * Provides an attached PageName property that, when set to a non-empty name on a ContentPage,
 * subscribes to the page's Appearing event. Each time the page appears, it reports that name
 * through the IMessageDataManager service resolved from App. Setting the name to null or empty
 * removes the handler, and targets that are not ContentPage are ignored.
 */
using Cydarex.Managers;
using System;
using Xamarin.Forms;

namespace Cydarex.Behaviors
{
    public static class TrackPageVisitBehavior
    {
        public static readonly BindableProperty PageNameProperty = BindableProperty.CreateAttached(
                                                                                "PageName",
                                                                                typeof(string),
                                                                                typeof(TrackPageVisitBehavior),
                                                                                string.Empty,
                                                                                propertyChanged: OnPageNameChanged);

        public static string GetPageName(BindableObject view)
        {
            return (string)view.GetValue(PageNameProperty);
        }

        public static void SetPageName(BindableObject view, string value)
        {
            view.SetValue(PageNameProperty, value);
        }

        static void OnPageNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is ContentPage control))
            {
                return;
            }

            // A non-empty string adds the handler, while null or empty removes it; any non-string
            // value also counts as empty because of the as cast.
            if (!string.IsNullOrEmpty(newValue as string))
            {
                control.Appearing += Page_Appearing;
            }
            else
            {
                control.Appearing -= Page_Appearing;
            }
        }

        static async void Page_Appearing(object sender, EventArgs e)
        {
            // The name is read when the page appears rather than when the handler is attached, so
            // a later change to another non-empty value is the one reported.
            var pageName = GetPageName((Page)sender);

            var mediaManager = App.GetService<IMessageDataManager>();

            await mediaManager.TrackPageVisitEvent(pageName);

        }
    }
}
