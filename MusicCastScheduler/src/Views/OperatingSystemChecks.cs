using System.Threading.Tasks;
using MusicCastScheduler.Models;
using Xamarin.Forms;

namespace MusicCastScheduler.Views
{
    public class OperatingSystemChecks
    {
        /// <summary>
        /// While the system may close the app to save battery, asks the user to exempt it and, on
        /// Ok, opens the system's request. Once exempt, says so only when silentWhenExempt is
        /// false, as when the user asked with the button.
        /// </summary>
        public async Task CheckBatteryOptimizationSettings(ContentPage page, bool silentWhenExempt)
        {
            var batteryMgrService = ServiceFactory.Current.GetBatteryMgrService();
            var dialogs = new DisplayDialogs();

            if (!batteryMgrService.CheckIsIgnoringBatteryOptimizations())
            {
                if (await dialogs.DisplayBatteryOptimizationAsk(page))
                {
                    batteryMgrService.StartSetting();
                }
            }
            else if (!silentWhenExempt)
            {
                await dialogs.DisplayBatteryOptimizationDisabled(page);
            }
        }
    }
}
