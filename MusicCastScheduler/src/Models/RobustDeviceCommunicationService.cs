/*
 * Wraps MusicCast device calls so that a WebException triggers a refresh of the device store and
 * one retry. Init must run first, because it sets Device and _store, which every other member
 * uses. Send adds an optional BeforeSend gate, repeated sends up to MaxSendTries, and AfterSend
 * polling that can mark the result as succeeded.
 */
using MusicCastScheduler.Services;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace MusicCastScheduler.Models
{
	public class RobustDeviceCommunicationService
	{
		public MusicCastDevice Device { get; private set; }

		MusicCastDeviceService Service
		{
			get
			{
				// A new device service is created on each access from the current Device.
				return new MusicCastDeviceService(Device);
			}
		}

		MusicCastDeviceStore _store;
		/// <summary>
		/// Initializes the MusicCastDevice from the store. if not available search for it.
		/// </summary>
		public async Task<MusicCastDevice> Init(string deviceID, MusicCastDeviceStore store)
		{
			_store = store;
			await RobustCommunication(async () =>
			{
				Device = await _store.GetItemAsync(deviceID, LookUpDeviceMethod.DiscoverIfNotAlreadyFound);
			});

			return
				Device != null
					&& Device.AddressAvailable ?
				Device : null;
		}

		public async Task<bool> IsDeviceTurnedOn()
		{
			await GetStatusInfoAsync();
			// A missing status counts as not turned on.
			return Device.StatusInfo?.power == "on";
		}

		public async Task<MCStatusInfo> GetStatusInfoAsync()
		{
			await RobustCommunication(async () =>
			{
				Device.StatusInfo = await Service.GetStatusInfoAsync();
			});
			return Device.StatusInfo;
		}

		internal async Task<MCNetUsbPlayInfo> GetPlayInfoAsync()
		{
			await RobustCommunication(async () =>
			{
				Device.NetUsbPlayInfo = await Service.GetNetUSBPlayInfoAsync();
			});
			return Device.NetUsbPlayInfo;
		}


		public async Task Send(MCSendCommand command)
		{
			// When BeforeSend returns false, nothing is sent and the command keeps its previous
			// response.
			if (command.BeforeSend == null || await command.BeforeSend.Invoke(this))
			{
				var checkResult = new MCCommandCheckResult();
				// Retries until the check succeeds or MaxSendTries is reached, waiting
				// SecWaitBetweenRetries before every try after the first.
				while (!checkResult.Succeeded && checkResult.TryNo < MCCommandCheckResult.MaxSendTries)
				{
					if (checkResult.TryNo > 0)
						await Task.Delay(TimeSpan.FromSeconds(MCCommandCheckResult.SecWaitBetweenRetries));
					checkResult.TryNo++;
					await RobustSend(command);
					checkResult.Succeeded = command.ResponseCode == 0;
					if (command.AfterSend != null)
					{
						// AfterSend is polled at least once per send, up to
						// MaxResultPollTriesForEachSend times, and may set Succeeded.
						int pollTry = 1;
						do
						{
							await Task.Delay(TimeSpan.FromSeconds(MCCommandCheckResult.SecWaitBetweenResultPolls));
							await command.AfterSend.Invoke(this, checkResult);
							pollTry++;
						} while (!checkResult.Succeeded && pollTry <= MCCommandCheckResult.MaxResultPollTriesForEachSend);
					}
				}
			}
		}

		public List<MCSendCommand> Sent;

		async Task RobustSend(MCSendCommand command)
		{
			await RobustCommunication(async () =>
			{
				command.Response = await Service.SendAsync(command.Cmd);
			});
		}

		/// <summary>
		/// Retries once after refreshing the store; a second exception propagates to the caller.
		/// </summary>
		async Task RobustCommunication(Func<Task> action)
		{
			try
			{
				await action.Invoke();
			}
			catch (WebException)
			{
				// try it once more with a renewed
				// service
				await _store.GetItemsAsync(true, false);

				await action.Invoke();
			}
		}
	}
}
