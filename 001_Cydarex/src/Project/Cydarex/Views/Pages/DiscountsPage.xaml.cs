/*
 * Defines a page whose list cells show discount items, each as a vertical stack of labels bound to
 * one discount item's properties. A "See more..." label in each cell sends that item to a command
 * on the page's own binding context.
 */
using System;
using System.ComponentModel;
using FFImageLoading;
using HtmlLabel.Plugin.Forms.PreCompiled;
using Cydarex.Models.ItemModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    public partial class DiscountsPage : ContentPage
    {
        public Action ScrollToTop { get; set; }

        /// <summary>
        /// Returning false leaves the back press to the platform's default handling instead of
        /// consuming it.
        /// </summary>
        protected override bool OnBackButtonPressed() => false;

        private static DataTemplate CreateDiscountItemTemplate()
        {
            // The factory runs once per created cell, so every cell gets its own label instances
            // and gesture recognizer.
            return new DataTemplate(() =>
            {
                var storeNameLabel = new Label();
                storeNameLabel.SetBinding(Label.TextProperty, nameof(DiscountItemModel.StoreName));

                var detailsLabel = new HtmlLabel.Plugin.Forms.PreCompiled.HtmlLabel();
                detailsLabel.SetBinding(Label.TextProperty, nameof(DiscountItemModel.DisplayedDetails));

                var readMoreTap = new TapGestureRecognizer();
                // The cell's own binding context is the item, so the command is taken from the
                // enclosing page's binding context instead.
                readMoreTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SeeMoreCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(DiscountsPage))));
                // The path "." passes the whole discount item as the parameter.
                readMoreTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var readMoreLabel = new Label { Text = "See more..." };
                readMoreLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(DiscountItemModel.ShowReadMore));
                readMoreLabel.GestureRecognizers.Add(readMoreTap);

                var categoryLabel = new Label();
                categoryLabel.SetBinding(Label.TextProperty, nameof(DiscountItemModel.Category));

                var headlineLabel = new Label();
                headlineLabel.SetBinding(Label.TextProperty, nameof(DiscountItemModel.Headline));

                // The children stack vertically in the order listed.
                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Children =
                        {
                            storeNameLabel,
                            detailsLabel,
                            readMoreLabel,
                            categoryLabel,
                            headlineLabel
                        }
                    }
                };
            });
        }
    }
}
