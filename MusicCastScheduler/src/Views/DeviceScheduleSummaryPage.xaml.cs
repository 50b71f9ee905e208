/*
 * Shows a device's schedule summary bound to the given view model, and pops back to the previous
 * page when Done is clicked.
 */
using MusicCastScheduler.Models;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MusicCastScheduler.Views
{
    [DesignTimeVisible(false)]
    public partial class DeviceScheduleSummaryPage : ContentPage
    {
        DeviceViewModel viewModel;

        public DeviceScheduleSummaryPage(DeviceViewModel viewModel)
        {
            InitializeComponent();
            // The XAML bindings and the field share one view model instance.
            BindingContext = this.viewModel = viewModel;
        }

        async void Done_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
