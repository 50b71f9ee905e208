/*
 * Lists MusicCast devices through a DeviceListViewModel that is set as the binding context. Device
 * discovery is started by SignalReady, a one-shot timer that calls RefreshDevices after one
 * second, when the page appears or Refresh is clicked. On its first appearance the page adds
 * welcome stickies and awaits any Lite welcome dialog before the first scan. A first-discovery
 * message from App can open a one-time introduction that may lead to SettingsPage.
 */
using MusicCastScheduler.ViewModels;
using Xamarin.Forms;

using MusicCastScheduler.Models;
using System.Collections.Generic;
using System.Linq;

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;

namespace MusicCastScheduler.Views
{
    [DesignTimeVisible(false)]
    public partial class DeviceListPage : ContentPage
    {
        /// <summary>
        /// Passed to each DevicePage, so the device page works with this page's view model.
        /// </summary>
        public DeviceListViewModel viewModel; 
                
        public DeviceListPage()
        {
            InitializeComponent();
            
            BindingContext = viewModel = new DeviceListViewModel();
            MessagingCenter.Subscribe<App, List<MusicCastDevice>>(this, App.MsgDevicesFoundFirstTime, OnDevicesFound);
        }

        //Show the device list introduction once, when devices are first found and no schedule uses a device
        private void OnDevicesFound(App app, List<MusicCastDevice> devices)
        {
            // The callback returns false, so the timer fires once; the UI work is queued on the
            // main thread.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (!App.Settings.IntroShown01 && !App.SettingsEverOpened && devices.Count > 0)
                    {
                        // Flattens the device IDs of every schedule; a count of zero means no
                        // schedule uses any device.
                        if (App.Settings.Schedules.SelectMany(s => s.DeviceIDs).Count() == 0)
                        {
                            // Set before awaiting the dialog, so a later message arriving while it
                            // is open fails the first check.
                            App.Settings.IntroShown01 = true;
                            if (await new DisplayDialogs().DisplayDeviceListIntro(this, devices.Count))
                            {
                                await Navigation.PushAsync(new SettingsPage());
                            }
                        }
                    }
                });
                return false;
            });
        }

        async void OnItemSelected(object sender, EventArgs args)
        {
            // The cast expects the tapped element to be bound to a DeviceViewModel.
            var deviceViewModel = (DeviceViewModel)((BindableObject)sender).BindingContext;            
            
            if (deviceViewModel.Item != null)
            {
                await Navigation.PushAsync(new DevicePage(deviceViewModel, this.viewModel));
            }
        }

        async void Settings_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SettingsPage());
        }

        async void Refresh_Clicked(object sender, EventArgs e)
        {
            viewModel.AddStatus("Refresh");
            // The scan is not immediate; SignalReady queues it one second later.
            SignalReady();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.VersionFunctions.Banner(this);

            // After the first appearance sets this flag, later appearances skip the welcome and go
            // straight to SignalReady.
            if (!App.DevicesEverLoaded)
            {
                App.DevicesEverLoaded = true;
                viewModel.AddSticky(null, "Welcome to " + App.VersionFunctions.ProductName + " " + App.Version, "Copyright 2020 Contoso Software");
                viewModel.AddSticky(null, "MusicCast is a Registered Trademark", " of the Yamaha Corporation. www.yamaha.com");

                //Delay so that the UI is displayed first                
                Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (App.VersionFunctions.IsLite)
                        {
                            await new DisplayDialogs().WelcomeToLite(this);
                        }
                        // Awaiting the Lite dialog first means the first scan starts only after it
                        // closes.
                        SignalReady();
                    }); 
                    return false;
                });
            }
            else
            {
                SignalReady();
            }
        }

        // do the classic MusicCast discovery scan after a delay
        private void SignalReady()
        {
            // Each call schedules its own single RefreshDevices call, so two quick calls give two
            // refreshes.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                viewModel.RefreshDevices();
                return false;
            });
        }
    }
}
