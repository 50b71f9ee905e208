/*
 * Contract for starting a setting and checking battery-optimization exemption.
 */
namespace MusicCastScheduler.Models
{
    public interface IBatteryMgrService
    {
        void StartSetting();
        bool CheckIsIgnoringBatteryOptimizations();
    }
}
