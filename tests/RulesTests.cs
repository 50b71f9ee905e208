/*
 * Tests small rules that involve no speaker: naming imported schedules, reading a speaker's reply,
 * whether a pattern falls in a time interval, building zone volume commands and storing weekdays
 * as seven flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicCastScheduler.Models;
using MusicCastScheduler.Services;
using MusicCastScheduler.Views;
using Xunit;

public class RulesTests : AppTest
{
    [Fact]
    public void ImportAppendGivesEachScheduleAFreeName()
    {
        var settings = new Settings();
        settings.Schedules.Add(new Schedule { Name = "Morning" });
        settings.Schedules.Add(new Schedule { Name = "Morning 1" });

        // Morning and Morning 1 are taken. The first imported Morning gets the lowest free number,
        // 2; Evening is free and kept; the second Morning gets 3. All are appended in import
        // order.
        new Importer().ImportAppend(new List<Schedule> { new Schedule { Name = "Morning" }, new Schedule { Name = "Evening" }, new Schedule { Name = "Morning" } }, settings);

        Assert.Equal(new[] { "Morning", "Morning 1", "Morning 2", "Evening", "Morning 3" }, settings.Schedules.Select(s => s.Name));
    }

    /// <summary>
    /// A reply holding only response_code gives that code, with its meaning after a dash or ? when
    /// the code is unknown. Any other reply, whether JSON with more fields, not JSON or null, gives
    /// -1 and the reply text as it came.
    /// </summary>
    [Theory]
    [InlineData("{\"response_code\":0}", 0, "0-Successful request")]
    [InlineData("{\"response_code\":42}", 42, "42-?")]
    [InlineData("{\"response_code\":0,\"power\":\"on\"}", -1, "{\"response_code\":0,\"power\":\"on\"}")]
    [InlineData("NotFound", -1, "NotFound")]
    [InlineData(null, -1, null)]
    public void ResponseCodeAndTextComeFromTheReply(string reply, int code, string text)
    {
        var command = new MCSendCommand(1, MCActionKind.PowerOn, "cmd", true) { Response = reply };

        Assert.Equal(code, command.ResponseCode);
        Assert.Equal(text, command.ResponseText);
    }

    [Fact]
    public void APatternIsInAnIntervalThatHoldsOneOfItsTimes()
    {
        var pattern = new WeeklyActionPattern(Days.WeekDays(), new TimeSpan(7, 0, 0), new List<MCActionKind>());
        // A Monday at midnight; the pattern fires at 07:00 on weekdays.
        var monday = new DateTime(2026, 12, 14);

        Assert.True(pattern.InInterval(monday.AddHours(6), monday.AddHours(8)));
        Assert.False(pattern.InInterval(monday.AddHours(8), monday.AddHours(20)));
        // From Sunday 23:00 to Monday 07:30 holds Monday's 07:00.
        Assert.True(pattern.InInterval(monday.AddHours(-1), monday.AddHours(7.5)));
        // From Saturday 00:00 to Monday 06:00 holds no 07:00 on a weekday: the weekend has none,
        // and Monday's comes after the end.
        Assert.False(pattern.InInterval(monday.AddDays(-2), monday.AddHours(6)));
    }

    [Fact]
    public void ZoneVolumeCommandsTakeTheZoneThenTheNumber()
    {
        Assert.Equal("YamahaExtendedControl/v1/zone2/setVolume?volume=30", string.Format(MusicCastDeviceService.DirectVolume_ZoneNum, "zone2", 30));
        Assert.Equal("YamahaExtendedControl/v1/zone2/setVolume?volume=up&step=3", string.Format(MusicCastDeviceService.VolIncSteps_ZoneNum, "zone2", 3));
        Assert.Equal("YamahaExtendedControl/v1/zone2/setVolume?volume=down&step=3", string.Format(MusicCastDeviceService.VolDecSteps_ZoneNum, "zone2", 3));
    }

    [Fact]
    public void DaysKeepOneFlagPerWeekday()
    {
        // Flags run Sunday first, so the weekdays are the middle five.
        Assert.Equal("0111110", Days.WeekDays().Serialize());
        Assert.Equal("1000001", Days.WeekEnd().Serialize());
        var days = Days.Week().Except(DayOfWeek.Sunday, DayOfWeek.Wednesday);
        Assert.Equal("0110111", days.Serialize());
        Assert.False(days[DayOfWeek.Wednesday]);
        // Flags 2 and 6, counting Sunday as 0, are Tuesday and Saturday.
        Assert.Equal(new[] { DayOfWeek.Tuesday, DayOfWeek.Saturday }, new Days("0010001").ToDaysOfWeek());
        Assert.Equal("1111111", Days.Week().Serialize());
    }
}
