/*
 * Enumerations for device actions and menu pages. Values are implicit from zero in declaration
 * order, so inserting a member renumbers every later one.
 */
namespace MusicCastScheduler.Models
{
    public enum MCActionKind
    {
        None, Standby, PowerOn, IfNotAlreadyPoweredOn, 
        Input_NetRadio, Input_Bluetooth, Input_Server, Input_Airplay, 
        Input_Spotify, Input_Napster, Input_Juke, Input_Qobuz, 
        Input_Tidal, Input_Deezer, Input_MusicCastLink, Input_Tuner, 
        TunerNextPreset, TunerPreviousPreset, 

        /// <summary>
        /// Volume members step by five from 00 to 40; the numbered preset members run 01 to 10.
        /// </summary>
        SetMuteOn, SetMuteOff, SetVolume_00, SetVolume_05, SetVolume_10, 
        SetVolume_15, SetVolume_20, SetVolume_25, SetVolume_30, SetVolume_35, 
        SetVolume_40, NetworkUsbStop, NetworkUsbPlay, NetworkUsbSetPreset_01, 
        NetworkUsbSetPreset_02, NetworkUsbSetPreset_03, NetworkUsbSetPreset_04, 
        NetworkUsbSetPreset_05, NetworkUsbSetPreset_06, NetworkUsbSetPreset_07, 
        NetworkUsbSetPreset_08, NetworkUsbSetPreset_09, NetworkUsbSetPreset_10,
        NetworkUsbSetRandomPreset, NetworkUsbSetPresetByName
    }

    public enum MenuItemType
    {
        /// <summary>
        /// Devices is pinned to zero; the rest follow in order up to ErrorLog as six.
        /// </summary>
        Devices = 0,
        Settings,
        ActionLog,
        Tests,
        About,
        Tools,
        ErrorLog
    }

}
