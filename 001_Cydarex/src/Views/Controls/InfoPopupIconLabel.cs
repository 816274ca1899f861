using System;
using Xamarin.Forms;

namespace Cydarex.Views.Controls
{
    /// <summary>
    /// An info icon next to an input's title: a tap shows <see cref="Info"/> in the info popup. Hidden when there is no info.
    /// </summary>
    public class InfoPopupIconLabel : Label
    {
        public static readonly BindableProperty InfoProperty =
            BindableProperty.Create(nameof(Info), typeof(string), typeof(InfoPopupIconLabel), null, propertyChanged: OnInfoChanged);

        public InfoPopupIconLabel()
        {
            Text = App.GetResource<string>("Info");
            FontFamily = "FA-S";
            TextColor = App.GetResource<Color>("Primary4");
            FontSize = App.GetResource<double>("RegularFontSize");
            IsVisible = false;

            var tapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapGestureRecognizer.Tapped += OnInfoTapped;
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        public string Info
        {
            get => (string)GetValue(InfoProperty);
            set => SetValue(InfoProperty, value);
        }

        private static void OnInfoChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var infoLabel = (InfoPopupIconLabel)bindable;
            infoLabel.IsVisible = !string.IsNullOrWhiteSpace(infoLabel.Info);
        }

        private async void OnInfoTapped(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(Info) || !(Application.Current is App app))
                return;

            await app.ShowInfoPopup(Info);
        }
    }
}
