/*
 * Shows one device's view model on a Xamarin.Forms page, with buttons that push diagnose, info,
 * schedule-summary and imitate pages, and a Done button that pops this page. Before the imitate
 * page opens, the device store is refreshed. If the device had no NetUsbPlayInfo, view models are
 * rebuilt from the store and a fresh one is picked by ID.
 */
using System;
using System.ComponentModel;
using System.Linq;
using MusicCastScheduler.Models;
using MusicCastScheduler.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MusicCastScheduler.Views
{
    [DesignTimeVisible(false)]
    public partial class DevicePage : ContentPage
    {
		DeviceViewModel viewModel;

		DeviceListViewModel listViewModel;

		public DevicePage(DeviceViewModel viewModel, DeviceListViewModel listViewModel)
		{
			InitializeComponent();

			// The diagnose, info and summary pages get this same view model instance.
			BindingContext = this.viewModel = viewModel;

			// Kept only so it can be passed on to the imitate page.
			this.listViewModel = listViewModel;
		}

		async void Done_Clicked(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}

		async void Btn_Diagnose_Clicked( object sender, EventArgs e )
		{
			await Navigation.PushAsync( new DiagnosePage( viewModel ) );
		}

		async void Btn_DeviceInfo_Clicked( object sender, EventArgs e )
		{
			await Navigation.PushAsync( new DeviceInfoPage( viewModel ) );
		}

		async void Btn_ScheduleSummary_Clicked( object sender, EventArgs e )
		{
			await Navigation.PushAsync( new DeviceScheduleSummaryPage( viewModel ) );
		}
        async void Btn_Immmitate_Clicked(object sender, EventArgs e)
        {
            // Get Play Info.
            var vNetUsbPlayInfo = viewModel?.Item?.NetUsbPlayInfo;

			// Refresh cached items.
			var store = ServiceFactory.Current.GetMusicCastDeviceStore();
			await store.RefreshItems(true, false);

			if (vNetUsbPlayInfo == null)
			{
				// Get the most recent info since it was not previously present.
				var items = await store.GetItemsAsync(false, false);
				var vm = new DeviceListViewModel()
				{
					Items = new System.Collections.ObjectModel.ObservableCollection<DeviceViewModel>(items.Select(d => DeviceViewModel.From(d)))
				};
				// The match is by ID, so a device the store no longer lists yields null.
				var dvm = vm.Items.FirstOrDefault(v => v.ID == viewModel.ID);

				// Only the field changes; BindingContext keeps the original instance. A device the
				// store no longer lists keeps its current view model.
				viewModel = dvm ?? viewModel;
			}

			// This gets the refreshed view model if one was found.
			await Navigation.PushAsync(new DeviceImmitatePage(new DeviceImmitateViewModel(viewModel, listViewModel)));
        }
    }
}
