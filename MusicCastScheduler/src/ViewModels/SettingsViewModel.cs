/*
 * Exposes a Settings object's fields as pass-through properties and wraps each of its schedules in
 * a ScheduleViewModel built on the same LAN device list. Edits to individual schedules go straight
 * into the shared Schedule objects. Adding, removing or reordering entries in Schedules reaches
 * Settings only when SaveSchedulesToItem runs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using MusicCastScheduler.Models;

namespace MusicCastScheduler.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        public Settings Item { get; private set; }
        public int MaxRetryMinutes { get => Item.MaxRetryMinutes; set => Item.MaxRetryMinutes = value; }
        public bool Enabled { get => Item.Enabled; set => Item.Enabled = value; }
        public bool KeepRunningAcrossRestarts { get => Item.KeepRunningAcrossRestarts; set => Item.KeepRunningAcrossRestarts = value; }
        public bool AskToEmailErrorToAppAuthor { get => Item.AskToEmailErrorToAppAuthor; set => Item.AskToEmailErrorToAppAuthor = value; }
        public bool NofityUserUponActions { get => Item.NofityUserUponActions; set => Item.NofityUserUponActions = value; }
        public ObservableCollection<ScheduleViewModel> Schedules { get; private set; } = new ObservableCollection<ScheduleViewModel>();

        public SettingsViewModel(Settings settings, List<MusicCastDevice> lanDevices)
        {
            Item = settings;
            foreach (var schedule in Item.Schedules)
            {
                Schedules.Add(new ScheduleViewModel(lanDevices, schedule, settings, false));
            }
        }

        /// <summary>
        /// Rebuilds Item.Schedules in view order from the wrapped Schedule objects, so a schedule
        /// removed from Schedules is dropped here.
        /// </summary>
        public void SaveSchedulesToItem()
        {
            Item.Schedules.Clear();
            foreach (var schedule in Schedules)
            {
                Item.Schedules.Add(schedule.Item);
            }
        }
    }
}
