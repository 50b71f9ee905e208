/*
 * Supplies the Lite edition's answers to version-specific hooks: premium views and logs yield one
 * placeholder message, the logging and diagnosis hooks do nothing, and saving settings trims
 * schedules back to a single device. Interstitials go through the static AdService, which must be
 * assigned before Interstitial is called. The notifications object comes from a factory passed to
 * the constructor and is created only when first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicCastScheduler.Models;
using MusicCastScheduler.ViewModels;
using MusicCastScheduler.Views;
using Xamarin.Forms;

namespace MusicCastScheduler.Lite
{
    public class LiteFunctions : IVersionFunctions
    {
        public static MusicCastScheduler.Droid.Base.IAdService AdService;

        #region IVersionFunctions Implementation

        private IUserNotifications _userNotifications;
        private readonly Func<IUserNotifications> _getUserNotifications;

        public IUserNotifications UserNotifications
        {
            get
            {
                // Calls the factory on the first read and caches the result; a null result means
                // the factory runs again on the next read.
                _userNotifications = _userNotifications ?? _getUserNotifications();
                return _userNotifications;
            }
        }

        public string ProductName { get; } = "MusicCast Scheduler Lite";

        public string PackageName { get; } = "com.example.consumer.musiccastscheduler.lite";

        public bool IsLite { get; } = true;
        public string SelectedDevicesTitle { get; } = "Select Device";

        public LiteFunctions(Func<IUserNotifications> getUserNotifications)
        {
            _getUserNotifications = getUserNotifications;
        }

        public void PremiumDeviceViewModel(MusicCastDevice item, List<FormattedLineViewModel> result)
        {
            result.Add("(Premium Information Not Available in Lite version)", FontAttributes.None);
        }

        public ThreadSafeListWithLock<MCSendLog> PremiumGetActionLog(CommunicationStatus communicationStatus)
        {
            // Returns one placeholder entry rather than an empty log.
            var result = new ThreadSafeListWithLock<MCSendLog>();
            result.Add(new MCSendLog { Text = "(Premium Information Not Available in Lite version)" });
            return result;
        }

        public List<ErrorLog> PremiumGetErrorLog()
        {
            return new List<ErrorLog> { new ErrorLog { Message = "(Premium Information Not Available in Lite version)" } };
        }

        public void PremiumLogSentAction(CommunicationStatus communicationStatus, string deviceID, List<MCSendCommand> sent)
        {
        }

        public void PremiumWeeklyPatternPage(WeeklyPatternPage page, WeeklyPatternViewModel viewModel)
        {
        }

        public void PremiumLogException(CommunicationStatus status, Exception ex, string text = null)
        {
        }

        public void PremiumDevicesSaveSettings(ContentPage page, SettingsViewModel viewModel)
        {
            // Device IDs come from the saved settings, not the view model; Distinct keeps
            // first-seen order, e.g. schedules [A,B] and [B,C] give [A,B,C], so A is the one kept
            // below.
            var devIDs = App.Settings.Schedules.SelectMany(s => s.DeviceIDs).Distinct().ToList();
            #region because lite version can control only one device, keep only the first one and display an error
            if (devIDs.Count() > 1)
            {
                var devID = devIDs[0];
                //restore devIDs in View Model before erroneous display of dialog
                foreach (var s in viewModel.Schedules)
                {
                    // Schedules with no device selected are left untouched; every other schedule
                    // gets only the kept device checked.
                    if (s.Item.DeviceIDs.Count > 0)
                    {
                        foreach (var d in s.Devices)
                        {
                            d.Checked = (d.ID == devID);
                        }
                    }
                }
                // The dialog is queued on the main thread, after the checkbox states above have
                // been reset.
                Device.BeginInvokeOnMainThread(() =>
                {
                    new DisplayDialogs().DisplayDevices(page);
                });
            }
            #endregion
        }

        public void Interstitial()
        {
            // Forwards directly to the shared AdService assigned on the class.
            AdService.Intermission();
        }

        public void Banner(ContentPage page)
        {
        }

        public void StartDiagnosis(string id, string host, DiagnosticsViewModel diagnostics, Action endedCallback)
        {
        }
        #endregion
    }
}
