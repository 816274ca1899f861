/*
 * Builds, in code, the element tree for a data template: a fixed-size stack holding a four-row,
 * three-column grid of coloured boxes and bound labels, with a centred footer of three more
 * labels. LoadDataTemplate assembles the tree by calling small helpers that place boxes and create
 * styled, bound labels in grid cells. Every colour and style key goes through FindResource, which
 * checks the resources of each element in parentValues first and falls back to the application's
 * resources. Within a cell the box is added before its label, because later grid children are
 * drawn on top.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Cydarex.Views.Pages
{
    public partial class FootfallSummaryPage : ContentPage
    {
        private sealed partial class dv
        {
            internal object LoadDataTemplate()
            {
                var root = new StackLayout();
                // Gives the template root its own name scope, so each instance built from the
                // template keeps its own set of names.
                NameScope.SetNameScope(root, new NameScope());
                root.VerticalOptions = LayoutOptions.FillAndExpand;
                root.HorizontalOptions = LayoutOptions.Center;
                root.HeightRequest = 450;
                root.WidthRequest = 380;

                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0)
                };
                // Star heights 100:60:60:50 split the grid height by ratio; if the grid gets all
                // 450 units, row 0 gets about 167, rows 1 and 2 about 100 each, and row 3 about
                // 83.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Star) });
                // Column 0 takes twice the share of each of the other two columns; at 380 units
                // wide that is 190, 95 and 95.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());

                AddBox(grid, 0, 0, "DarkTeal");

                // This label gets no row or column, so it sits in the default cell, row 0 and
                // column 0, on top of the dark box.
                var site = CreateLabel("Site", "ReportMediumLabel");
                SetPlatformFontSize(site);
                site.Padding = new Thickness(5);
                site.LineBreakMode = LineBreakMode.NoWrap;
                site.HorizontalOptions = LayoutOptions.CenterAndExpand;
                site.VerticalOptions = LayoutOptions.CenterAndExpand;
                grid.Children.Add(site);

                grid.Children.Add(CreateAreaLabel("Location", 0));

                AddBox(grid, 0, 1, "MediumTeal");
                AddBox(grid, 0, 2, "LightTeal");

                AddBox(grid, 1, 0, "MediumTeal");
                grid.Children.Add(CreateAreaLabel("Region", 1));
                AddBox(grid, 1, 1, "MediumTeal");
                // Benchmark values appear only in two cells, regional at row 1 column 1 and
                // national at row 2 column 2, each above the box added just before it.
                grid.Children.Add(CreateBenchmarkLabel("RegionalBenchmark", 1, 1));
                AddBox(grid, 1, 2, "LightTeal");

                AddBox(grid, 2, 0, "LightTeal");
                grid.Children.Add(CreateAreaLabel("Country", 2));
                AddBox(grid, 2, 1, "LightTeal");
                AddBox(grid, 2, 2, "LightTeal");
                grid.Children.Add(CreateBenchmarkLabel("NationalBenchmark", 2, 2));

                var footer = new StackLayout();
                // The footer fills the whole bottom row by spanning all three columns.
                Grid.SetRow(footer, 3);
                Grid.SetColumnSpan(footer, 3);
                footer.VerticalOptions = LayoutOptions.Center;
                footer.HorizontalOptions = LayoutOptions.CenterAndExpand;

                var reportLabel = CreateLabel("Label", "ReportLabel");
                reportLabel.Padding = new Thickness(0, 10, 0, 10);
                reportLabel.HorizontalOptions = LayoutOptions.Center;
                footer.Children.Add(reportLabel);

                var currentWeek = CreateLabel("CurrentWeekLabel", "ReportSubLabel");
                currentWeek.HorizontalOptions = LayoutOptions.Center;
                footer.Children.Add(currentWeek);

                var day = CreateLabel("DayLabel", "ReportSubLabel");
                day.HorizontalOptions = LayoutOptions.Center;
                footer.Children.Add(day);

                grid.Children.Add(footer);
                root.Children.Add(grid);
                return root;
            }

            private void AddBox(Grid grid, int row, int column, string colorKey)
            {
                var box = new BoxView();
                Grid.SetRow(box, row);
                Grid.SetColumn(box, column);
                box.Color = FindResource<Color>(colorKey);
                // A negative margin makes each box reach one unit past its cell on every side, so
                // neighbouring boxes overlap.
                box.Margin = new Thickness(-1);
                grid.Children.Add(box);
            }

            private Label CreateLabel(string path, string styleKey)
            {
                var label = new Label();
                // The path is resolved against the label's binding context at run time; a path the
                // context lacks leaves the text unset without throwing.
                label.SetBinding(Label.TextProperty, path);
                label.Style = FindResource<Style>(styleKey);
                return label;
            }

            private Label CreateAreaLabel(string path, int row)
            {
                var label = CreateLabel(path, "ReportSmallLabel");
                Grid.SetRow(label, row);
                label.Padding = new Thickness(5);
                label.HorizontalOptions = LayoutOptions.Start;
                label.VerticalOptions = LayoutOptions.End;
                return label;
            }

            private Label CreateBenchmarkLabel(string path, int row, int column)
            {
                var label = CreateLabel(path, "ReportMediumLabel");
                Grid.SetRow(label, row);
                Grid.SetColumn(label, column);
                SetPlatformFontSize(label);
                label.LineBreakMode = LineBreakMode.NoWrap;
                label.HorizontalOptions = LayoutOptions.FillAndExpand;
                label.VerticalOptions = LayoutOptions.CenterAndExpand;
                return label;
            }

            private static void SetPlatformFontSize(Label label)
            {
                // On any other platform the font size is left as the style sets it.
                if (Device.RuntimePlatform == Device.Android)
                    label.FontSize = 22;
                else if (Device.RuntimePlatform == Device.iOS)
                    label.FontSize = 20;
            }

            private T FindResource<T>(string key)
            {
                // Entries are checked in parentValues order, and the first element whose resources
                // hold the key wins.
                foreach (var parent in parentValues)
                {
                    // The cast throws InvalidCastException if the stored value is not of type T,
                    // for example a Style asked for as a Color.
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return (T)value;
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return (T)appValue;
                // Reached only when neither the listed elements nor the application hold the key,
                // so a missing key stops template creation instead of leaving a default colour or
                // style.
                throw new KeyNotFoundException($"Resource '{key}' not found.");
            }
        }
    }
}
