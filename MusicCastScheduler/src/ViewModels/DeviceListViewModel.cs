/*
 * Keeps a device list screen in step with a MusicCastDeviceStore, driven by messages the store
 * sends through MessagingCenter. Items holds one row per device and Status holds progress rows.
 * Each search-status message merges the store's devices into Items and updates sticky status rows
 * keyed by fixed IDs. The finished message clears Status, merges again with sticky device rows
 * also removable, and schedules one more merge four seconds later. Changes to Items are guarded by
 * updateItemsLockObject and changes to Status by updateStatusLockObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

using Loft.Tools.General;

using MusicCastScheduler.Models;
using MusicCastScheduler.Services;

namespace MusicCastScheduler.ViewModels
{
    public class DeviceListViewModel : BaseViewModel
    {
        /// <summary>
        /// Fixed IDs for the sticky status rows, so repeated status messages update the same row
        /// instead of adding a new one each time.
        /// </summary>
        private const string entryID_DevicesFoundOnLAN = "entryID_DevicesFoundOnLAN";
        private const string entryID_SearchSecondsLeft = "entryID_SearchSecondsLeft";
        private const string entryID_NoLAN = "entryID_NoLAN";

        /// <summary>
        /// Sent with this view model as sender when RefreshDevices starts a new search request.
        /// </summary>
        public const string MsgDisplayReadyToShowDevices = nameof(MsgDisplayReadyToShowDevices);

        private bool isBusy = false;
        public bool IsBusy { get => isBusy; set => SetProperty(ref isBusy, value); }

        private int busyCounter = 0;
        public int BusyCounter { get => busyCounter; set => SetProperty(ref busyCounter, value); }

        public DateTime _lastUpdate;

        public Command LoadItemsCommand { get; set; }
        /// <summary>
        /// Reading this property also copies the store's search flag into IsBusy. Setting it to
        /// true asks for a refresh, but either value then forces IsBusy to false and raises a
        /// change notification.
        /// </summary>
        public bool IsUpdatingDevices
        {
            get
            {
                IsBusy = MusicCastDeviceStore.IsSearching;
                return MusicCastDeviceStore.IsSearching;
            }
            set
            {
                if (value)
                {
                    RefreshDevices();
                }
                IsBusy = false;
                OnPropertyChanged();
            }
        }

        public void RefreshDevices()
        {
            // While the store is still searching, the request is ignored, so a running search's
            // status rows are not wiped.
            if (!IsUpdatingDevices)
            {
                ClearStatus();
                // Sticky row with a null ID; later status updates look rows up by the fixed IDs
                // and never match it, so it stays until the next ClearStatus.
                AddStatus_Sticky(null, "Finding devices...");
                // The message is posted to the main thread, so receivers run on the UI thread even
                // if RefreshDevices was called from another one.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(()=>MessagingCenter.Send<DeviceListViewModel>(this, MsgDisplayReadyToShowDevices));
            }
        }

        public ObservableCollection<DeviceViewModel> Items { get; set; } = new ObservableCollection<DeviceViewModel>();
        public ObservableCollection<DeviceViewModel> Status { get; set; } = new ObservableCollection<DeviceViewModel>();

        #region Locking
        private object updateItemsLockObject = new object();

        private object updateStatusLockObject = new object();
        #endregion

        public DeviceListViewModel()
        {
            Title = nameof(MusicCastScheduler);
            LoadItemsCommand = new Command(RefreshDevices);
            //------------------------------------------
            MessagingCenter.Subscribe<MusicCastDeviceStore, MusicCastSearchStatus>(this,
                MusicCastDeviceStore.MsgDeviceUpdateStatus,
                Instance_DeviceUpdateStatus);

            MessagingCenter.Subscribe<MusicCastDeviceStore>(this,
                MusicCastDeviceStore.MsgDevicesUpdated,
                Instance_DevicesUpdated);
        }

        private void ObservableCollectionCallback(IEnumerable collection, object context, Action accessMethod, bool writeAccess)
        {
            // `lock` ensures that only one thread access the collection at a time
            lock (collection)
            {
                if (accessMethod == null)
                    return;

                // Immediately invokes the Action to access the collection
                accessMethod();
            }
        }

        /// <summary>
        /// Reads all devices, offline included, sorted by Text, then edits Items on the main
        /// thread. Rows whose ID is gone are removed, except sticky rows unless overruleStickiness
        /// is set; unknown devices are appended and existing rows refreshed. Example: Items {A, C},
        /// store {A, B}: C is removed, A refreshed, B appended, giving {A, B}.
        /// </summary>
        private async Task UpdateItemDisplay(MusicCastDeviceStore store, bool overruleStickiness = false)
        {
            var devices = await store.GetItemsAsync(forceRefresh: false, includeOffline: true);
            List<MusicCastDevice> devicesIncludingOffline = devices.OrderBy(d => d.Text).ToList();
            await Device.InvokeOnMainThreadAsync(() =>
            {
                lock (updateItemsLockObject)
                {

                    // Remove
                    foreach (var item in Items.ToList())
                    {
                        if ((!item.IsSticky || overruleStickiness) && !devicesIncludingOffline.Any(d => d.ID == item.ID))
                        {
                            Items.Remove(item);
                        }
                    }

                    // Add
                    foreach (MusicCastDevice device in devicesIncludingOffline)
                    {
                        DeviceViewModel item = Items.FirstOrDefault(i => i.ID == device.ID);
                        if (item == null)
                        {
                            Items.Add(DeviceViewModel.From(device));
                        }
                        else
                        {
                            item.Refresh();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Adds a sticky status row for the ID or rewrites the existing row's text in place; for
        /// example "Seconds Left: 10" becomes "Seconds Left: 9" on the same row.
        /// </summary>
        private void EnsureSetStickyStatus(string id, string text, string desc)
        {
            lock (updateStatusLockObject)
            {
                DeviceViewModel item = Status.FirstOrDefault(i => i.ID == id);
                if (item == null)
                {
                    Status.Add(new DeviceViewModel(id, text, desc) { IsSticky = true });
                }
                else
                {
                    item.Text = text;
                    item.Description = desc;
                }
            }
        }

        public async void Instance_DeviceUpdateStatus(MusicCastDeviceStore store, MusicCastSearchStatus msg)
        {
            await UpdateItemDisplay(store);
            // A negative count leaves the countdown row out, or unchanged if it already exists.
            if (msg.SecondsLeft >= 0)
            {
                EnsureSetStickyStatus(entryID_SearchSecondsLeft, $"Seconds Left: {msg.SecondsLeft}", string.Empty);
            }
            var devicesFound = msg.MusicCastDevicesFound;
            var isLocalNetwork = Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);
            EnsureSetStickyStatus(entryID_DevicesFoundOnLAN, $"MusicCast Devices Found: {devicesFound}", $"Total Devices Found: {msg.TotalDevicesFound}");
            // The warning row is only added here, never removed, so it stays until the next
            // ClearStatus even after Wi-Fi returns.
            if (!isLocalNetwork)
            {
                EnsureSetStickyStatus(entryID_NoLAN, "Warning", "No Wifi Detected");
            }
        }

        /// <summary>
        /// Runs when the store reports a finished search. Setting IsUpdatingDevices to false does
        /// not start a refresh; it only clears IsBusy and notifies the view.
        /// </summary>
        private async void Instance_DevicesUpdated(MusicCastDeviceStore store)
        {
            ClearStatus();
            await UpdateItemDisplay(store, overruleStickiness: true);
            IsBusy = false;
            IsUpdatingDevices = false;

            // update the display once more after 4 seconds
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(4), () =>
            {
                // The returned task is not awaited, so IsBusy is cleared before this merge
                // completes; returning false makes the timer fire only once.
                var ignore = UpdateItemDisplay(store, overruleStickiness: true);
                IsBusy = false;
                return false;
            });
        }

        private void ClearStatus()
        {
            lock (updateStatusLockObject)
            {
                Status.Clear();
            }
        }

        /// <summary>
        /// The row has an empty ID and is not sticky, so the next merge removes it unless a store
        /// device also has an empty ID.
        /// </summary>
        public void Add(string t, string d = null)
        {
            lock (updateItemsLockObject)
            {
                Items.Add(new DeviceViewModel("", t, d));
            }
        }

        /// <summary>
        /// Sticky rows survive normal merges but are removed by the merge that follows a finished
        /// search if their ID is not in the store.
        /// </summary>
        public void AddSticky(string id, string t, string d = null)
        {
            lock (updateItemsLockObject)
            {
                Items.Add(new DeviceViewModel(id, t, d) { IsSticky = true });
            }
        }

        public void AddStatus(string t, string d = null)
        {
            lock (updateStatusLockObject)
            {
                Status.Add(new DeviceViewModel("", t, d));
            }
        }

        /// <summary>
        /// Status rows are only ever cleared all at once, so the sticky flag does not keep them
        /// through ClearStatus.
        /// </summary>
        public void AddStatus_Sticky(string id, string t, string d = null)
        {
            lock (updateStatusLockObject)
            {
                Status.Add(new DeviceViewModel(id, t, d) { IsSticky = true });
            }
        }
    }
}
