/*
 * Makes one MusicCast device copy the current state of another. PlaySameAs first powers on the
 * source device if its record reports it off. It then builds one weekly action pattern from the
 * source's power state, input, playing artist and, if asked, its volume, and sends that pattern to
 * the target through the dispatcher. After each send, the device record is reloaded from the
 * shared store, and the replies and any recorded exceptions are passed to the status callback. A
 * final check reports when a powered-on target lacks the preset named in the pattern.
 */
using Loft.Tools.General;
using MusicCastScheduler.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MusicCastScheduler.Services
{
    public class ImmitationService
    {
        /// <summary>
        /// Shared device store; it is used both to look up device records and by the dispatcher
        /// when sending.
        /// </summary>
        MusicCastDeviceStore _store;
        ActionDispatchService _dispatcher;
        public ImmitationService()
        {
            _store = ServiceFactory.Current.GetMusicCastDeviceStore();
            _dispatcher = new ActionDispatchService(App.VersionFunctions.UserNotifications);
        }

        /// <summary>
        /// Sets the immitated device to follow the state of the source device.
        /// </summary>
        /// <param name="from">Source device to mimic</param>
        /// <param name="to">Device to use the source device state</param>
        /// <param name="transferVolume">Whether to transfer the volume or not</param>
        /// <param name="statusCallback">Callback for diagnostic output</param>
        public async Task PlaySameAs(DeviceViewModel from, DeviceViewModel to, bool transferVolume, Action<string> statusCallback)
        {
            await EnsurePoweredOn(from, statusCallback);
            var patterns = ConstructPatterns(from, to, transferVolume, statusCallback);
            await SendPatterns(patterns, to, statusCallback);
            // This reads the target record that SendPatterns just reloaded, so it reflects the
            // state after the send.
            bool poweredOn = to.Item?.PowerOn == true;
            foreach (var p in patterns)
            {
                // A missing preset is only reported while the target is on.
                if (poweredOn && !String.IsNullOrWhiteSpace(p.PresetSelected) && !to.Item.HasPreset(p.PresetSelected)) {
                    statusCallback("Preset to send not found in device " + to.ID);
                }
            }
        }

        private async Task EnsurePoweredOn(DeviceViewModel device, Action<string> statusCallback)
        {
            // A source without a loaded record is fetched from the store before its power state is
            // read.
            if (device.Item == null) device.Item = await _store.GetItemAsync(device.ID, LookUpDeviceMethod.RefreshIfAlreadyFound);
            if (device.Item.PowerOn == false)
            {
                var on = new List<MCActionKind>(new[] { MCActionKind.PowerOn });
                var sequence = new WeeklyActionPattern(Days.Week(), TimeSpan.Zero, on);
                var sequences = new List<WeeklyActionPattern>(new[] { sequence });
                var sent = await _dispatcher.SendPatternsToDevice(device.Item.ID, _store, sequences, true);
                // If the refresh returns null, the previous record is kept.
                device.Item = await _store.GetItemAsync(device.Item.ID, LookUpDeviceMethod.RefreshIfAlreadyFound) ?? device.Item;

                WriteStatus(device, statusCallback, sent);
            }
        }

        private List<WeeklyActionPattern> ConstructPatterns(DeviceViewModel from, DeviceViewModel to, bool transferVolume, Action<string> statusCallback)
        {
            var whenInputISOn = new List<MCActionKind>();
            if (from.Item.PowerOn) whenInputISOn.Add(MCActionKind.PowerOn);
            var input = from.Item.NetUsbPlayInfo?.input;
            // Underscores become spaces, the text is recased by TextTools, and spaces are removed,
            // all after an "Input_" prefix. The result only becomes an action if it matches an
            // MCActionKind name.
            var inputSelection = input == null ? null : "Input_" + TextTools.MakeCasingFromSpaces(
                input.Replace("_", " ")
                ).Replace(" ", "");
            if (inputSelection != null && Enum.TryParse(inputSelection, out MCActionKind selectInput)) whenInputISOn.Add(selectInput);
            else statusCallback("Could not recognize the input of the source device: " + input);
            var pattern = new WeeklyActionPattern(Days.Week(), TimeSpan.Zero, whenInputISOn);
            // The source's playing artist is used as the preset name that the
            // NetworkUsbSetPresetByName action selects on the target.
            pattern.PresetSelected = from.Item.NetUsbPlayInfo?.artist;
            whenInputISOn.Add(MCActionKind.NetworkUsbSetPresetByName);
            statusCallback("Preparing to set preset: " + from.Item.NetUsbPlayInfo?.artist);
            if (transferVolume)
            {
                var level = from.Item.StatusInfo?.volume;
                if (level != null) {
                    // Integer division rounds down to a multiple of 5. For example, 37 becomes 35
                    // and the name SetVolume_35. A name with no matching MCActionKind adds no
                    // volume action.
                    var nlevel = level / 5 * 5;
                    var levelSelection = $"SetVolume_{nlevel:00}";
                    if (Enum.TryParse(levelSelection, out MCActionKind setLevelAction)) whenInputISOn.Add(setLevelAction);
                }
            }
            return new List<WeeklyActionPattern>(new[] { pattern });
        }

        private async Task SendPatterns(List<WeeklyActionPattern> patterns, DeviceViewModel to, Action<string> statusCallback)
        {
            var sent = await _dispatcher.SendPatternsToDevice(to.ID, _store, patterns, true);
            // The target record is reloaded so that WriteStatus and the preset check in PlaySameAs
            // see its state after the commands.
            to.Item = await _store.GetItemAsync(to.ID, LookUpDeviceMethod.RefreshIfAlreadyFound) ?? to.Item;

            WriteStatus(to, statusCallback, sent);
        }

        /// <summary>
        /// Writes one heading with a line per reply, then each exception held on the refreshed
        /// record, without stack traces, as a separate callback.
        /// </summary>
        private static void WriteStatus(DeviceViewModel to, Action<string> statusCallback, List<MCSendCommand> sent)
        {
            // A response code of 0 means success; any other code shows the device's response text
            // instead. No reply list means the device was not found.
            var sentStatus = sent == null ? ActionDispatchService.DeviceUnavailable : String.Join(". ", sent.Select(c => c.Kind.ToString().ToPretty() + ": " + (c.ResponseCode == 0 ? "OK" : c.ResponseText) + "\r\n"));
            var heading = TextTools.With("Send to {0}: {1}\r\nEnd.", to.Text, sentStatus);
            statusCallback(heading);
            foreach (var e in to.Item.Exceptions)
            {
                statusCallback(e.ToStringWithoutStackTrace());
            }
        }
    }
}
