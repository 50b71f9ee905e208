/*
 * Backs the About screen with a fixed title, a settable version string and a command that opens a
 * web page in the browser.
 */
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MusicCastScheduler.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public string Version { get; set; }

        public AboutViewModel()
        {
            Title = "About";


            OpenWebCommand = new Command(async () => await Browser.OpenAsync("https://xamarin.com"));
        }

        public ICommand OpenWebCommand { get; }
    }
}
