using System;
using System.Collections.Generic;
using System.Linq;
using MusicCastScheduler.Models;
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

        new Importer().ImportAppend(new List<Schedule> { new Schedule { Name = "Morning" }, new Schedule { Name = "Evening" }, new Schedule { Name = "Morning" } }, settings);

        Assert.Equal(new[] { "Morning", "Morning 1", "Morning 2", "Evening", "Morning 3" }, settings.Schedules.Select(s => s.Name));
    }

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
    public void DaysKeepOneFlagPerWeekday()
    {
        Assert.Equal("0111110", Days.WeekDays().Serialize());
        Assert.Equal("1000001", Days.WeekEnd().Serialize());
        var days = Days.Week().Except(DayOfWeek.Sunday, DayOfWeek.Wednesday);
        Assert.Equal("0110111", days.Serialize());
        Assert.False(days[DayOfWeek.Wednesday]);
        Assert.Equal(new[] { DayOfWeek.Tuesday, DayOfWeek.Saturday }, new Days("0010001").ToDaysOfWeek());
        Assert.Equal("1111111", Days.Week().Serialize());
    }
}
