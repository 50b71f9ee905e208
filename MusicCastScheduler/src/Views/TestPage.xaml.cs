/*
 * Test screen that lists every distinct net radio preset name found across the stored MusicCast
 * devices each time it appears. It also has a button that throws an exception carrying an inner
 * exception.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MusicCastScheduler.Models;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Linq;

namespace MusicCastScheduler.Views
{
    [DesignTimeVisible(false)]
    public partial class TestPage : ContentPage
    {
        public ObservableCollection<string> NetRadioChannels { get; private set; } = new ObservableCollection<string>();

        public TestPage()
        {
            InitializeComponent();
            // The page binds to itself, so the XAML can bind NetRadioChannels directly.
            BindingContext = this;
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            Exception innerException = new ArgumentException("An inner exception");

            // Nothing here catches it, so it leaves the click handler with its ArgumentException
            // as InnerException.
            throw new Exception("A thrown exception", innerException);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Device.BeginInvokeOnMainThread(async () =>
            {
                // Flattens each device's preset list into its text entries and drops repeats, so a
                // preset on several devices appears once.
                var netRadioChannels = (await ServiceFactory.Current.GetMusicCastDeviceStore().
                    GetItemsAsync(false, false)).
                    Select((d) => d.NetUsbPresetInfo).
                    SelectMany(p => p.preset_info).
                    Select(p => p.text).
                    Distinct();

                // Emptied first, so each appearance lists every name once.
                NetRadioChannels.Clear();
                foreach(var channelInfo in netRadioChannels)
                {
                    NetRadioChannels.Add(channelInfo);
                }
            });
        }
    }
}
