/*
 * Runs a staged health check of one MusicCast unit and writes each finding as a line in a
 * DiagnosticsViewModel. Diagnose reserves a line per check right away, then fills it later from a
 * one-shot timer and a background task, so lines keep call order while replies can finish in any
 * order. The powered stage puts the device in standby, powers it on, mutes it, queries play info,
 * then unmutes and restores power through a chain of callbacks that ends in the caller's
 * endedCallback. Failed checks bold their line and raise the shared ProblemCount, which a summary
 * line echoes.
 */
using MusicCastScheduler.Models;
using MusicCastScheduler.ViewModels;
using Loft.Tools.General;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace MusicCastScheduler.Services
{
    public class DiagnosticsService
    {
        /// <summary>
        /// Lines reserved by InitPoweredDiagLines and filled by the powered stage;
        /// problemCountTextLine stays null until then, which makes UpdateProblemCountTextLine do
        /// nothing for failures reported earlier.
        /// </summary>
        ObservableLineViewModel powerTextLine, muteTextLine, netUsbPlayInfoTextLine, problemCountTextLine;

        /// <summary>
        /// Nothing here is awaited, so the method returns once the checks are scheduled; the caller
        /// learns of completion only through endedCallback.
        /// </summary>
        public async void Diagnose(string id, string host, DiagnosticsViewModel result, Action endedCallback)
        {
            MusicCastDevice device = new MusicCastDevice { ID = id };

            result.Clear();

            result.Diagnosis.Add("BETA Version");

            result.Diagnosis.Add($"Diagnosis for {id} Unit...");
            result.Progress.Add($"Progress: ");

            // Runs synchronously, so its line comes before every timer-driven check.
            DiagnoseLANConnectivity(result);

            // Delays of 100 to 500 ms stagger the queries; each call adds its line now, fixing the
            // display order regardless of reply timing.
            DiagnoseNetworkStatus(host, 100, device, result);

            DiagnoseDeviceInfo(host, 200, device, result);

            DiagnoseStatusInfo(host, 300, device, result);

            DiagoseFeatures(host, 400, device, result);

            DiagnoseNetUsbPresetInfo(host, 500, device, result);

            // Must run before DiagnoseWithPowerOn, which writes to powerTextLine and muteTextLine
            // straight away.
            InitPoweredDiagLines(result);

            DiagnoseWithPowerOn(host, 600, device, result,
                (powerOff) =>
                {
                    // Reuses the reserved play-info line and passes powerOff as the done callback,
                    // so mute and power are restored only after this query has ended; its 100 ms
                    // delay counts from when mute-on has finished.
                    DiagnoseNetUsbPlayInfo(host, 100, device, result, netUsbPlayInfoTextLine, powerOff);
                },
                () =>
                {
                    UpdateProblemCountTextLine(result);
                    result.Progress.Add($"Communication Completion: {device.CommunicationCompletenessPct}%");
                    endedCallback();
                }
                );


        }

        public void UpdateProblemCountTextLine(DiagnosticsViewModel result)
        {
            if (problemCountTextLine == null)
            {
                return;
            }
            // Example: ProblemCount 2 gives "Detected Problems: 2" in bold; bold is not cleared
            // here once set.
            bool noProblems = result.ProblemCount == 0;
            problemCountTextLine.Text = "Detected Problems: " + (noProblems ? "None" : result.ProblemCount.ToString());
            if (!noProblems)
            {
                problemCountTextLine.FontAttributes = FontAttributes.Bold;
            }
        }

        void DiagnoseLANConnectivity(DiagnosticsViewModel result)
        {
            // Only checks that a WiFi profile is present, not that the host is reachable; no WiFi
            // still counts as a problem via UpdateResultLine.
            bool wifi = Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);
            var networkLine = result.Diagnosis.Add();
            UpdateResultLine(result, networkLine, "Local Connectivity: ", wifi, "OK (Wifi)", "Warning. No Wifi Detected");
        }
        void DiagnoseInternetConnectivity(DiagnosticsViewModel result)
        {
            var state = Connectivity.NetworkAccess;
            string line = $"Internet Connectivity: {state.ToString().ToPretty()}";
            var profiles = string.Join(", ", Connectivity.ConnectionProfiles);
            // The profile list is appended in parentheses only when at least one profile is
            // reported.
            if (!string.IsNullOrWhiteSpace(profiles))
            {
                line += $" ({profiles})";
            }
            result.Diagnosis.Add(line);
        }
        void InitPoweredDiagLines(DiagnosticsViewModel result)
        {
            powerTextLine = result.Diagnosis.Add("");
            muteTextLine = result.Diagnosis.Add();
            netUsbPlayInfoTextLine = result.Diagnosis.Add("");
            // Unnamed blank line separating the powered results from the problem summary.
            result.Diagnosis.Add("");
            problemCountTextLine = result.Diagnosis.Add("");
        }
        void DiagnoseWithPowerOn(string host, int msecDelay, MusicCastDevice device, DiagnosticsViewModel result, Action<Action> poweredDiagnostics, Action doneCallback)
        {
            string powerLineFormat = "Power On/Off - ";
            // Titles are shown immediately so the lines are labelled while the timer is pending.
            powerTextLine.Text = powerLineFormat ;
            string muteLineFormat = "Mute On/Off - ";
            muteTextLine.Text = muteLineFormat;

            Device.StartTimer(TimeSpan.FromMilliseconds(msecDelay), () =>
            {
                powerTextLine.Text += "Checking...";
                Task.Run(async () =>
                {
                    // Captured before any command so the final step knows whether to power the
                    // unit back on.
                    bool wasPoweredOn = device.PowerOn;
                    if (wasPoweredOn)
                    {
                        // Standby first so the following power-on is a real transition; a failed
                        // standby only overwrites the line and is not counted as a problem.
                        if(!await SendAction(device, MCActionKind.Standby, result))
                        {
                            powerTextLine.Text = $"Could Not Set Standby";
                        }
                    }

                    // On failure the mute and play-info checks are skipped and the chain ends
                    // here, leaving the mute line with only its title.
                    if(!await SendAction(device, MCActionKind.PowerOn, result))
                    {
                        powerTextLine.Text = $"Could Not Power On";
                        doneCallback?.Invoke();
                    }
                    else
                    {

                        muteTextLine.Text += "Checking...";
                        bool mutedOn = await SendAction(device, MCActionKind.SetMuteOn, result);
                        UpdateResultLine(result, muteTextLine, muteLineFormat, mutedOn, "OK", "Could Not Turn Mute On");
                    
                        // The callback handed to the powered checks undoes mute and power.
                        // DiagnoseWebService calls it once that check has ended, whatever its
                        // result.
                        poweredDiagnostics(async () =>
                        {

                            bool mutedOff = await SendAction(device, MCActionKind.SetMuteOff, result);
                            UpdateResultLine(result, muteTextLine, muteLineFormat, mutedOff, "OK", "Could Not Turn Mute Off");

                            // Full sequence for a unit that started on: standby, power on, mute
                            // on, play info, mute off, standby, power on.
                            bool poweredOff = await SendAction(device, MCActionKind.Standby, result);
                            UpdateResultLine(result, powerTextLine, powerLineFormat, poweredOff, "OK", "Could Not Power Off");

                            if (wasPoweredOn)
                            {
                                if (!await SendAction(device, MCActionKind.PowerOn, result))
                                {
                                    powerTextLine.Text = "Could Not Power On";
                                }
                            }
                            
                            doneCallback?.Invoke();
                        });
                    }
                });
                // Returning false makes the timer fire once.
                return false;
            });
        }

        void UpdateResultLine(DiagnosticsViewModel result, ObservableLineViewModel textLine, string title, bool success, string ok, string failure)
        {
            // Example: title "Mute On/Off - ", success false, failure "Could Not Turn Mute Off"
            // gives "Mute On/Off - Could Not Turn Mute Off", bold, and one more problem.
            textLine.Text = title + (success ? ok : failure);
            if (!success)
            {
                textLine.FontAttributes = FontAttributes.Bold;
                // Checks finish on concurrent thread-pool tasks and ++ is not atomic, so the count
                // is updated under a lock on the shared view model.
                lock (result)
                {
                    result.ProblemCount++;
                }
                UpdateProblemCountTextLine(result);
            }
        }

        async Task<bool> SendAction(MusicCastDevice device, MCActionKind action, DiagnosticsViewModel result)
        {
            // Each command adds its own progress line before it is sent.
            result.Progress.Add("  Sending: " + action.ToString().ToPretty());

            var store = ServiceFactory.Current.GetMusicCastDeviceStore();
            var ds = new ActionDispatchService(App.VersionFunctions.UserNotifications);

            // The single action is wrapped in a one-action WeeklyActionPattern so it goes through
            // the normal dispatch path to the device with this ID.
            List<MCSendCommand> replies = await ds.SendPatternsToDevice(device.ID, store, new List<WeeklyActionPattern> { new WeeklyActionPattern { Actions = new List<MCActionKind> { action } } }, true);
            if (replies == null)
            {
                result.Progress.Add($"   Reply Missing", FontAttributes.Bold);
                return false;
            }
            // Example output: "Kind:Success. Kind:<response text>", where non-zero codes show the
            // device's text.
            string replieResult = string.Join(". ", replies.Select(c => c.Kind.ToString().ToPretty() + ":" + (c.ResponseCode == 0 ? "Success" : c.ResponseText)));
            result.Progress.Add(replieResult);
            // Success needs every reply to have code 0; an empty reply list also counts as success
            // because All is true on no elements.
            return replies.All(c => c.ResponseCode == 0);
        }

        void CheckField<T>(T obj, Func<T, string> getFieldName, ref string text)
        {
            var name = getFieldName(obj);
            // The name must be a public field, read by reflection; interpolation turns a null
            // value into an empty string, so null, empty and whitespace all count as missing.
            var missingText = string.IsNullOrWhiteSpace($"{obj.GetType().GetField(name).GetValue(obj)}") ? $"{name} Missing" : "";
            if (!string.IsNullOrWhiteSpace(missingText))
            {
                // A separator is added only when earlier text exists, giving e.g. "input Missing,
                // playback Missing".
                if (!string.IsNullOrWhiteSpace(text))
                {
                    text = text.AppendIfNotEmpty(", ");
                }
                text += missingText;
            }
        }
        void CheckArrayNotEmpty<T>(T[] obj, string fieldName, ref string text)
        {
            // The message names the element type T rather than the field, e.g. "<T> Missing" for
            // null and "<T> List is Empty" for no elements.
            if(obj == null)
            {
                text = text.AppendIfNotEmpty(", ");
                text += $"{typeof(T).Name} Missing";
                return;
            }
            if(obj.Length == 0)
            {
                text = text.AppendIfNotEmpty(", ");
                text += $"{typeof(T).Name} List is Empty";
                return;
            }
        }
        void DiagnoseNetUsbPlayInfo(string host, int msecDelay, MusicCastDevice device, DiagnosticsViewModel result, ObservableLineViewModel existingTextLine, Action callback)
        {

            DiagnoseWebService(host, msecDelay, "NetUsbPlayInfo", result,
                async (svc) => device.NetUsbPlayInfo = await svc.GetNetUSBPlayInfoAsync(),
                (reply) =>
                {
                    var text = string.Empty;
                    // Each checker returns an empty string when nothing is missing; any text
                    // becomes the line's failure message.
                    CheckField(reply, (r) => nameof(r.input), ref text);
                    CheckField(reply, (r) => nameof(r.playback), ref text);
                    return text;
                }, existingTextLine, callback);
        }
        void DiagnoseNetUsbPresetInfo(string host, int msecDelay, MusicCastDevice device, DiagnosticsViewModel result)
        {

            DiagnoseWebService(host, msecDelay, "NetUsbPresetInfo", result,
                async (svc) => device.NetUsbPresetInfo = await svc.GetNetUSBPresetInfoAsync(),
                (reply) =>
                {
                    var text = string.Empty;
                    CheckArrayNotEmpty(reply.preset_info, nameof(reply.preset_info), ref text);
                    return text;
                });
        }
        void DiagoseFeatures(string host, int msecDelay, MusicCastDevice device, DiagnosticsViewModel result)
        {

            DiagnoseWebService(host, msecDelay, "Features", result,
                async (svc) => device.Features = await svc.GetFeaturesAsync(),
                (reply) =>
                {
                    var text = string.Empty;
                    CheckField(reply, (r) => nameof(r.zone), ref text);
                    // If reply.system is null this throws, and DiagnoseWebService reports it as an
                    // exception line.
                    CheckArrayNotEmpty(reply.system.input_list, nameof(reply.system.input_list), ref text);
                    return text;
                });
        }

        void DiagnoseDeviceInfo(string host, int msecDelay, MusicCastDevice device, DiagnosticsViewModel result)
        {

            DiagnoseWebService(host, msecDelay, "DeviceInfo", result,
                async (svc) => device.DeviceInfo = await svc.GetDeviceInfoAsync(),
                (reply) =>
                {
                    var text = string.Empty;
                    CheckField(reply, (r) => nameof(r.device_id), ref text);
                    CheckField(reply, (r) => nameof(r.model_name), ref text);
                    CheckField(reply, (r) => nameof(reply.system_id), ref text);
                    return text;
                });
        }

        void DiagnoseStatusInfo(string host, int msecDelay, MusicCastDevice device, DiagnosticsViewModel result)
        {
            DiagnoseWebService(host, msecDelay, "StatusInfo", result,
                async (svc) => device.StatusInfo = await svc.GetStatusInfoAsync(),
                (reply) =>
                {
                    var text = string.Empty;
                    CheckField(reply, (r) => nameof(r.power), ref text);
                    CheckField(reply, (r) => nameof(r.input), ref text);
                    CheckField(reply, (r) => nameof(r.max_volume), ref text);
                    return text;
                });
        }

        void DiagnoseNetworkStatus(string host, int msecDelay, MusicCastDevice device, DiagnosticsViewModel result)
        {
            DiagnoseWebService(host, msecDelay, "NetworkStatus", result,
                async (svc) => device.NetworkStatus = await svc.GetNetworkStatusAsync(),
                (reply) =>
                {
                    var text = string.Empty;
                    CheckField(reply, (r) => nameof(r.network_name), ref text);
                    CheckField(reply, (r) => nameof(r.ip_address), ref text);
                    CheckField(reply, (r) => nameof(r.mac_address), ref text);
                    CheckField(reply, (r) => nameof(r.dns_server_1), ref text);
                    CheckField(reply, (r) => nameof(r.default_gateway), ref text);
                    return text;
                });
        }

        /// <summary>
        /// Shared driver for every web-service check: reserve or reuse a line, then after the delay
        /// call the service, check the reply, and write OK or the failure text; doneCallback is
        /// invoked on the null, checked and exception paths alike.
        /// </summary>
        void DiagnoseWebService<T>(string host, int msecDelay, string webServiceName, DiagnosticsViewModel result, 
            Func<MusicCastDeviceService, Task<T>> callWebService, Func<T, string> checkWebServiceReply, 
            ObservableLineViewModel existingTextLine = null, Action doneCallback = null)
        {
            string lineFormat = webServiceName + " - ";
            // An existing line is passed by the play-info check so it fills the slot reserved by
            // InitPoweredDiagLines.
            var textLine = existingTextLine ?? result.Diagnosis.Add();
            textLine.Text = lineFormat;

            Device.StartTimer(TimeSpan.FromMilliseconds(msecDelay), () =>
            {
                Task.Run(async () =>
                {
                    try
                    {

                        textLine.Text += "Checking...";
                        var svc = new MusicCastDeviceService(host);
                        var reply = await callWebService(svc);
                        // A null reply is reported before the checker runs, so checkers can assume
                        // a non-null reply.
                        bool nonNull = reply != null;
                        if (!nonNull)
                        {
                            UpdateResultLine(result, textLine, lineFormat, nonNull, "OK", "Reply From Web Service Missing");
                            doneCallback?.Invoke();
                            return;
                        }

                        string text = checkWebServiceReply(reply);
                        // Success means the checker found nothing missing, i.e. returned empty or
                        // whitespace.
                        bool success = string.IsNullOrWhiteSpace(text);
                        UpdateResultLine(result, textLine, lineFormat, success, $"OK", text);

                        doneCallback?.Invoke();
                    }
                    catch (Exception e)
                    {
                        // Any exception from the call or the checker becomes a failure line with
                        // the exception type's full name and its message, so one bad query does
                        // not stop the rest.
                        UpdateResultLine(result, textLine, lineFormat, false, $"OK", $"{e.GetType()}:{e.Message}");
                        doneCallback?.Invoke();
                    }
                });
                // One-shot timer, as in DiagnoseWithPowerOn.
                return false;
            });
        }
    }
}
