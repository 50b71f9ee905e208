/*
 * Wraps a MusicCastDevice for display. Text, colours and online state are read from Item on each
 * access, and Refresh raises change notifications so bound views re-read them. The detail lists
 * are rebuilt on every get, from app settings and communication history or from the edition hooks.
 */
using MusicCastScheduler.ViewModels;
using MusicCastScheduler.Tools;
using Loft.Tools.General;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MusicCastScheduler.Models
{
    public class DeviceViewModel : BaseViewModel
    {
        /// <summary>
        /// Only set by the constructor; From passes the device's ID.
        /// </summary>
        public string ID { get; } = string.Empty;
        public MusicCastDevice Item;

        private string _text = string.Empty;
        public string Text
        {
            // Falls back to Item.Text only when _text is null. It starts as string.Empty, so the
            // fallback applies only once null is assigned, as From does through the constructor.
            get => _text ?? Item?.Text;
            set => SetProperty(ref _text, value);
        }

        private string _description = string.Empty;
        public string Description
        {
            get => _description ?? Item?.Description;
            set => SetProperty(ref _description, value);
        }
        public string SimpleDescription => Item?.SimpleDescription;


        public string Icon { get; set; }
        public bool ShowIcon { get; set; }

        public bool IsSticky { get; set; }

        /// <summary>
        /// Reports offline when no device is attached.
        /// </summary>
        public bool Online => Item?.Online ?? false;

        public Color TextColor
        {
            // Power is checked before Online, so a powered device shows white even if Online is
            // false. Otherwise online is light gray and offline gray.
            get
            {
                if (Item == null) return Color.LightGray;
                if (Item.PowerOn) return Color.White;
                if (Item.Online) return Color.LightGray;
                return Color.Gray;
            }
        }

        public Color IconColor
        {
            get
            {
                if (Item == null) return Color.LightGray;
                if (Item.Online) return Color.LightGray;
                return Color.DarkGray;
            }
        }

        /// <summary>
        /// SimpleDescription, Icon and ShowIcon get no notification here, so bindings to them are
        /// not refreshed by this call.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged(nameof(Text));
            OnPropertyChanged(nameof(Description));

            OnPropertyChanged(nameof(IsSticky));
            OnPropertyChanged(nameof(Online));
            OnPropertyChanged(nameof(TextColor));
            OnPropertyChanged(nameof(IconColor));
        }

        #region Device Info

        public List<FormattedLineViewModel> ScheduleDetails
        {
            get
            {
                var result = new List<FormattedLineViewModel>();
                // Needs Item and its NetworkStatus to be non-null, or this throws
                // NullReferenceException. The network name, not ID, is the key for the history and
                // schedule lookups.
                GetSchedulerDetails(Item.NetworkStatus.network_name, result);
                return result;
            }
        }

        public List<FormattedLineViewModel> DeviceInfoDetails
        {
            get
            {
                var result = new List<FormattedLineViewModel>();
                App.VersionFunctions.PremiumDeviceViewModel(Item, result);
                return result;
            }
        }


        public bool ScheduleSummaryAvailable => true;
        /// <summary>
        /// Device info, diagnosis and imitation are offered only when the edition is not Lite; the
        /// schedule summary is always offered.
        /// </summary>
        public bool DeviceInfoAvailable => !App.VersionFunctions.IsLite;
        public bool DiagnoseAvailable => !App.VersionFunctions.IsLite;
        public bool ImmitateAvailable => !App.VersionFunctions.IsLite;

        public DiagnosticsViewModel Diagnostics { get; set; } = new DiagnosticsViewModel();

        public void StartDiagnosis(Action endedCallback)
        {
            // Uses the device's IP address as the host, so Item and its NetworkStatus must be set.
            App.VersionFunctions.StartDiagnosis(ID, Item.NetworkStatus.ip_address, Diagnostics, endedCallback);
        }

        #endregion

        public DeviceViewModel(string id, string text, string description)
        {
            ID = id;
            Text = text;
            Description = description;
        }


        /// <summary>
        /// DateTime.MinValue marks a device never controlled, shown as "(Never)".
        /// </summary>
        private string LastControlled(string id)
        {
            var dt = App.CommunicationStatus.GetLastDate(id);
            if (dt != DateTime.MinValue)
                return dt.ToString(DateTools.FullFormat);
            else
                return "(Never)";

        }

        private string GetDeviceSchedules(string id)
        {
            // The query is deferred, so Count and Select each scan the settings again. With no
            // match it returns "(None)"; otherwise the names are joined, e.g. "Morning, Evening".
            var schedules = App.Settings.Schedules.Where(s => s.DeviceIDs.Contains(id));
            if (schedules.Count() == 0)
                return "(None)";
            else
                return string.Join(", ", schedules.Select(s => s.Name));
        }

        /// <summary>
        /// Collects the weekly patterns of every schedule that lists this ID. If a pattern belongs
        /// to two such schedules, it appears twice.
        /// </summary>
        private List<string> GetAllPatterns(string id)
        {
            var weeklyPatterns =
                App.Settings.Schedules.Where(s => s.DeviceIDs.Contains(id))
                .SelectMany(s => s.WeeklyPatterns);

            var result = new List<string>();

            if (weeklyPatterns.Count() == 0)
            {
                result.Add("(None)");
                return result;
            }

            // Output opens with a blank line, then three lines per pattern. For one pattern: "",
            // "<time> <days>", "> <actions>", "".
            result.Add("");
            foreach (var weeklyPattern in weeklyPatterns)
            {
                var timeOfDay = weeklyPattern.TimeOfDay.ToString(DateTools.TimeSpanFormatCompact)
                    + " " + string.Join(", ", weeklyPattern.Days.ToDaysOfWeek());

                var actions = string.Join(", ", weeklyPattern.Actions.Select(a => a.ToString().ToPretty()));

                result.Add(timeOfDay);
                result.Add("> " + actions);
                result.Add("");
            }
            return result;
        }

        /// <summary>
        /// Each string goes through FormattedLineListExt.Add; only the device ID line is bold.
        /// </summary>
        private void GetSchedulerDetails(string id, List<FormattedLineViewModel> result)
        {
            result.Add("Device ID:" + id, FontAttributes.Bold);
            result.Add("Last controlled:" + LastControlled(id));

            result.Add("Targeted by these setting schedules:");
            result.Add(GetDeviceSchedules(id));

            result.Add("Scheduled communication for this device:");
            foreach (var s in GetAllPatterns(id))
                result.Add(s);
            result.Add(string.Empty);
        }


        public static DeviceViewModel From(MusicCastDevice device)
        {
            // Text and description are null so their getters read from the device.
            return new DeviceViewModel(device.ID, null, null)
            {
                Item = device,
                Icon = Icons.Cube,
                ShowIcon = true,
            };
        }

    }
}
