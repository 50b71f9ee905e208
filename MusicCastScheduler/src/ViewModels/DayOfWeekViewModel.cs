/*
 * Exposes one weekday of a shared Days object as a bindable check box, so several of these views
 * over the same Days edit one set of flags.
 */
using System;
using MusicCastScheduler.Models;
using Newtonsoft.Json;
using static Loft.Tools.General.ThrowHelper;

namespace MusicCastScheduler.ViewModels
{
    public class DayOfWeekViewModel
    {
        public DayOfWeek DayOfWeek { get; private set; }

        Days _days;

        public bool Checked
        {
            get { return _days[DayOfWeek]; }
            set { _days[DayOfWeek] = value; }
        }

        public DayOfWeekViewModel(Days days, DayOfWeek dayOfWeek)
        {
            _days = ThrowIfNull(days, nameof(days), null);
            DayOfWeek = dayOfWeek;
        }

    }
}
