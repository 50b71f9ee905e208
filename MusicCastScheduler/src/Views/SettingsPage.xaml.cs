/*
 * Edits a copy of the app settings and its schedules, writing them back to App.Settings and
 * persisting them only when Save is tapped. The constructor loads devices in the background,
 * builds the view model and then subscribes to schedule messages from SchedulePage. Those message
 * handlers keep the settings' Schedules list and the view model's Schedules collection in step.
 * OnAppearing polls each second until the view model exists, then runs the intro or battery checks
 * once.
 */
namespace MusicCastScheduler.Views
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Threading.Tasks;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	using MusicCastScheduler.Models;
	using MusicCastScheduler.ViewModels;

	[DesignTimeVisible(false)]
	public partial class SettingsPage : ContentPage
	{
		SettingsViewModel _viewModel = null;
		List<MusicCastDevice> _devices = null;

		public SettingsPage()
		{
			// The page edits a clone, so changes stay out of App.Settings unless Save_Clicked
			// copies them back.
			var clonedSettings = new PersistenceService().Clone(App.Settings);

			InitializeComponent();

			// Devices load off the UI thread, then the binding context is set on it; the message
			// subscriptions follow, so handlers cannot fire before _viewModel is set.
			_ = Task.Run(async () =>
			{
				var devices = await ServiceFactory.Current.GetMusicCastDeviceStore().GetItemsAsync(false, true);
				_devices = devices.ToList();

				await Device.InvokeOnMainThreadAsync(() => BindingContext = _viewModel = new SettingsViewModel(clonedSettings, _devices));

				MessagingCenter.Subscribe<SchedulePage, Schedule>(this, SchedulePage.MsgAddSchedule, OnAddSchedule);
				MessagingCenter.Subscribe<SchedulePage, Schedule>(this, SchedulePage.MsgSaveSchedule, OnSaveSchedule);
				MessagingCenter.Subscribe<SchedulePage, Schedule>(this, SchedulePage.MsgDeleteSchedule, OnDeleteSchedule);
				MessagingCenter.Subscribe<SchedulePage, Schedule>(this, SchedulePage.MsgCloneSchedule, OnCloneSchedule);
			});

			if (System.Diagnostics.Debugger.IsAttached)
			{
				var ci = new ToolbarItem { Text = "Reset" };
				ci.Clicked += Reset_Clicked;
				ToolbarItems.Insert(0, ci);
			}
		}

		async void Save_Clicked(object sender, EventArgs e)
		{
			App.VersionFunctions.Interstitial();

			// SaveSchedulesToItem runs after the edited settings become App.Settings and before
			// they are persisted, so the saved settings include the schedules.
			App.Settings = _viewModel.Item;
			_viewModel.SaveSchedulesToItem();
			new PersistenceService().SaveSettings(App.Settings);

			await new OperatingSystemChecks().CheckBatteryOptimizationSettings(this, true);
			await Navigation.PopAsync();
		}

		async void OnItemSelected(object sender, System.EventArgs args)
		{
			var schedule = (ScheduleViewModel)((View)sender).BindingContext;
			await Navigation.PushAsync(new SchedulePage(schedule));
		}

		async void AddItem_Clicked(object sender, EventArgs e)
		{
			var devices = await ServiceFactory.Current.GetMusicCastDeviceStore().GetItemsAsync(false, true);
			var allDevices = devices.ToList();
			// The default name pads the next number to two digits: with 0 schedules it is
			// "Schedule 01", with 9 it is "Schedule 10".
			var newSchedule = new Schedule("Schedule " + (_viewModel.Schedules.Count + 1).ToString().PadLeft(2, '0'));
			var vm = new ScheduleViewModel(allDevices, newSchedule, _viewModel.Item, true);
			await Navigation.PushAsync(new SchedulePage(vm));
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			App.SettingsEverOpened = true;

			// The callback returns true to poll again while the background load has not yet set
			// _viewModel, and false to stop once it has run.
			Device.StartTimer(TimeSpan.FromSeconds(1), () =>
			{
				if (_viewModel == null)
				{
					return true;
				}

				Device.BeginInvokeOnMainThread(async () =>
				{
					if (!_viewModel.Item.IntroShown02)
					{
						var numberDevices = _viewModel.Item.Schedules.SelectMany(s => s.DeviceIDs).Count();

						if (numberDevices == 0)
						{
							// The flag is set before the dialog, in both the copy and
							// App.Settings, so the intro shows once whatever the user answers.
							_viewModel.Item.IntroShown02 = App.Settings.IntroShown02 = true;
							var addDevice = await new DisplayDialogs().DisplayIntroSettingsPage(this);
							if (addDevice)
							{
								await Navigation.PushAsync(new SchedulePage(_viewModel.Schedules[0]));
							}
							// When the intro is shown, the battery check is skipped for this
							// appearance.
							return;
						}
					}

					await new OperatingSystemChecks().CheckBatteryOptimizationSettings(this, true);
				});

				return false;
			});
		}

		async void Reset_Clicked(object sender, EventArgs e)
		{
			if (await DisplayAlert("Reset?", "Reset to factory default settings?", "Ok", "Cancel"))
			{
				// Popping and pushing a fresh page makes the new page clone the default settings
				// instead of the old copy.
				App.Settings = Models.SettingsFactory.GetDefault();
				await Navigation.PopAsync();
				await Navigation.PushAsync(new SettingsPage());
			}
		}

		void OnAddSchedule(SchedulePage page, Schedule schedule)
		{
			// The message handlers run only after _viewModel is assigned, so it is set here.
			_viewModel.Schedules.Add(new ScheduleViewModel(_devices, schedule, _viewModel.Item, false));
			App.VersionFunctions.PremiumDevicesSaveSettings(this, _viewModel);
		}

		void OnSaveSchedule(SchedulePage page, Schedule schedule)
		{
			App.VersionFunctions.PremiumDevicesSaveSettings(this, _viewModel);
		}

		void OnDeleteSchedule(SchedulePage page, Schedule schedule)
		{
			_viewModel.Item.Schedules.Remove(schedule);
			// The view model is found by reference to the removed Schedule, so it is the same
			// object SchedulePage sent.
			var item = _viewModel.Schedules.FirstOrDefault(vm => vm.Item == schedule);
			_viewModel.Schedules.Remove(item);
		}

		void OnCloneSchedule(SchedulePage page, Schedule schedule)
		{
			var newSchedule = schedule.Clone();
			// The clone goes into both the settings list and the view model collection, as a new
			// schedule needs both.
			_viewModel.Item.Schedules.Add(newSchedule);
			var item = new ScheduleViewModel(_devices, newSchedule, _viewModel.Item, false);
			_viewModel.Schedules.Add(item);
		}

		void Btn_BatteryOptimization_Clicked(object sender, System.EventArgs e)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				var result = new OperatingSystemChecks().CheckBatteryOptimizationSettings(this, false);
			});
		}
	}
}
