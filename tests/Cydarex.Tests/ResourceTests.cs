/*
 * Checks App.GetResource and the converters that turn day statuses, event types, history text and
 * presence into colours, icon glyphs, styles and booleans. LoadApp builds an App and merges the
 * responsive dictionaries through an AppBootstrap whose six constructor arguments are null, so
 * only its dictionary loading is used. The converter tests that compare against resources call
 * LoadApp first. Convert passes a null parameter and the invariant culture to every converter.
 */
using System;
using System.Globalization;
using Cydarex.Constants;
using Cydarex.Enums;
using Cydarex.Infrastructure;
using Cydarex.Views.Converters;
using Xamarin.Forms;
using Xunit;

namespace Cydarex.Tests
{
    /// <summary>App.xaml with its merged dictionaries, App.GetResource, and the rules of the value converters.</summary>
    public class ResourceTests
    {
        static App LoadApp()
        {
            var app = new App();
            // All six dependencies are null because only the dictionary loading is exercised.
            new AppBootstrap(null, null, null, null, null, null).LoadResponsiveResourceDictionaries(app);
            return app;
        }

        static object Convert(IValueConverter converter, object value) => converter.Convert(value, typeof(object), null, CultureInfo.InvariantCulture);

        [Fact]
        public void AppResources_HoldColorsAndFonts_AndAnUnknownKeyFailsWithItsName()
        {
            // Primary4 and Back are read from a bare App, without merging the responsive
            // dictionaries.
            new App();

            Assert.Equal(Color.FromHex("#0582C3"), App.GetResource<Color>("Primary4"));
            Assert.Equal("\uf060", App.GetResource<string>("Back"));
            // Assert.Throws needs exactly System.Exception, not a subclass. The message must be
            // the resource-access format filled in with the missing key.
            var error = Assert.Throws<Exception>(() => App.GetResource<Color>("NoSuchColour"));
            Assert.Equal(string.Format(ErrorMessageConstants.MessageResourceAccessFailedFormat, "NoSuchColour"), error.Message);
        }

        [Fact]
        public void StatusConverters_ColourDaysByTheirEntryState()
        {
            LoadApp();
            var background = new IndicatorStatusToBGColorConverter();
            var text = new IndicatorStatusToTextColorConverter();

            // Background colours: Completed is Green2, HasIssue is Red2 and EmptyAmount is White.
            // Text colours are the reverse for contrast: Black on empty days and White on
            // completed ones.
            Assert.Equal(App.GetResource<Color>("Green2"), Convert(background, DayIndicatorStatus.Completed));
            Assert.Equal(App.GetResource<Color>("Red2"), Convert(background, DayIndicatorStatus.HasIssue));
            Assert.Equal(App.GetResource<Color>("White"), Convert(background, DayIndicatorStatus.EmptyAmount));
            Assert.Equal(App.GetResource<Color>("Black"), Convert(text, DayIndicatorStatus.EmptyAmount));
            Assert.Equal(App.GetResource<Color>("White"), Convert(text, DayIndicatorStatus.Completed));
            // An out-of-tolerance flag of true gives Red2 and false gives Black.
            Assert.Equal(App.GetResource<Color>("Red2"), Convert(new BoolOutOfToleranceToColorConverter(), true));
            Assert.Equal(App.GetResource<Color>("Black"), Convert(new BoolOutOfToleranceToColorConverter(), false));
        }

        [Fact]
        public void EventTypeConverters_PickTheIconOfTheTypeAndFallBackForOthers()
        {
            LoadApp();
            var icon = new EventTypeToIconConverter();

            // Known event type strings map to their icon keys. Any other text, such as
            // "SomethingNew", falls back to CalendarCirclePlus.
            Assert.Equal(App.GetResource<string>("EventParty"), Convert(icon, "EventPromotion"));
            Assert.Equal(App.GetResource<string>("School"), Convert(icon, "SchoolHoliday"));
            Assert.Equal(App.GetResource<string>("CalendarCirclePlus"), Convert(icon, "SomethingNew"));
        }

        [Fact]
        public void HistoryConverters_OfferAddForMissingAndEditOtherwise()
        {
            LoadApp();
            var action = new HistoryItemTextToActionIconLabelConverter();

            // Assert.Same requires the very Style instance held in the resources, not an equal
            // copy.
            Assert.Same(App.GetResource<Style>("AddIconFont"), Convert(action, "Missing"));
            Assert.Same(App.GetResource<Style>("EditIconFont"), Convert(action, "Completed"));
        }

        [Fact]
        public void PresenceConverters_TreatEmptyTextAndListsAsAbsent()
        {
            // No LoadApp here: these converters are checked without resources loaded.
            var visible = new NullToVisibilityConverter();

            // An empty string, an empty list and null all count as absent. A list with one item
            // counts as present.
            Assert.Equal(false, Convert(visible, ""));
            Assert.Equal(false, Convert(visible, new System.Collections.Generic.List<string>()));
            Assert.Equal(true, Convert(visible, new System.Collections.Generic.List<string> { "error" }));
            Assert.Equal(false, Convert(visible, null));
            Assert.Equal(false, Convert(new InverseBoolConverter(), true));
            // 2 May 2024 is a Thursday and gives "Thur", while Friday gives "Fri", so the
            // abbreviations are not all three letters.
            Assert.Equal("Thur", Convert(new DayOfWeekConverter(), new DateTime(2024, 5, 2)));
            Assert.Equal("Fri", Convert(new DayOfWeekConverter(), new DateTime(2024, 5, 3)));
        }

        [Fact]
        public void QuestionOptionColour_IsGreenForYesRedForNoAndPrimaryOtherwise()
        {
            LoadApp();
            var colour = new QuestionOptionColorConverter();

            // "Yes" gives green and lower-case "no" gives red, so the match on "no" ignores case.
            // Any other option gives Primary4.
            Assert.Equal(App.GetResource<Color>("Green2"), Convert(colour, "Yes"));
            Assert.Equal(App.GetResource<Color>("Red2"), Convert(colour, "no"));
            Assert.Equal(App.GetResource<Color>("Primary4"), Convert(colour, "Maybe"));
        }
    }
}
