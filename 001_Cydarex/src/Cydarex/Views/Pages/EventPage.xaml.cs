/*
 * Xamarin.Forms page whose constructor builds its XAML-declared layout.
 */
using Cydarex.ViewModels;
using Xamarin.Forms;

namespace Cydarex.Views.Pages
{
	public partial class EventPage : ContentPage
	{
		public EventPage()
		{
			// Creates the XAML controls; without it the page stays empty.
			InitializeComponent();
		}
	}
}
