using MusicCastScheduler.Models;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace MusicCastScheduler.Services
{
    /// <summary>
    /// Thin client for the players' HTTP control interface: each query sends a GET to a fixed path
    /// under Host and parses the JSON body.
    /// </summary>
    public class MusicCastDeviceService
    {
        /// <summary>
        /// Both templates assume the player sits on the 192.168.0.x subnet; {0} is the last octet.
        /// </summary>
        public const string LANIp = "192.168.0.{0}";
        public const string LANUri = "http://192.168.0.{0}/";
        public string Host { get; private set; }
        public MusicCastDeviceService(int ip)
        {
            Host = String.Format(LANUri, ip);
        }
        /// <summary>
        /// Uses the address the device reported in its network status, so that status must already
        /// be loaded.
        /// </summary>
        public MusicCastDeviceService(MusicCastDevice device)
            : this(device.NetworkStatus.ip_address)
        {
        }
        public MusicCastDeviceService(string host)
        {
            // Accepts either a bare host or a full URL; a bare host gains a scheme and a trailing
            // slash so that command paths can be appended directly.
            Host = host.StartsWith("http", StringComparison.InvariantCultureIgnoreCase) ? host : "http://" + host + "/";
        }

        public async Task<MCNetworkStatus> GetNetworkStatusAsync()
        {
            // A null reply means no HTTP response; a non-OK reply arrives as the status name text,
            // which then fails to parse as JSON.
            var json = await SendAsync(GetNetworkStatus);
            if (json == null) return null;
            return DeserializeJson<MCNetworkStatus>(json);
        }

        public async Task<MCDeviceInfo> GetDeviceInfoAsync()
        {
            var json = await SendAsync(GetDeviceInfo);
            if (json == null) return null;
            return DeserializeJson<MCDeviceInfo>(json);
        }

        public async Task<MCStatusInfo> GetStatusInfoAsync()
        {
            var json = await SendAsync(GetStatusInfo_MainZone);
            if (json == null) return null;
            return DeserializeJson<MCStatusInfo>(json);
        }

        internal async Task<MCFeatures> GetFeaturesAsync()
        {
            var json = await SendAsync(GetAvailableDeviceFeatures);
            if (json == null) return null;
            return DeserializeJson<MCFeatures>(json);
        }
        internal async Task<MCNetUsbPresetInfo> GetNetUSBPresetInfoAsync()
        {
            var json = await SendAsync(NetUsbGetPresetInfo);
            if (json == null) return null;
            return DeserializeJson<MCNetUsbPresetInfo>(json);
        }
        internal async Task<MCNetUsbPlayInfo> GetNetUSBPlayInfoAsync()
        {
            var json = await SendAsync(NetUsbGetPlayinginfo);
            if (json == null) return null;
            return DeserializeJson<MCNetUsbPlayInfo>(json);
        }

        /// <summary>
        /// Parse errors are rethrown with the target type name and the raw body, so a failed reply
        /// shows what the device actually sent.
        /// </summary>
        private static T DeserializeJson<T>(string status)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(status);
            }
            catch (Exception ex) { 
                throw new Exception(typeof(T).Name + ":" + status, ex); 
            }
        }

        /// <summary>
        /// Returns the body on 200, the status code name on any other status, and null only when no
        /// response object exists. Network failures propagate as exceptions from GetAsync.
        /// </summary>
        public async Task<string> SendAsync(string cmd)
        {
            // A new client per call keeps each request independent; every command is a plain GET,
            // including those that change state.
            using (var client = new HttpClient())
            {
                // Host already ends with "/", so command paths must not start with one.
                var uri = Host + cmd;
                var response = await client.GetAsync(uri);
                if (response == null) return null;
                if (response.StatusCode != HttpStatusCode.OK) return response.StatusCode.ToString();
                return await response.Content.ReadAsStringAsync();
            }
        }

        public const string GetDeviceInfo = "YamahaExtendedControl/v1/system/getDeviceInfo";
        public const string GetAvailableDeviceFeatures = "YamahaExtendedControl/v1/system/getFeatures";
        public const string GetNetworkStatus = "YamahaExtendedControl/v1/system/getNetworkStatus";
        public const string GetFunctionStatus = "YamahaExtendedControl/v1/system/getFuncStatus";
        public const string GetLocationInfoAndZoneList = "YamahaExtendedControl/v1/system/getLocationInfo";

        //GetStatusInfo returns the current state of the main zone. 
        //This API can act as a behavioral indicator 
        //because the information obtained is updated to reflect the changes in response to the user's operation.
        //This API also returns 'actual_volume', which is obtained from the application.
        public const string GetStatusInfo_MainZone = "YamahaExtendedControl/v1/main/getStatus";
        /// <summary>
        /// {0} is a zone name such as ZoneMain; the _MainZone variants hard-code "main".
        /// </summary>
        public const string GetStatusInfo_Zone = "YamahaExtendedControl/v1/{0}/getStatus";

        //Gets list of supported SOUND PROGRAMS.
        public const string GetSoundProgramList_MainZone = "YamahaExtendedControl/v1/main/getSoundProgramList";
        public const string GetSoundProgramList_Zone = "YamahaExtendedControl/v1/{0}/getSoundProgramList";

        /// <summary>
        /// Commands below change device state even though they are sent as GET requests.
        /// </summary>
        public const string AutoPowerStandbyEnable = "YamahaExtendedControl/v1/system/setAutoPowerStandby?enable=true";
        public const string AutoPowerStandbyDisable = "YamahaExtendedControl/v1/system/setAutoPowerStandby?enable=false";

        public const string PowerOn = "YamahaExtendedControl/v1/main/setPower?power=on";
        public const string Standby = "YamahaExtendedControl/v1/main/setPower?power=standby";
        /// <summary>
        /// Toggle flips the current power state, so the result depends on what the player was doing
        /// before.
        /// </summary>
        public const string PowerToggle_Zone = "YamahaExtendedControl/v1/{0}/setPower?power=toggle";
        public const string PowerToggle_MainZone = "YamahaExtendedControl/v1/main/setPower?power=toggle";

        public const string SetSleepTimerFor60Minutes = "YamahaExtendedControl/v1/main/setSleep?sleep=60";
        public const string CancelSleepTimer = "YamahaExtendedControl/v1/main/setSleep?sleep=0";

        /// <summary>
        /// Each input command's constant name matches an input action name, and the immitation step
        /// relies on that to map a reported input to an action.
        /// </summary>
        public const string Input_NetRadio= "YamahaExtendedControl/v1/main/setInput?input=net_radio";
        public const string Input_Napster = "YamahaExtendedControl/v1/main/setInput?input=napster";
        public const string Input_Spotify = "YamahaExtendedControl/v1/main/setInput?input=spotify";
        public const string Input_Juke = "YamahaExtendedControl/v1/main/setInput?input=juke";
        public const string Input_Qobuz = "YamahaExtendedControl/v1/main/setInput?input=qobuz";
        public const string Input_Tidal = "YamahaExtendedControl/v1/main/setInput?input=tidal";
        public const string Input_Deezer = "YamahaExtendedControl/v1/main/setInput?input=deezer";
        public const string Input_Server = "YamahaExtendedControl/v1/main/setInput?input=server";
        public const string Input_Bluetooth = "YamahaExtendedControl/v1/main/setInput?input=bluetooth";
        public const string Input_Airplay = "YamahaExtendedControl/v1/main/setInput?input=airplay";
        public const string Input_MusicCastLink = "YamahaExtendedControl/v1/main/setInput?input=mc_link";
        public const string Input_Tuner = "YamahaExtendedControl/v1/main/setInput?input=tuner";

        //Some inputs automatically start to play a music source when you select them. 
        //For example, if you select \"spotify\" as an input, Spotify Connect automatically starts playback. 
        //To prevent this, use the \"mode=autoplay_disabled\" parameter 
        //of the setInput request, to prevent playback from starting automatically.
        public const string DisableAutoPlayParameter = "&mode=autoplay_disabled";

        /// <summary>
        /// These change commands are bound to the usb input only.
        /// </summary>
        public const string PrepareInputChange_MainZone = "YamahaExtendedControl/v1/main/prepareInputChange?input=usb";
        public const string PrepareInputChange_Zone = "YamahaExtendedControl/v1/{0}/prepareInputChange?input=usb";

        public const string SetSoundProgram_Zone = "YamahaExtendedControl/v1/{0}//setSoundProgram?program=vienna";
        public const string SetSoundProgram_MainZone = "YamahaExtendedControl/v1/main//setSoundProgram?program=vienna";

        //From MusicCast - Network Module (Expanded System Control Functions) Specifications (v1.06).pdf
        public const string DirectVolume_Num = "YamahaExtendedControl/v1/main/setVolume?volume={0}";
        public const string VolInc = "YamahaExtendedControl/v1/main/setVolume?volume=up";
        public const string VolDec = "YamahaExtendedControl/v1/main/setVolume?volume=down";
        /// <summary>
        /// The step variants move the volume relative to its current level by the given count.
        /// </summary>
        public const string VolIncSteps_Num = "YamahaExtendedControl/v1/main/setVolume?volume=up&step={0}";
        public const string VolDecSteps_Num = "YamahaExtendedControl/v1/main/setVolume?volume=down&step={0}";
        public const string SetMuteOn = "YamahaExtendedControl/v1/main/setMute?enable=true";
        public const string SetMuteOff = "YamahaExtendedControl/v1/main/setMute?enable=false";

        public const string DirectVolume_ZoneNum = "YamahaExtendedControl/v1/{0}/setVolume?volume={1}";
        public const string VolInc_Zone = "YamahaExtendedControl/v1/{0}/setVolume?volume=up";
        public const string VolDec_Zone = "YamahaExtendedControl/v1/{0}/setVolume?volume=down";
        public const string VolIncSteps_ZoneNum = "YamahaExtendedControl/v1/{0}/setVolume?volume=up&step={1}";
        public const string VolDecSteps_ZoneNum = "YamahaExtendedControl/v1/{0}/setVolume?volume=down&step={1}";
        public const string SetMuteOn_Zone = "YamahaExtendedControl/v1/{0}/setMute?enable=true";
        public const string SetMuteOff_Zone = "YamahaExtendedControl/v1/{0}/setMute?enable=false";

        /// <summary>
        /// Tuner presets take a zone name and a preset number, and this one is limited to the FM
        /// band.
        /// </summary>
        public const string TunerRecallPreset_ZoneNum = "YamahaExtendedControl/v1/tuner/recallPreset?zone={0}&band=fm&num={1}";
        public const string TunerNextPreset = "YamahaExtendedControl/v1/tuner/switchPreset?dir=next";
        public const string TunerPreviousPreset = "YamahaExtendedControl/v1/tuner/switchPreset?dir=previous";
        public const string TunerStorePreset = "YamahaExtendedControl/v1/tuner/storePreset?num={0}";
        public const string TunerGetPresetInfo = "YamahaExtendedControl/v1/tuner/getPresetInfo?band=fm";
        public const string TunerGetPlayingInfo = "YamahaExtendedControl/v1/tuner/getPlayInfo";
        /// <summary>
        /// The frequency is given in kHz and is fixed in the text, so 87500 means 87.5 MHz.
        /// </summary>
        public const string TunerSetFrequencyWhereNumRepresentsFrequencyInKHz = "YamahaExtendedControl/v1/tuner/setFreq?band=fm&tuning=direct&num=87500";
        public const string TunerNextDABService = "YamahaExtendedControl/v1/tuner/setDabService?dir=next";
        public const string TunerPreviousDABService = "YamahaExtendedControl/v1/tuner/setDabService?dir=previous";

        public const string NetUsbGetPresetInfo = "YamahaExtendedControl/v1/netusb/getPresetInfo";
        public const string NetUsbGetPlayinginfo = "YamahaExtendedControl/v1/netusb/getPlayInfo";
        public const string GetStreamingAccountStatus = "YamahaExtendedControl/v1/netusb/getAccountStatus";
        /// <summary>
        /// Net/USB presets are recalled by number for a given zone; ImmitationService selects
        /// presets by name through its own action instead.
        /// </summary>
        public const string RecallPreset_ZoneNum = "YamahaExtendedControl/v1/netusb/recallPreset?zone={0}&num={1}";
        public const string StorePreset_Num = "YamahaExtendedControl/v1/netusb/storePreset?num={0}";
        public const string Stop = "YamahaExtendedControl/v1/netusb/setPlayback?playback=stop";
        public const string Play = "YamahaExtendedControl/v1/netusb/setPlayback?playback=play";
        public const string Previous = "YamahaExtendedControl/v1/netusb/setPlayback?playback=previous";
        public const string Next = "YamahaExtendedControl/v1/netusb/setPlayback?playback=next";
        public const string FastRewindStart = "YamahaExtendedControl/v1/netusb/setPlayback?playback=fast_reverse_start";
        public const string FastRewindStop = "YamahaExtendedControl/v1/netusb/setPlayback?playback=fast_reverse_end";
        public const string FastForwardStart = "YamahaExtendedControl/v1/netusb/setPlayback?playback=fast_forward_start";
        public const string FastForwardStop = "YamahaExtendedControl/v1/netusb/setPlayback?playback=fast_forward_end";
        public const string RepeatToggle = "YamahaExtendedControl/v1/netusb/toggleRepeat";
        public const string ShuffleToggle = "YamahaExtendedControl/v1/netusb/toggleShuffle";

        /// <summary>
        /// Index, size and language are fixed, so this always reads the same window of eight
        /// entries.
        /// </summary>
        public const string GetListInfoMetaData = "YamahaExtendedControl/v1/netusb/getListInfo?input=usb&index=32&size=8&lang=en";

        /// <summary>
        /// Pass this as the zone name to the _Zone templates to address the main zone.
        /// </summary>
        public const string ZoneMain = "main";

        //Get metadata = Song etc.
        //This request will return list information for the selected input
        //The response will not be immediate.
        //When you make the request, you will see the response:
        //{"response_code": 3}
        //Call this request again after 15 ms to obtain the list information.
        //See sample request and response on the next page.
        //See sample request and response on the next page.
        //Possible Load Statuses and Response Codes
        //0 Idle
        //1 Loading
        //2 Error_Time_Out: Load error. Process timeout.
        //3 Loaded
        //4 Error_Unreachable: Load error. Unable to connect to server.
        //5 Error_Syntax: Load error. Format error.
        //6 Error_Media: Load error. Serious error that requires support: For TUNER function -
        //Error_Antenna_Problem. (External Integration only)
        //7 Error_Invalid: Load error. Content error.
        //10 Error_Internal_Data: Load error. Internal data error.
        //11 Error_System_Busy: Load error. Could not connect to the DAB server.
        //12 Error_Auth_Token: API access error.
        //13 Error_kONKYO_Not_Reg: Can not be used in this region.
        //14 Error_kONKYO_Not_Active: Can not be used during trial period
        //99 Error_Other: Load error. Other errors.
    }
}
