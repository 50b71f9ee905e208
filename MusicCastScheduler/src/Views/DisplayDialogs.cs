/*
 * Shows the app's alert dialogs on a given Xamarin.Forms ContentPage: introductions to the device
 * list, settings and schedule pages, the battery optimization prompts, and Lite-version upgrade
 * messages. App.VersionFunctions.IsLite picks singular or plural device wording and switches
 * between alternate texts. Methods that return bool pass back whether the user pressed Ok, so the
 * caller decides whether to navigate or continue. Nothing is kept between calls; each method only
 * builds text and shows the page's alert.
 */
using Loft.Tools.General;
using Xamarin.Forms;

namespace MusicCastScheduler.Views
{
    public class DisplayDialogs
    {
        /// <summary>
        /// Constant copies of the battery optimization texts. The methods below build their own
        /// literal strings, so changing a constant here does not change what those dialogs show.
        /// </summary>
        public class tips
        {
            public const string batteryOptimizationDisabled = "You battery optimization is set correctly to not optimize this app.";
            public const string batteryOptimizationAsk = "The built-in battery optimization of your device is set to close this scheduler app after some time to save battery power, preventing it to schedule MusicCast events. In order to avoid this, you must disable Battery Optimization manually for this app. Do you want to do this now?";
            public const string batteryOptimizationAct = "To disable Battery Optimization which is recommended for this app: Allow its disabling via the following dialog.";
        }

        /// <summary>
        /// Singular in Lite, to match the one-device limit stated in DisplayDevices, and plural
        /// otherwise. TextDevices follows the same rule for the bare noun.
        /// </summary>
        public string TextDevicesAre { get { return App.VersionFunctions.IsLite ? "device is" : "devices are"; } }
        public string TextDevices { get { return App.VersionFunctions.IsLite ? "device" : "devices"; } }

        /// <summary>
        /// The found count goes to Inflect together with a singular and a plural phrase, then the
        /// IsLite wording is appended. The result is true only when the user presses Ok, so the
        /// caller can use it to decide whether to open SETTINGS.
        /// </summary>
        internal async System.Threading.Tasks.Task<bool> DisplayDeviceListIntro(ContentPage page, int devicesFound)
        {
            return (await page.DisplayAlert("Introduction",

                devicesFound.Inflect("device has", "devices have") + " been found and a Default Schedule has been set up for device communication, but no " + TextDevicesAre + " yet linked to it. \r\nWould you like to open SETTINGS now to see this schedule? You will be able to set up timers and actions and target " + TextDevices + ".",
                "Ok", "Cancel"));
        }
        public async System.Threading.Tasks.Task<bool> DisplayIntroSettingsPage(ContentPage page)
        {
            string text;
            text = "This is the SETTINGS page. It shows all schedules set up for communicating with the " + TextDevices + ".";
            // Only the non-Lite text asks to open the Default Schedule. Both variants still offer
            // Ok and Cancel and return that choice.
            text += (App.VersionFunctions.IsLite) ? "Each schedule may hold one or more week based patterns of daily actions. Device selection is limited in the Lite version,\r\nbut in the Premium version, each schedule may target any selection of your devices." : "Each schedule may target any selection of your devices, and may hold one or more week based patterns of daily actions.\r\nDo you want to open the Default Schedule now?";
            return (await page.DisplayAlert("Introduction", text, "Ok", "Cancel"));
        }
        public async System.Threading.Tasks.Task DisplayIntroSchedulePage(ContentPage page)
        {
            string text;
            text = "This is the Schedule page. " +
                                   "Each of the patterns shown on this page are applied to the " + TextDevices + " you select. " +
                                   "Each pattern holds the time of day, the days on which it is used, and which actions are communicated to the " + TextDevices + ". " +
                                   "Here you can click on patterns to edit them, or you can add more, or delete patterns, as you need.";

            // The Lite note begins with a space so it stays separate from the previous sentence.
            if (App.VersionFunctions.IsLite)
            {
                text += " For full functionality for all your devices, buy Premium.";
            }
            await page.DisplayAlert("Introduction", text, "Ok");
        }

        internal async System.Threading.Tasks.Task<bool> DisplayBatteryOptimizationAsk(ContentPage page)
        {
            // Cancel returns false at once and skips the second alert, so a caller gating on the
            // result does nothing further.
            if (!(await page.DisplayAlert(
                   "Battery Optimization",

                   "The built-in battery optimization of your device is set to close this scheduler app after some time to save battery power, " +
                   "preventing it to schedule MusicCast events. " +
                   "In order to avoid this, you must disable Battery Optimization manually for this app. " +
                   "Do you want to do this now?",
                   "Ok", "Cancel"))) return false;

            // This alert only explains the next step and has a single button. The method reaches
            // the true result only after the user dismisses it.
            await page.DisplayAlert(
                  "Disable Battery Optimization",

                   "To disable Battery Optimization which is recommended for this app: " +
                   "Allow its disabling via the following dialog.",
                   "Ok");
            return true;
        }
        internal async System.Threading.Tasks.Task DisplayBatteryOptimizationDisabled(ContentPage page)
        {
            // Shows a single-button alert with no result; awaiting it lets the caller continue
            // only after the user dismisses it.
            await page.DisplayAlert(
                "Battery Optimization",
                "You battery optimization is set correctly to not optimize this app.",
                "Ok");
        }
        public void DisplayDevices(ContentPage page)
        {
            // The alert's task is not awaited, so the method returns while the alert is still
            // showing, and the caller cannot tell when it is closed.
            page.DisplayAlert("MusicCast Scheduler Lite", "The Lite version of this app can only schedule 1 device. " +
                              "\r\nBuy the Premium version to get :" +
                              "\r\n* Ad-free Version" +
                              "\r\n* Full Functionality including:" +
                              "\r\n   * Schedule all your devices" +
                              "\r\n   * Apply Weekly Patterns Manually" +
                              "\r\n   * Device Details" +
                              "\r\n   * Action Log" +
                              "\r\n* Updates as funding allows", "Ok");
        }

        internal async System.Threading.Tasks.Task WelcomeToLite(ContentPage page)
        {
            // Awaited, unlike DisplayDevices, so code after the caller's await runs only once the
            // welcome has been dismissed.
            await page.DisplayAlert("Welcome", "Welcome to MusicCast Scheduler Lite. " +
                              "\r\nThis is a limited version of the App. " +
                              "\r\nBuy the affordable Premium version to get: " +
                              "\r\n* Ad-free Version" +
                              "\r\n* Full Functionality including:" +
                              "\r\n   * Schedule all your devices" +
                              "\r\n   * Apply Patterns Manually " +
                              "\r\n   * Device Details " +
                              "\r\n   * Action Log" +
                              "\r\n* Updates as funding allows", "Ok");
        }
    }
}
