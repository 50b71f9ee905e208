using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Loft.Tools.General;
using S = MusicCastScheduler.Services.MusicCastDeviceService;

namespace MusicCastScheduler.Models
{
	/// <summary>
	/// One command for every action kind that sends something. SendOrder puts power on first, then
	/// the input, then the settings of the selected input, and standby last.
	/// </summary>
	public static class MCSendCommandFactory
	{
		const int OrderPowerOn = 10, OrderInput = 20, OrderInputSettings = 30, OrderVolume = 40, OrderPlayback = 50, OrderStandby = 90;

		static readonly Random random = new Random();

		public static List<MCSendCommand> CommandList { get; } = CreateCommandList();

		static List<MCSendCommand> CreateCommandList()
		{
			var list = new List<MCSendCommand>
			{
				Command(OrderPowerOn, MCActionKind.PowerOn, S.PowerOn),
				Command(OrderStandby, MCActionKind.Standby, S.Standby),
				Command(OrderInput, MCActionKind.Input_NetRadio, S.Input_NetRadio),
				Command(OrderInput, MCActionKind.Input_Bluetooth, S.Input_Bluetooth),
				Command(OrderInput, MCActionKind.Input_Server, S.Input_Server),
				Command(OrderInput, MCActionKind.Input_Airplay, S.Input_Airplay),
				Command(OrderInput, MCActionKind.Input_Spotify, S.Input_Spotify),
				Command(OrderInput, MCActionKind.Input_Napster, S.Input_Napster),
				Command(OrderInput, MCActionKind.Input_Juke, S.Input_Juke),
				Command(OrderInput, MCActionKind.Input_Qobuz, S.Input_Qobuz),
				Command(OrderInput, MCActionKind.Input_Tidal, S.Input_Tidal),
				Command(OrderInput, MCActionKind.Input_Deezer, S.Input_Deezer),
				Command(OrderInput, MCActionKind.Input_MusicCastLink, S.Input_MusicCastLink),
				Command(OrderInput, MCActionKind.Input_Tuner, S.Input_Tuner),
				Command(OrderInputSettings, MCActionKind.TunerNextPreset, S.TunerNextPreset),
				Command(OrderInputSettings, MCActionKind.TunerPreviousPreset, S.TunerPreviousPreset),
				Command(OrderInputSettings, MCActionKind.SetMuteOn, S.SetMuteOn),
				Command(OrderInputSettings, MCActionKind.SetMuteOff, S.SetMuteOff),
				Command(OrderPlayback, MCActionKind.NetworkUsbStop, S.Stop),
				Command(OrderPlayback, MCActionKind.NetworkUsbPlay, S.Play),
				new MCPresetCommand(OrderPlayback, MCActionKind.NetworkUsbSetRandomPreset, RandomPreset),
				new MCPresetCommand(OrderPlayback, MCActionKind.NetworkUsbSetPresetByName, PresetByName),
			};
			for (int level = 0; level <= 40; level += 5)
			{
				list.Add(Command(OrderVolume, Kind($"SetVolume_{level:00}"), string.Format(S.DirectVolume_Num, level)));
			}
			for (int num = 1; num <= 10; num++)
			{
				list.Add(Command(OrderPlayback, Kind($"NetworkUsbSetPreset_{num:00}"), string.Format(S.RecallPreset_ZoneNum, S.ZoneMain, num)));
			}
			return list;
		}

		static MCActionKind Kind(string name)
		{
			return (MCActionKind)Enum.Parse(typeof(MCActionKind), name);
		}

		static MCSendCommand Command(int sendOrder, MCActionKind kind, string cmd)
		{
			return new MCSendCommand(sendOrder, kind, cmd, kind.NotifyUserUponSuccess(), kind.ToString().ToPretty());
		}

		/// <summary>
		/// A used preset, chosen at random; 0 when the device holds none.
		/// </summary>
		static int RandomPreset(MCSendCommand command, MCPresetInfo[] presets)
		{
			var used = Enumerable.Range(0, presets.Length).Where(i => !string.IsNullOrEmpty(presets[i].text)).ToList();
			return used.Count == 0 ? 0 : used[random.Next(used.Count)] + 1;
		}

		/// <summary>
		/// The preset holding the pattern's chosen name; 0 when no name was chosen or the device
		/// holds none by that name.
		/// </summary>
		static int PresetByName(MCSendCommand command, MCPresetInfo[] presets)
		{
			var name = command.Pattern?.PresetSelected;
			return string.IsNullOrEmpty(name) ? 0 : Array.FindIndex(presets, p => p.text == name) + 1;
		}

		/// <summary>
		/// Recalls a preset whose number is only known at send time: BeforeSend picks it from the
		/// device's preset list, and a missing preset stops the send. Clone keeps the hook.
		/// </summary>
		class MCPresetCommand : MCSendCommand
		{
			readonly Func<MCSendCommand, MCPresetInfo[], int> _choosePreset;

			public MCPresetCommand(int sendOrder, MCActionKind kind, Func<MCSendCommand, MCPresetInfo[], int> choosePreset)
				: base(sendOrder, kind, null, kind.NotifyUserUponSuccess(), kind.ToString().ToPretty())
			{
				_choosePreset = choosePreset;
				BeforeSend = service =>
				{
					var num = _choosePreset(this, service.Device.NetUsbPresetInfo?.preset_info ?? new MCPresetInfo[0]);
					if (num == 0)
					{
						Response = "Preset not found: " + (Pattern?.PresetSelected ?? "(none)");
						return Task.FromResult(false);
					}
					Cmd = string.Format(S.RecallPreset_ZoneNum, S.ZoneMain, num);
					return Task.FromResult(true);
				};
			}

			public override MCSendCommand Clone()
			{
				return new MCPresetCommand(SendOrder, Kind, _choosePreset);
			}
		}
	}
}
