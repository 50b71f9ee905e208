/*
 * Edits one weekly pattern in a Xamarin.Forms page bound to the given view model. A Delete toolbar
 * item appears only for patterns that already exist, and an optional version hook may extend the
 * page. Save and Delete publish the pattern through MessagingCenter and then close the page, so
 * storing the change is left to whichever subscriber handles those messages. Execute sends only
 * this pattern to each device of the parent item and reports each result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MusicCastScheduler.Models;
using MusicCastScheduler.Services;
using MusicCastScheduler.ViewModels;
using Xamarin.Forms;
using Loft.Tools.General;

namespace MusicCastScheduler.Views
{
    [DesignTimeVisible(false)]
    public partial class WeeklyPatternPage : ContentPage
    {
        /// <summary>
        /// Subscribers must match these keys with WeeklyPatternPage as the sender type, or they
        /// never receive the pattern.
        /// </summary>
        public const string MsgAddPattern = "MsgAddPattern";
        public const string MsgSavePattern = "MsgSavePattern";
        public const string MsgDeletePattern = "MsgDeletePattern";
        private WeeklyPatternViewModel viewModel;

        public WeeklyPatternPage(WeeklyPatternViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = this.viewModel = viewModel;

            // Insert at index 0 puts Delete ahead of any toolbar items already present.
            if (!viewModel.IsNew)
            {
                var deleteItem = new ToolbarItem { Text = "Delete" };
                deleteItem.Clicked += Delete_Clicked;
                ToolbarItems.Insert(0,  deleteItem);
            }

            // When no version functions are set, the page keeps its base features.
            App.VersionFunctions?.PremiumWeeklyPatternPage(this, viewModel);
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            // A new pattern is announced as an add and an existing one as a save, so the receiver
            // can insert or update.
            if (viewModel.IsNew)
                MessagingCenter.Send(this, MsgAddPattern, viewModel.Item);
            else
                MessagingCenter.Send(this, MsgSavePattern, viewModel.Item);

            await Navigation.PopAsync();
        }

        async void Delete_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert("Delete pattern?", $"Delete this pattern: {viewModel.Text}?", "Ok", "Cancel"))
            {
                MessagingCenter.Send(this, MsgDeletePattern, viewModel.Item);
                // Cancelling the alert leaves the page open and sends nothing.
                await Navigation.PopAsync();
            }
        }

        private async void Execute_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert("Execute?", "Send this pattern now?", "Ok", "Cancel"))
            {
                var store = ServiceFactory.Current.GetMusicCastDeviceStore();
                var dispatcher = new ActionDispatchService(App.VersionFunctions.UserNotifications);

                // Devices are handled one at a time, each result alert awaited before the next
                // send.
                foreach (var deviceId in viewModel.Parent.Item.DeviceIDs)
                {
                    var cmds = await dispatcher.SendPatternsToDevice(deviceId, store, new List<WeeklyActionPattern>{ viewModel.Item }, true);
                    // A response code of 0 is shown as OK; any other code shows the device's
                    // response text. No reply list means the device was not found.
                    var resultText = cmds == null ? ActionDispatchService.DeviceUnavailable : string.Join(". ", cmds.Select(c => $"{c.Kind.ToString().ToPretty()}:{(c.ResponseCode == 0 ? "OK" : c.ResponseText)}"));
                    await DisplayAlert("Sent to " + deviceId, resultText, "Ok");
                }
            }
        }

        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Checkbox changes make the view model recompute whether the preset selector is shown.
            viewModel.UpdatePresetSelectorVisible();
        }
    }
}
