/*
 * Lets the user copy playback from one selected device to another. The direction button swaps
 * which of the view model's two selected devices is the source. The execute button passes source,
 * destination and the volume-transfer setting to a new ImmitationService and feeds its status
 * messages back to the view model.
 */
using System.ComponentModel;
using MusicCastScheduler.Models;
using MusicCastScheduler.Services;
using MusicCastScheduler.ViewModels;
using Xamarin.Forms;

namespace MusicCastScheduler.Views
{
    [DesignTimeVisible(false)]
    public partial class DeviceImmitatePage : ContentPage
    {
        private DeviceImmitateViewModel viewModel;
        /// <summary>
        /// When false, SelectedDevice1 is the source and SelectedDevice2 the destination.
        /// </summary>
        private bool reverseDirection;

        public DeviceImmitatePage(DeviceImmitateViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = this.viewModel = viewModel;
        }

        async void Done_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void Btn_Execute_Clicked(object sender, System.EventArgs e)
        {
            DeviceViewModel source = reverseDirection ? viewModel.SelectedDevice2 : viewModel.SelectedDevice1;
            DeviceViewModel dest = reverseDirection ? viewModel.SelectedDevice1 : viewModel.SelectedDevice2;

            var service = new ImmitationService();
            await service.PlaySameAs(source, dest, viewModel.TransferVolumeLevel, (s) => viewModel.AddStatus(s));
        }
        
        void Btn_Direction_Clicked(object sender, System.EventArgs e)
        {
            // The arrow text follows the flag, showing which way playback will be copied.
            reverseDirection = !reverseDirection;
            ((Button)sender).Text = reverseDirection ? "<-" : "->";
        }
    }
}
