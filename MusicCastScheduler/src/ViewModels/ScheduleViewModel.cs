/*
 * Edits one Schedule for a given device list and Settings. Devices holds a checkbox row per LAN
 * device plus a row for each saved device ID that is not among them, with every saved ID checked.
 * WeeklyPatterns wraps each of Item's patterns. Text and Enabled write straight through to Item,
 * and GetSelectedDeviceIDs reads the checked rows back as IDs. Both collections are registered for
 * synchronization with a callback that locks the collection itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Xamarin.Forms;

using MusicCastScheduler.Models;

using MusicCastScheduler.Tools;

namespace MusicCastScheduler.ViewModels
{
    public class ScheduleViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field used only for change notification; the stored name is Item.Name, which
        /// Text reads.
        /// </summary>
        public string _name;

        public string SelectedDevicesTitle => App.VersionFunctions.SelectedDevicesTitle;

        public bool Enabled { get => Item.Enabled; set => Item.Enabled = value; }
        public bool IsNew { get; private set; }

        public Schedule Item { get; private set; }
        public Settings Settings { get; private set; }
        public string Text { get => Item.Name; set { Item.Name = value; SetProperty(ref _name, value); } }
        public ObservableCollection<DeviceSelectionViewModel> Devices { get; private set; } = new ObservableCollection<DeviceSelectionViewModel>();
        /// <summary>
        /// Leaves out placeholder rows, whose Item is null, and devices without preset info;
        /// WeeklyPatternViewModel builds its preset list from this.
        /// </summary>
        public IEnumerable<DeviceSelectionViewModel> DevicesWithPresets => Devices.Where(d => d.Item != null && d.Item.NetUsbPresetInfo != null);
        public ObservableCollection<WeeklyPatternViewModel> WeeklyPatterns { get; private set; } = new ObservableCollection<WeeklyPatternViewModel>();
        /// <summary>
        /// Counts the model's patterns, not the WeeklyPatterns view collection.
        /// </summary>
        public string Description { get => $"Action Count:{Item.WeeklyPatterns.Count()}"; }
        public FontAttributes FontAttributes { get; set; }

        public ScheduleViewModel(List<MusicCastDevice> lanDevices, Schedule schedule, Settings settings, bool isNew)
        {
            IsNew = isNew;
            Item = schedule;
            Settings = settings;
            // Registration happens before either collection is filled.
            BindingBase.EnableCollectionSynchronization(Devices, null, ObservableCollectionCallback);
            BindingBase.EnableCollectionSynchronization(WeeklyPatterns, null, ObservableCollectionCallback);
            PopulateDevices(lanDevices, schedule);
            RepopulateWeeklyPatterns();
        }

        private void ObservableCollectionCallback(System.Collections.IEnumerable collection, object context, Action accessMethod, bool writeAccess)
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
        /// LAN devices come first, then saved IDs not found. Example: LAN {A, B} and saved IDs {B,
        /// X} give rows A, B, X, with B and X checked and X showing its ID as text. A saved ID
        /// listed twice finds its existing row and only checks it again.
        /// </summary>
        private void PopulateDevices(List<MusicCastDevice> lanDevices, Schedule schedule)
        {
            // add discovered devices
            foreach (var d in lanDevices)
            {
                Devices.Add(DeviceSelectionViewModel.From(d));
            }
            // add devices not found
            foreach (var deviceID in schedule.DeviceIDs)
            {
                var device = Devices.FirstOrDefault(d => d.ID == deviceID);
                if (device == null)
                {
                    device = new DeviceSelectionViewModel() { ID = deviceID, Text = deviceID };
                    Devices.Add(device);
                }
                device.Checked = true;
            }
        }

        /// <summary>
        /// Rebuilds the pattern rows from Item, so call it after Item.WeeklyPatterns changes; every
        /// rebuilt row is marked as not new.
        /// </summary>
        public void RepopulateWeeklyPatterns()
        {
            WeeklyPatterns.Clear();
            foreach (var pattern in Item.WeeklyPatterns)
            {
                WeeklyPatterns.Add(new WeeklyPatternViewModel(this, pattern, false));
            }
        }

        /// <summary>
        /// Checked placeholder rows are included, so saved devices that were not found stay in the
        /// schedule.
        /// </summary>
        internal List<string> GetSelectedDeviceIDs()
        {
            return Devices.Where(d => d.Checked).Select(d => d.ID).ToList();
        }
    }
}
