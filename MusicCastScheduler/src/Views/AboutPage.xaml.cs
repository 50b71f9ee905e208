/*
 * Builds the About page from its XAML and binds it to a view model that carries the app's version.
 */
using System.ComponentModel;
using MusicCastScheduler.ViewModels;
using Xamarin.Forms;

namespace MusicCastScheduler.Views
{
    [DesignTimeVisible(false)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
            BindingContext = new AboutViewModel { Version = App.Version };
        }
    }
}
