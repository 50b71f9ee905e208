using MusicCastScheduler.Services;

namespace MusicCastScheduler.Models
{
	/// <summary>
	/// Hands out the platform services and the device store. The first services given to
	/// EnsureInit are kept; later calls change nothing.
	/// </summary>
	public class ServiceFactory
	{
		public static ServiceFactory Current { get; } = new ServiceFactory();

		private readonly MusicCastDeviceStore _deviceStore = new MusicCastDeviceStore();
		private IWifiService _wifiService;
		private IBatteryMgrService _batteryMgrService;

		public void EnsureInit(IWifiService wifiService, IBatteryMgrService batteryMgrService)
		{
			lock (this)
			{
				_wifiService = _wifiService ?? wifiService;
				_batteryMgrService = _batteryMgrService ?? batteryMgrService;
			}
		}

		public IWifiService GetWifiService()
		{
			return _wifiService;
		}

		public IBatteryMgrService GetBatteryMgrService()
		{
			return _batteryMgrService;
		}

		public MusicCastDeviceStore GetMusicCastDeviceStore()
		{
			return _deviceStore;
		}
	}
}
