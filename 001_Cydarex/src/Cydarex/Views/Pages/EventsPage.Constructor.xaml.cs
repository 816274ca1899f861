/*
 * Builds the events page from its XAML layout.
 */
using Cydarex.ViewModels.Events;
using Xamarin.Forms;
namespace Cydarex.Views.Pages;

public partial class EventsPage : ContentPage
{
    public EventsPage()
    {
        // Creates the XAML-declared controls before anything can use them.
        InitializeComponent();
    }
}
