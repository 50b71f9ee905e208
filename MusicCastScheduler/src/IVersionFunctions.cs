/*
 * Per-edition hooks that shared pages and view models call into, so gated features stay behind one
 * interface. IsLite switches features off, and the Premium members take the page, view model or
 * list they act on.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MusicCastScheduler
{
    public interface IVersionFunctions
    {
        string ProductName { get; }
        string PackageName { get; }
        bool IsLite { get; }

        string SelectedDevicesTitle { get; }


        void PremiumWeeklyPatternPage(Views.WeeklyPatternPage page, ViewModels.WeeklyPatternViewModel viewModel);
        /// <summary>
        /// DeviceViewModel passes a fresh empty list here and returns it as-is, so implementations
        /// report device info by appending lines to result.
        /// </summary>
        void PremiumDeviceViewModel(Models.MusicCastDevice item, List<Models.FormattedLineViewModel> result);

        void PremiumLogSentAction(Models.CommunicationStatus communicationStatus,
            string deviceID, List<Models.MCSendCommand> sent);

        void PremiumLogException(Models.CommunicationStatus communicationStatus,
            Exception ex, string text = "");

        ThreadSafeListWithLock<Models.MCSendLog> PremiumGetActionLog(Models.CommunicationStatus communicationStatus);

        List<Models.ErrorLog> PremiumGetErrorLog();

        void PremiumDevicesSaveSettings(ContentPage page, ViewModels.SettingsViewModel viewModel);

        IUserNotifications UserNotifications { get; }

        void Interstitial();
        void Banner(ContentPage page);

        /// <summary>
        /// Receives the device ID, host address and a DiagnosticsViewModel; endedCallback is
        /// supplied by the caller for signalling the end of the run.
        /// </summary>
        void StartDiagnosis(string id, string host, ViewModels.DiagnosticsViewModel diagnostics,
            Action endedCallback);
    }
}
