/*
 * Shows one device's details by binding the page to its DeviceViewModel, and the done button pops
 * the page off the navigation stack.
 */
using System.ComponentModel;
using MusicCastScheduler.Models;
using Xamarin.Forms;

namespace MusicCastScheduler.Views
{
    [DesignTimeVisible(false)]
    public partial class DeviceInfoPage : ContentPage
    {
        private DeviceViewModel viewModel;

        public DeviceInfoPage(DeviceViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = this.viewModel = viewModel;
        }

        async void Done_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
