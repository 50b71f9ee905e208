// Stand-in for a network speaker (the YamahaExtendedControl HTTP API and SSDP discovery),
// used because no real speaker exists here.
// Usage: dotnet run --project stubs/Speaker -- "name@address:model[:input=preset,input=preset...]" ...
//   e.g. "Living Room@127.0.0.2:WX-030:net_radio=Radio One,net_radio=Jazz FM" "Kitchen@127.0.0.3:WX-010"
// SSDP answers on SSDP_ENDPOINT ("host:port", default 239.255.255.250:1900). Runs until Ctrl+C or SIGTERM.
using System.Runtime.InteropServices;
using Speaker;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: Speaker \"name@address:model[:input=preset,input=preset...]\" ...");
    return 2;
}
var speakers = new List<StandInSpeaker>();
foreach (var arg in args)
{
    int at = arg.LastIndexOf('@');
    var parts = arg.Substring(at + 1).Split(':', 3);
    if (at < 1 || parts.Length < 2)
    {
        Console.Error.WriteLine($"bad speaker argument: {arg}");
        return 2;
    }
    var presets = (parts.Length > 2 ? parts[2] : "").Split(',', StringSplitOptions.RemoveEmptyEntries)
        .Select(p => p.Split('=', 2)).Select(p => (p[0].Trim(), p.Length > 1 ? p[1].Trim() : ""));
    speakers.Add(new StandInSpeaker(arg.Substring(0, at), parts[0], parts[1], presets));
}
using var stop = new CancellationTokenSource();
using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Cancel(); });
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Cancel(); });
try
{
    foreach (var speaker in speakers)
    {
        speaker.Start();
        Console.WriteLine($"Speaker \"{speaker.Name}\" ({speaker.Model}) serving http://{speaker.Address}:80/YamahaExtendedControl/v1/");
    }
    using var ssdp = new SsdpResponder(SsdpResponder.ConfiguredEndpoint(), speakers);
    ssdp.Start();
    Console.WriteLine($"SSDP responder on {SsdpResponder.ConfiguredEndpoint()}; Ctrl+C or SIGTERM stops.");
    Console.Out.Flush();
    stop.Token.WaitHandle.WaitOne();
}
finally
{
    speakers.ForEach(s => s.Dispose());
}
Console.WriteLine("Speakers stopped.");
return 0;
