// Stand-in for a network speaker (the YamahaExtendedControl HTTP API and SSDP discovery),
// used because no real speaker exists here. Serves the HTTP API on Address:80 with real state.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Speaker
{
    public class StandInSpeaker : IDisposable
    {
        public static readonly string[] Inputs =
        {
            "net_radio", "bluetooth", "server", "airplay", "spotify", "napster",
            "juke", "qobuz", "tidal", "deezer", "mc_link", "tuner"
        };

        private static readonly JsonSerializerOptions JsonOptions =
            new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private readonly List<(string Input, string Name)> presets;
        private readonly List<string> requests = new List<string>();
        private readonly object gate = new object();
        private TcpListener listener;
        private CancellationTokenSource cancel;

        public StandInSpeaker(string name, string address, string model, IEnumerable<(string Input, string Name)> presets)
        {
            Name = name;
            Address = address;
            Model = model;
            this.presets = (presets ?? Enumerable.Empty<(string, string)>()).ToList();
        }

        public string Name { get; }
        public string Address { get; }
        public string Model { get; }
        public string Power { get; set; } = "standby";
        public string Input { get; set; } = "net_radio";
        public int Volume { get; set; } = 20;
        public int MaxVolume { get; } = 60;
        public bool Mute { get; set; }
        public string Playback { get; set; } = "stop";
        public string Artist { get; set; } = "";
        public int TunerPreset { get; set; } = 1;

        public IReadOnlyList<string> Requests
        {
            get { lock (requests) { return requests.ToList(); } }
        }

        // Hex digits derived from the address bytes: device id / MAC addresses.
        public string Mac(string prefix) =>
            prefix + Convert.ToHexString(IPAddress.Parse(Address).GetAddressBytes()[^3..]);

        // 8 hex digits derived from the name (FNV-1a).
        public string SystemId()
        {
            uint hash = 2166136261;
            foreach (char c in Name)
            {
                hash = (hash ^ c) * 16777619;
            }
            return hash.ToString("X8");
        }

        public void Start()
        {
            var l = new TcpListener(IPAddress.Parse(Address), 80);
            l.Start();
            listener = l;
            cancel = new CancellationTokenSource();
            _ = AcceptLoop(l, cancel.Token);
        }

        public void Dispose()
        {
            cancel?.Cancel();
            listener?.Stop();
            listener = null;
        }

        private async Task AcceptLoop(TcpListener l, CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    var client = await l.AcceptTcpClientAsync(token);
                    _ = Serve(client, token);
                }
            }
            catch (Exception) when (token.IsCancellationRequested)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private async Task Serve(TcpClient client, CancellationToken token)
        {
            using (client)
            {
                try
                {
                    using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
                    timeout.CancelAfter(10000);
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string requestLine = await reader.ReadLineAsync(timeout.Token);
                    string header;
                    do
                    {
                        header = await reader.ReadLineAsync(timeout.Token);
                    }
                    while (!string.IsNullOrEmpty(header));
                    var parts = (requestLine ?? "").Split(' ');
                    string target = parts.Length > 1 ? parts[1] : "/";
                    if (target.StartsWith("http://"))
                    {
                        int slash = target.IndexOf('/', 7);
                        target = slash < 0 ? "/" : target.Substring(slash);
                    }
                    lock (requests)
                    {
                        requests.Add(target);
                    }
                    Log($"[{Name} {Address}] {parts[0]} {target}");
                    byte[] body = Encoding.UTF8.GetBytes(Handle(target));
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\n" +
                        $"Content-Length: {body.Length}\r\nConnection: close\r\n\r\n");
                    await stream.WriteAsync(head, timeout.Token);
                    await stream.WriteAsync(body, timeout.Token);
                    await stream.FlushAsync(timeout.Token);
                }
                catch (Exception)
                {
                    // A client that goes away or a speaker being stopped: drop the connection.
                }
            }
        }

        // Answers one request: path+query -> JSON body.
        public string Handle(string target)
        {
            int q = target.IndexOf('?');
            string path = q < 0 ? target : target.Substring(0, q);
            var args = new Dictionary<string, string>();
            if (q >= 0)
            {
                foreach (var pair in target.Substring(q + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                    args[key] = Uri.UnescapeDataString(eq < 0 ? "" : pair.Substring(eq + 1));
                }
            }
            const string root = "/YamahaExtendedControl/v1/";
            if (!path.StartsWith(root))
            {
                return Json(new { response_code = 3 });
            }
            lock (gate)
            {
                int code = Command(path.Substring(root.Length), args, out object query);
                return query != null ? Json(query) : Json(new { response_code = code });
            }
        }

        private int Command(string api, Dictionary<string, string> args, out object query)
        {
            query = null;
            switch (api)
            {
                case "system/getNetworkStatus":
                    // Only the name and the address come from this speaker. The subnet, gateway
                    // and DNS values are fixed here, while a real speaker reports its actual
                    // network settings.
                    query = new
                    {
                        response_code = 0, network_name = Name, connection = "wireless_lan", ip_address = Address,
                        subnet_mask = "255.0.0.0", default_gateway = "127.0.0.1", dns_server_1 = "127.0.0.1",
                        mac_address = new { wired = Mac("00A0DE"), wireless_lan = Mac("00A0DF") }
                    };
                    return 0;
                case "system/getDeviceInfo":
                    query = new { response_code = 0, model_name = Model, device_id = Mac("00A0DE"), system_id = SystemId() };
                    return 0;
                case "system/getFeatures":
                    // Every model reports the same twelve inputs here, whereas a real speaker's
                    // input list depends on its model.
                    query = new
                    {
                        response_code = 0,
                        system = new { input_list = Inputs.Select(i => new { id = i }) },
                        zone = new[] { new { id = "main", input_list = Inputs } }
                    };
                    return 0;
                case "main/getStatus":
                    query = new { response_code = 0, power = Power, volume = Volume, mute = Mute, max_volume = MaxVolume, input = Input };
                    return 0;
                case "netusb/getPresetInfo":
                    query = new { response_code = 0, preset_info = presets.Select(p => new { input = p.Input, text = p.Name }) };
                    return 0;
                case "netusb/getPlayInfo":
                    query = new { response_code = 0, input = Input, playback = Playback, artist = Artist };
                    return 0;
                case "main/setPower":
                    string power = args.GetValueOrDefault("power");
                    if (power != "on" && power != "standby" && power != "toggle")
                    {
                        return 4;
                    }
                    Power = Change("power", Power, power == "toggle" ? (Power == "on" ? "standby" : "on") : power);
                    return 0;
                case "main/setInput":
                    string input = args.GetValueOrDefault("input");
                    if (!Inputs.Contains(input))
                    {
                        return 4;
                    }
                    Input = Change("input", Input, input);
                    return 0;
                case "main/setVolume":
                    return SetVolume(args.GetValueOrDefault("volume"), args.GetValueOrDefault("step"));
                case "main/setMute":
                    string enable = args.GetValueOrDefault("enable");
                    if (enable != "true" && enable != "false")
                    {
                        return 4;
                    }
                    Mute = Change("mute", Mute, enable == "true");
                    return 0;
                case "netusb/recallPreset":
                    if (args.GetValueOrDefault("zone") != "main" || !int.TryParse(args.GetValueOrDefault("num"), out int num) || num < 1 || num > presets.Count)
                    {
                        return 4;
                    }
                    Power = Change("power", Power, "on");
                    Input = Change("input", Input, presets[num - 1].Input);
                    Playback = Change("playback", Playback, "play");
                    Artist = Change("artist", Artist, presets[num - 1].Name);
                    return 0;
                case "netusb/setPlayback":
                    string playback = args.GetValueOrDefault("playback");
                    if (playback == "play" || playback == "stop" || playback == "pause")
                    {
                        Playback = Change("playback", Playback, playback);
                        return 0;
                    }
                    return playback == "previous" || playback == "next" ? 0 : 4;
                case "tuner/switchPreset":
                    string dir = args.GetValueOrDefault("dir");
                    if (dir != "next" && dir != "previous")
                    {
                        return 4;
                    }
                    TunerPreset = Change("tuner preset", TunerPreset, Math.Max(1, TunerPreset + (dir == "next" ? 1 : -1)));
                    return 0;
                default:
                    return 3;
            }
        }

        private int SetVolume(string value, string stepText)
        {
            int step = 1;
            if (value == "up" || value == "down")
            {
                if (stepText != null && (!int.TryParse(stepText, out step) || step < 1))
                {
                    return 4;
                }
                int target = Volume + (value == "up" ? step : -step);
                Volume = Change("volume", Volume, Math.Clamp(target, 0, MaxVolume));
                return 0;
            }
            if (!int.TryParse(value, out int volume) || volume < 0 || volume > MaxVolume)
            {
                return 4;
            }
            Volume = Change("volume", Volume, volume);
            return 0;
        }

        private T Change<T>(string what, T from, T to)
        {
            if (!EqualityComparer<T>.Default.Equals(from, to))
            {
                string show(T v) => v is bool b ? (b ? "true" : "false") : $"{v}";
                Log($"[{Name}] {what}: {show(from)} -> {show(to)}");
            }
            return to;
        }

        private static string Json(object value) => JsonSerializer.Serialize(value, JsonOptions);

        internal static void Log(string line)
        {
            Console.WriteLine(line);
            Console.Out.Flush();
        }
    }
}
