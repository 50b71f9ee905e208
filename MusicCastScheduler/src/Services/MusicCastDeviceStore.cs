/*
 * Keeps a process-wide list of audio devices and fills it by SSDP search plus direct queries of
 * the addresses in the known-devices list. A search holds searchSemaphore and clears the raw SSDP
 * list. It then starts re-checking known addresses in the background and runs two locators while a
 * one-second countdown pushes status messages. Discovery callbacks pass suitable candidates to
 * RegisterMusicCastDevice, which queries the device and merges it into the shared list under
 * itemsSemaphore. Lookups and refreshes wait briefly for a running search and search again when a
 * device is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Loft.Tools.General;
using MusicCastScheduler.Models;
using Rssdp;
using Rssdp.Infrastructure;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace MusicCastScheduler.Services
{
	public class MusicCastDeviceStore : IDataStore<MusicCastDevice>
	{
		public MusicCastDeviceStore() { }

		public const string MsgDeviceUpdateStatus = "MsgDeviceUpdateStatus";
		public const string MsgDevicesUpdated = "MsgDevicesUpdated";

		/// <summary>
		/// Null until the first search creates it; shared by every store instance.
		/// </summary>
		private static ThreadSafeListWithLock<MusicCastDevice> _items;
		private static ThreadSafeListWithLock<MusicCastDevice> _offlineItems = new ThreadSafeListWithLock<MusicCastDevice>();

		public static bool IsDemoMode = false;
		public static bool XamarinFormsIsInitialized = false;

		/// <summary>
		/// deviceSemaphore serializes SSDP discovery callbacks; itemsSemaphore serializes changes
		/// to _items; searchSemaphore serializes searches. Each allows one holder at a time.
		/// </summary>
		private static SemaphoreSlim deviceSemaphore = new SemaphoreSlim(1);
		private static SemaphoreSlim itemsSemaphore = new SemaphoreSlim(1);
		private static SemaphoreSlim searchSemaphore = new SemaphoreSlim(1);

		private static string WifiID;

		public string GetWifiID()
		{
			var r = Connectivity.NetworkAccess;
			// When no Wi-Fi service exists, the null-conditional skips the SSID call and the trim,
			// leaving null. Otherwise surrounding double quotes are trimmed from the SSID, and the
			// result is also cached in the static WifiID.
			WifiID = ServiceFactory.Current.GetWifiService()?.GetCurrentSSID().Trim(new[] { '"' });
			return WifiID;
		}

		/// <summary>
		/// SearchSeconds is the countdown length. Multiplied by SearchSemaphoreFactor and 1000 it
		/// gives the 100 000 ms (100 s) that callbacks wait for a semaphore before giving up.
		/// </summary>
		public const int SearchSeconds = 10;
		public const int SearchSemaphoreFactor = 10;
		/// <summary>
		/// Countdown for the running search, raised by one for each newly listed device.
		/// </summary>
		private int searchSecondsLeft = SearchSeconds;

		/// <summary>
		/// Handles each SSDP sighting from both locators. Only the first sighting of a USN within a
		/// search is considered, and its host is registered only if it resembles a supported
		/// device. Exceptions are logged here because nothing can await an async void handler.
		/// </summary>
		private async void deviceLocator_DeviceAvailable(object sender, DeviceAvailableEventArgs e)
		{
			try
			{
				// Gives up after 100 s if another callback or the list reset still holds the
				// semaphore.
				if (!await deviceSemaphore.WaitAsync(SearchSemaphoreFactor * SearchSeconds * 1000))
				{
					return;
				}
				try
				{
					var device = e.DiscoveredDevice;
					var anotherDevUsn = false;
					if (!_allDevices.Any(c => c.Usn == device.Usn))
					{
						_allDevices.Add(device);
						anotherDevUsn = true;
					}

					if (anotherDevUsn && ResemblesMusicCast(device))
					{
						await RegisterMusicCastDevice(device.DescriptionLocation.Host);
					}
					ShowSearchStatus(-1);
				}
				finally
				{
					deviceSemaphore.Release();
				}
			}
			catch (Exception ex)
			{
				App.LogException.Invoke(ex);
			}
		}

		/// <summary>
		/// Counts online and total list entries and raw SSDP sightings, then sends them on the UI
		/// thread, but only once Xamarin.Forms is initialized.
		/// </summary>
		private async void ShowSearchStatus(int secsLeft)
		{
			var msg = new MusicCastSearchStatus()
			{
				MusicCastDevicesFound = _items.Where(i => i.Online).Count(),
				MusicCastDevicesTotal = _items.Count,
				TotalDevicesFound = _allDevices.Count,
				SecondsLeft = secsLeft
			};

			if (XamarinFormsIsInitialized)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					MessagingCenter.Send(this, MsgDeviceUpdateStatus, msg);
				});
			}
		}

		/// <summary>
		/// Set while FindDevices runs; callers poll it with SpinWait rather than waiting on the
		/// semaphore.
		/// </summary>
		public static bool IsSearching = false;
		/// <summary>
		/// Runs one SSDP search: one locator is bound to local port 60000 and one to any port.
		/// Status updates are pushed once per second for SearchSeconds seconds, and the countdown
		/// can be extended by new finds. A search asked for while another runs starts once that one
		/// has ended.
		/// </summary>
		private async Task FindDevices(StorePopulationMethod method)
		{
			const int localPort = 60000;

			await searchSemaphore.WaitAsync();
			try
			{
				IsSearching = true;
				// FromScratch empties an existing list. Accummulative keeps the entries, so later
				// finds update them in place.
				if (_items == null)
				{
					_items = new ThreadSafeListWithLock<MusicCastDevice>();
				}
				else if (method == StorePopulationMethod.FromScratch)
				{
					_items.Clear();
				}

				// Holds the callback semaphore so no discovery callback adds to _allDevices while
				// it is being cleared.
				await deviceSemaphore.WaitAsync();
				_allDevices.Clear();
				deviceSemaphore.Release();
				GetWifiID();
				ShowSearchStatus(SearchSeconds);

				// Not awaited, so known addresses are queried while the SSDP search and the
				// countdown run.
				CheckKnownIPsAsync();

				// Uses the first local IPv4 address. If there is none, First throws and the catch
				// below logs the error.
				var ip = GetLocalIPAddresses().First();
				var socketFactory = new SocketFactory(ip.ToString());
				var tasks = new List<Task>();
				using (var localPortserver = new SsdpCommunicationsServer(socketFactory, localPort))
				{
					using (var deviceLocator = new SsdpDeviceLocator(localPortserver))
					{
						using (var anyPortDeviceLocator = new SsdpDeviceLocator())
						{
							// The nesting places the countdown in finally blocks, so it runs even
							// if starting either locator throws; the exception then surfaces after
							// the countdown.
							try
							{
								deviceLocator.DeviceAvailable += deviceLocator_DeviceAvailable;
								deviceLocator.StartListeningForNotifications();
								tasks.Add(deviceLocator.SearchAsync(TimeSpan.FromSeconds(99)));
							}
							finally
							{

								try
								{
									anyPortDeviceLocator.DeviceAvailable += deviceLocator_DeviceAvailable;
									tasks.Add(anyPortDeviceLocator.SearchAsync(TimeSpan.FromSeconds(99)));

								}
								finally
								{
									searchSecondsLeft = SearchSeconds;
									// Ten one-second ticks unless RegisterMusicCastDevice raises
									// searchSecondsLeft meanwhile; for example, two new devices
									// make about twelve seconds.
									while (searchSecondsLeft > 0)
									{
										ShowSearchStatus(searchSecondsLeft);
										await Task.Delay(1000);
										searchSecondsLeft--;
									}
								}
							}
							anyPortDeviceLocator.StopListeningForNotifications();
						}
						deviceLocator.StopListeningForNotifications();
					}
				}
			}
			catch (Exception ex)
			{
				// Socket failures, direct or wrapped, end the search silently; anything else is
				// logged.
				if (!(ex is SocketException || ex.InnerException != null && ex.InnerException is SocketException))
				{
					App.LogException.Invoke(ex);
				}
			}
			finally
			{
				IsSearching = false;
				searchSemaphore.Release();

				// Sent on every exit, including failures, so listeners hear about every finished
				// search.
				MessagingCenter.Send(this, MsgDevicesUpdated);
			}
		}

		/// <summary>
		/// Re-queries every known address in parallel on the thread pool. An address that no longer
		/// answers marks its listed entry as offline. If its removal from the known list succeeds
		/// here, it also gets a placeholder entry.
		/// </summary>
		private async Task CheckKnownIPsAsync()
		{
			try
			{
				var knownDevices = App.KnownDevices.Items.ToList();
				knownDevices.ThrowIfNull(nameof(knownDevices));

				await Task.WhenAll(knownDevices.Select(d =>
				{
					return Task.Run(async () =>
					{
						if (await RegisterMusicCastDevice(d.IP) == null)
						{
							var device = LookupByID(d.Name);
							if (device != null)
							{
								device.Online = false;
							}
							if (App.KnownDevices.OptRemove(d.IP))
							{
								RegisterOfflineMusicCastDevice(d.Name, d.ModelName);
							}
						}
						ShowSearchStatus(-1);
					});
				})
				.ToList());
			}
			catch (Exception e)
			{
				App.LogException.Invoke(e);
			}
		}

		/// <summary>
		/// Replaces the list with four fixed sample devices and announces them, without any network
		/// access.
		/// </summary>
		private void SetDemoData()
		{
			_items = new ThreadSafeListWithLock<MusicCastDevice>();
			_items.Add(new MusicCastDevice
			{
				NetworkStatus = new MCNetworkStatus { network_name = "Living Room" },
				StatusInfo = new MCStatusInfo { power = "on" },
				DeviceInfo = new MCDeviceInfo { model_name = "RX-V481" }
			});
			_items.Add(new MusicCastDevice
			{
				NetworkStatus = new MCNetworkStatus { network_name = "Dining Room" },
				StatusInfo = new MCStatusInfo { power = "standby" },
				DeviceInfo = new MCDeviceInfo { model_name = "WX-010" }
			});
			_items.Add(new MusicCastDevice
			{
				NetworkStatus = new MCNetworkStatus { network_name = "Kitchen" },
				StatusInfo = new MCStatusInfo { power = "on" },
				DeviceInfo = new MCDeviceInfo { model_name = "WX-030" }
			});
			_items.Add(new MusicCastDevice
			{
				NetworkStatus = new MCNetworkStatus { network_name = "Bedroom" },
				StatusInfo = new MCStatusInfo { power = "on" },
				DeviceInfo = new MCDeviceInfo { model_name = "WX-010" }
			});

			ShowSearchStatus(0);
			MessagingCenter.Send(this, MsgDevicesUpdated);
		}

		/// <summary>
		/// Adds a placeholder holding only a name and model when no entry with that ID exists. It
		/// is async void, so callers do not wait for it.
		/// </summary>
		private async void RegisterOfflineMusicCastDevice(string id, string model)
		{
			if (!await itemsSemaphore.WaitAsync(SearchSemaphoreFactor * SearchSeconds * 1000))
			{
				return;
			}
			try
			{
				if (LookupByID(id) == null)
				{
					var device = new MusicCastDevice
					{
						NetworkStatus = new MCNetworkStatus { network_name = id },
						DeviceInfo = new MCDeviceInfo { model_name = model }
					};
					_items.Add(device);
				}
			}
			finally
			{
				itemsSemaphore.Release();
			}
		}

		private static MusicCastDevice LookupByID(string id)
		{
			return _items.FirstOrDefault(i => i != null && i.ID == id);
		}

		/// <summary>
		/// Returns null when the network-status query failed or the semaphore timed out. Existing
		/// entries are updated in place and returned, so that references held elsewhere stay current.
		/// </summary>
		private async Task<MusicCastDevice> RegisterMusicCastDevice(string host)
		{
			// A missing network status is the failure signal; the other queries may fail without
			// the device being rejected.
			var device = await GetMusicCastDevice(host);
			if ((device.NetworkStatus == null))
			{
				return null;
			}

			if (!await itemsSemaphore.WaitAsync(SearchSemaphoreFactor * SearchSeconds * 1000))
			{
				return null;
			}
			try
			{
				var oldItem = LookupByID(device.ID);
				if (oldItem == null)
				{
					_items.Add(device);
					App.KnownDevices.EnsureAddOnce
					(device.NetworkStatus.network_name,
						device.NetworkStatus.ip_address,
						device.DeviceInfo?.model_name);
					// Extends the running countdown by one second for each device added.
					searchSecondsLeft++;
				}
				else
				{
					oldItem.Online = true;
					oldItem.DeviceInfo = device.DeviceInfo;
					oldItem.NetworkStatus = device.NetworkStatus;
					oldItem.StatusInfo = device.StatusInfo;
					oldItem.Exceptions = device.Exceptions;
					oldItem.Features = device.Features;
					oldItem.NetUsbPresetInfo = device.NetUsbPresetInfo;
					oldItem.NetUsbPlayInfo = device.NetUsbPlayInfo;
					device = oldItem;
				}
			}
			finally
			{
				itemsSemaphore.Release();
			}
			return device;
		}

		/// <summary>
		/// Runs six queries one after another, each in its own try, so one failure does not stop
		/// the rest; failures are collected in Exceptions. Online is set only when the
		/// network-status query succeeds.
		/// </summary>
		private static async Task<MusicCastDevice> GetMusicCastDevice(string host)
		{
			try
			{
				var service = new MusicCastDeviceService(host);
				var device = new MusicCastDevice();
				try
				{
					device.NetworkStatus = await service.GetNetworkStatusAsync();
					device.Online = true;

				}
				catch (Exception ex)
				{
					device.Exceptions.Add(ex);
				}
				try
				{
					device.DeviceInfo = await service.GetDeviceInfoAsync();
				}
				catch (Exception ex)
				{
					device.Exceptions.Add(ex);
				}
				try
				{
					device.StatusInfo = await service.GetStatusInfoAsync();
				}
				catch (Exception ex)
				{
					device.Exceptions.Add(ex);
				}
				try
				{
					device.Features = await service.GetFeaturesAsync();
				}
				catch (Exception ex)
				{
					device.Exceptions.Add(ex);
				}
				try
				{
					device.NetUsbPresetInfo = await service.GetNetUSBPresetInfoAsync();
				}
				catch (Exception ex)
				{
					device.Exceptions.Add(ex);
				}
				try
				{
					device.NetUsbPlayInfo = await service.GetNetUSBPlayInfoAsync();
				}
				catch (Exception ex)
				{
					device.Exceptions.Add(ex);
				}
				return device;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Finds a device by network name. Unless rediscovery is forced, it first waits up to a
		/// second for a running search, searches only if the list was never built, and refreshes
		/// the match through its IP. A miss triggers one recursive call with AlwaysRediscover,
		/// which cannot recurse again because that method value disables the retry branch.
		/// </summary>
		public async Task<MusicCastDevice> GetItemAsync(string network_name, LookUpDeviceMethod method)
		{
			try
			{
				if (method != LookUpDeviceMethod.AlwaysRediscover)
				{
					SpinWait.SpinUntil(() => !IsSearching, 1000);
				}

				bool justDiscoveredDevices = false;
				if (_items == null || method == LookUpDeviceMethod.AlwaysRediscover)
				{
					await FindDevices(StorePopulationMethod.Accummulative);
					justDiscoveredDevices = true;
				}
				var item = _items.FirstOrDefault(s => s.NetworkStatus.network_name == network_name);

				if (item != null && item.NetworkStatus?.ip_address != null)
				{
					// Returns the same entry updated, or null when the device no longer answers.
					item = await RegisterMusicCastDevice(item.NetworkStatus.ip_address);
				}

				if ((item == null || item.NetworkStatus?.ip_address == null) && !justDiscoveredDevices
					&& method != LookUpDeviceMethod.AlwaysRediscover)
				{
					item = await GetItemAsync(network_name, LookUpDeviceMethod.AlwaysRediscover);
				}
				return item;
			}
			catch (Exception ex)
			{
				App.LogException.Invoke(ex);
				return null;
			}
		}

		/// <summary>
		/// Searches when forced or when no search has run yet. It then returns Clone() of the list,
		/// filtered to online entries unless includeOffline is set.
		/// </summary>
		public async Task<IEnumerable<MusicCastDevice>> GetItemsAsync(bool forceRefresh, bool includeOffline)
		{
			if (forceRefresh || _items == null)
			{
				// Waits at most one second; FindDevices itself queues behind a running search on
				// the semaphore.
				SpinWait.SpinUntil(() => !IsSearching, 1000);
				await FindDevices(StorePopulationMethod.Accummulative);
			}
			return includeOffline ? _items.Clone() : _items.Clone().Where(i => i.Online).ToList();
		}

		/// <summary>
		/// If a search is running, waits up to a second, then stops unless
		/// ifSearchingRefreshAfterwards is set. Online entries are re-queried by IP one at a time.
		/// When asked, offline entries go through GetItemAsync by ID, which may start a full
		/// search.
		/// </summary>
		public async Task RefreshItems(bool ifSearchingRefreshAfterwards = false, bool refreshOfflineDevices = false)
		{
			if (IsSearching)
			{
				SpinWait.SpinUntil(() => !IsSearching, 1000);
				if (!ifSearchingRefreshAfterwards)
				{
					return;
				}
			}

			// The split is taken before refreshing, so an entry whose state changes during the
			// loop is not revisited.
			var online = _items.Where(i => i.Online).ToList();
			var offline = _items.Except(online).ToList();

			foreach (var i in online)
			{
				await RegisterMusicCastDevice(i.NetworkStatus.ip_address);
			}

			if (refreshOfflineDevices)
			{
				foreach (var i in offline)
				{
					await GetItemAsync(i.ID, LookUpDeviceMethod.DiscoverIfNotAlreadyFound);
				}
			}
		}

		public static uint ConvertIPToUint(string ipAddress)
		{
			var bytes = System.Net.IPAddress.Parse(ipAddress).GetAddressBytes();
			return (uint)bytes[3] << 24 | (uint)bytes[2] << 16 | (uint)bytes[1] << 8 | bytes[0];
		}

		private static IEnumerable<string> GetLocalIPAddresses()
		{
			var host = Dns.GetHostEntry(Dns.GetHostName());
			foreach (var ip in host.AddressList)
			{
				if (ip.AddressFamily == AddressFamily.InterNetwork)
				{
					yield return ip.ToString();
				}
			}
		}

		/// <summary>
		/// Raw SSDP sightings of the current search, deduplicated by USN and cleared when each
		/// search starts.
		/// </summary>
		private static List<DiscoveredSsdpDevice> _allDevices = new List<DiscoveredSsdpDevice>();

		/// <summary>
		/// Accepts a sighting only if its description path equals /MediaRenderer/desc.xml exactly,
		/// case included. Its host must also share a subnet with some local IPv4 address whose mask
		/// can be found.
		/// </summary>
		private bool ResemblesMusicCast(DiscoveredSsdpDevice device)
		{
			var path = device.DescriptionLocation.AbsolutePath;

			if (path != "/MediaRenderer/desc.xml")
				return false;

			foreach (var localIPAddress in GetLocalIPAddresses())
			{
				var subnetMask = MusicCastDeviceStore.GetSubnetMask(IPAddress.Parse(localIPAddress));
				if (subnetMask != null && MusicCastDeviceStore.CheckWhetherInSameNetwork(localIPAddress, subnetMask.ToString(), device.DescriptionLocation.Host))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The mask of the adapter that holds the address, read anew on each call. If the address
		/// matches no adapter, the result is null.
		/// </summary>
		private static IPAddress GetSubnetMask(IPAddress address)
		{
			IPAddress subnet = null;
			// Keeps scanning after a match, so if several adapters list the same address, the last
			// one's mask wins.
			foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
			{
				foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
				{
					if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
					{
						if (address.Equals(unicastIPAddressInformation.Address))
						{
							subnet = unicastIPAddressInformation.IPv4Mask;
						}
					}
				}
			}
			return subnet;
		}

		private static bool CheckWhetherInSameNetwork(string firstIP, string subNet, string secondIP)
		{
			var subnet = MusicCastDeviceStore.ConvertIPToUint(subNet);
			var first = MusicCastDeviceStore.ConvertIPToUint(firstIP);
			var second = MusicCastDeviceStore.ConvertIPToUint(secondIP);

			var netF = first & subnet;
			var netS = second & subnet;
			if (netF == netS)
				return true;

			return false;
		}
	}
}
