/*
 * Edits one WeeklyActionPattern. Days holds a checkbox per DayOfWeek and Actions one per
 * MCActionKind except None, each bound to the pattern's own lists, so ticking a box edits the
 * model directly. Text and Description are recomputed from those checkboxes on every read.
 * PresetsAvailable draws preset names from the parent schedule's devices.
 * UpdatePresetSelectorVisible must be called after action changes for the preset picker to follow
 * the set-preset-by-name action.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Xamarin.Forms;

using MusicCastScheduler.Models;

using MusicCastScheduler.Tools;
using System.ComponentModel;

namespace MusicCastScheduler.ViewModels
{
    public class WeeklyPatternViewModel : BaseViewModel
    {
        internal bool IsNew = false;
        public WeeklyActionPattern Item { get; private set; }
        public ScheduleViewModel Parent { get; private set; }
        public List<DayOfWeekViewModel> Days { get; private set; } = new List<DayOfWeekViewModel>();
        public List<MCActionKindViewModel> Actions { get; private set; } = new List<MCActionKindViewModel>();
        public string Text
        {
            get {
                var selectedDays = Days.Where(d => d.Checked).Select(d => d.DayOfWeek).ToList();
                // Example: 7:05 with Monday and Friday checked gives "0705 Monday, Friday"; days
                // appear in enum order, starting with Sunday.
                return $"{TimeOfDay.ToString(DateTools.TimeSpanFormatCompact)} {String.Join(", ", selectedDays)}";
            }
        }
        public string Description
        {
            get
            {
                var selectedActions = Actions.Where(a => a.Checked).Select(a => a.Text).ToList();
                return String.Join(", ", selectedActions);
            }
        }
        public TimeSpan TimeOfDay { get => Item.TimeOfDay; set => Item.TimeOfDay = value; }
        public bool presetSelectorVisible = false;
        public bool PresetSelectorVisible
        {
            get
            {
                return presetSelectorVisible;
            }
            set
            {
                presetSelectorVisible = value;
                OnPropertyChanged();
            }
        }
        public List<string> PresetsAvailable
        {
            get
            {
                // Flattens every preset entry's text across all devices with presets and drops
                // duplicates, keeping first-seen order; presets "Jazz", "News" on one device and
                // "News" on another give ["Jazz", "News"].
                return Parent.DevicesWithPresets.Select(d=>d.Item.NetUsbPresetInfo).SelectMany(p=>p.preset_info).Select(p=>p.text).Distinct().ToList();
            }
        }
        public string PresetSelected { get => Item.PresetSelected; set => Item.PresetSelected = value; }

        internal void UpdatePresetSelectorVisible()
        {
            // Null when that kind is not offered, which hides the selector.
            var netUsbPresetAction = Actions.SingleOrDefault(a => a.Kind == MCActionKind.NetworkUsbSetPresetByName);
            PresetSelectorVisible = netUsbPresetAction != null && netUsbPresetAction.Checked;
        }

        public WeeklyPatternViewModel(ScheduleViewModel schedule, WeeklyActionPattern item, bool isNew)
        {
            Parent = schedule;
            Item = item;
            IsNew = isNew;
            TimeOfDay = item.TimeOfDay;
            foreach (DayOfWeek d in Enum.GetValues(typeof(DayOfWeek)))
            {
                Days.Add(new DayOfWeekViewModel(item.Days, d));
            }
            foreach (MCActionKind a in Enum.GetValues(typeof(MCActionKind)))
            {
                // None is never offered as a choice.
                if (a != MCActionKind.None)
                {
                    Actions.Add(new MCActionKindViewModel(item.Actions, a));
                }
            }
        }
    }
}
