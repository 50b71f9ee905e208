/*
 * Holds the state of a screen that pairs two devices from the device list. Both pickers show the
 * same device descriptions, and each selected index maps back to a device view model in the list's
 * current items. The constructor makes the device passed in the second device and puts the first
 * picker on a different entry. Status messages are collected in StatusInfo for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicCastScheduler.Models;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Net.Http;

namespace MusicCastScheduler.ViewModels
{
    public class DeviceImmitateViewModel : BaseViewModel
    {
        DeviceListViewModel _deviceListViewModel;
        public DeviceViewModel ViewModelDevice { get; private set; }

        /// <summary>
        /// Read anew on every access, so names, indexes and selections follow the list's current
        /// contents rather than a snapshot.
        /// </summary>
        List<DeviceViewModel> _devices => _deviceListViewModel.Items.ToList();
        IEnumerable<string> nonEmptyDeviceNames => _devices.Select(i => i.SimpleDescription);

        public ObservableCollection<string> Device1List => new ObservableCollection<string>(nonEmptyDeviceNames);
        public ObservableCollection<string> Device2List => new ObservableCollection<string>(nonEmptyDeviceNames);

        public DeviceViewModel SelectedDevice1 => _devices.Count > SelectedDevice1Ix ? _devices[SelectedDevice1Ix] : null;
        public DeviceViewModel SelectedDevice2 => _devices.Count > SelectedDevice2Ix ? _devices[SelectedDevice2Ix] : null;

        public int SelectedDevice1Ix { get; set; }
        public int SelectedDevice2Ix { get; set; }

        public bool TransferVolumeLevel { get; set; } = true;

        public ObservableCollection<FormattedLineViewModel> StatusInfo { get; set; } = new ObservableCollection<FormattedLineViewModel>();

        public DeviceImmitateViewModel(DeviceViewModel selectedDevice, DeviceListViewModel deviceList)
        {
            _deviceListViewModel = deviceList;
            ViewModelDevice = selectedDevice;

            if (Device2List.Count > 0)
            {
                SelectedDevice2Ix = Device2List.IndexOf(selectedDevice.SimpleDescription);
            }

            if (Device1List.Count > 1)
            {
                // Keeps the two pickers apart: if the second is at index 0 the first takes 1,
                // otherwise the first takes 0.
                SelectedDevice1Ix = SelectedDevice2Ix == 0 ? 1 : 0;
            }
        }

        internal void AddStatus(string s)
        {
            StatusInfo.Add(s, FontAttributes.None);
            OnPropertyChanged(nameof(StatusInfo));
        }
    }
}
