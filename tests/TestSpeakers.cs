using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Speaker;

/// <summary>
/// Two stand-in speakers on 127.0.0.2 and 127.0.0.3 and their SSDP responder on a free port of
/// 127.0.0.1, started once for the whole test run.
/// </summary>
static class TestSpeakers
{
    public static StandInSpeaker LivingRoom { get; private set; }
    public static StandInSpeaker Kitchen { get; private set; }

    static TestSpeakers()
    {
        using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            Environment.SetEnvironmentVariable("SSDP_ENDPOINT", "127.0.0.1:" + ((IPEndPoint)probe.Client.LocalEndPoint).Port);
        }
        LivingRoom = new StandInSpeaker("Living Room", "127.0.0.2", "WX-030", new[] { ("net_radio", "Radio One"), ("net_radio", "Jazz FM") });
        Kitchen = new StandInSpeaker("Kitchen", "127.0.0.3", "WX-010", new[] { ("spotify", "Morning Mix"), ("net_radio", "Radio One"), ("net_radio", "Jazz FM") });
        LivingRoom.Start();
        Kitchen.Start();
        new SsdpResponder(SsdpResponder.ConfiguredEndpoint(), new[] { LivingRoom, Kitchen }).Start();
    }

    /// <summary>
    /// Both speakers in standby on net radio at volume 20, nothing playing.
    /// </summary>
    public static void Reset()
    {
        foreach (var speaker in new[] { LivingRoom, Kitchen })
        {
            speaker.Power = "standby";
            speaker.Input = "net_radio";
            speaker.Volume = 20;
            speaker.Mute = false;
            speaker.Playback = "stop";
            speaker.Artist = "";
        }
    }

    /// <summary>
    /// The commands (set, recall and switch requests) a speaker got after the first skip requests.
    /// </summary>
    public static string[] Commands(this StandInSpeaker speaker, int skip = 0)
    {
        return speaker.Requests.Skip(skip).Where(r => !r.Contains("/get")).Select(r => r.Substring(r.IndexOf("/v1/") + 4)).ToArray();
    }
}
