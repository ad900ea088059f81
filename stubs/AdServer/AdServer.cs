// Stand-in for the ad server that JaltaVelView calls (getad.php, userinfo.php and the tracking
// URLs it hands out), on loopback. Clients reach it as their HTTP proxy, with the URLs as the code
// writes them. Ads come in turn from a units file: unit id -> its ads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public sealed class AdServer
{
    private static readonly string[] Kinds = { "getad", "imp", "click", "fail", "day", "app", "au_start", "au_end" };
    private readonly JsonElement units;
    private readonly int retry;
    private readonly Dictionary<string, int> counts = Kinds.ToDictionary(k => k, k => 0);
    private readonly Dictionary<string, int> nextAd = new Dictionary<string, int>();
    private readonly Dictionary<string, int> servedUrls = new Dictionary<string, int>();
    private WebApplication app;

    public AdServer(string unitsFile)
    {
        var root = JsonDocument.Parse(File.ReadAllText(unitsFile)).RootElement;
        units = root.GetProperty("units");
        retry = root.GetProperty("retry").GetInt32();
    }

    private readonly List<string> lines = new List<string>();

    /// <summary>
    /// Each request so far, as its console line.
    /// </summary>
    public List<string> Lines
    {
        get
        {
            lock (counts)
            {
                return lines.ToList();
            }
        }
    }

    public int Port { get; private set; }

    public int Count(string kind)
    {
        lock (counts)
        {
            return counts[kind];
        }
    }

    public static async Task Main(string[] args)
    {
        var port = args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : 5080;
        var file = args.Length % 2 == 1 ? args[args.Length - 1] : Path.Combine(AppContext.BaseDirectory, "units.json");
        var server = new AdServer(file);
        await server.StartAsync(port);
        Console.WriteLine("ad server on 127.0.0.1:" + server.Port + ", units from " + file + "; use it as http_proxy");
        await server.app.WaitForShutdownAsync();
    }

    public async Task StartAsync(int port)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:" + port);
        app = builder.Build();
        app.Run(Handle);
        await app.StartAsync();
        Port = new Uri(app.Urls.First()).Port;
    }

    public Task StopAsync()
    {
        return app.StopAsync();
    }

    private async Task Handle(HttpContext context)
    {
        var request = context.Request;
        var query = request.Query;
        var site = "http://" + request.Host + "/";
        var unit = (string)query["unit_id"] ?? string.Empty;
        string line;
        string body = null;
        lock (counts)
        {
            switch (request.Path.Value)
            {
                case "/getad.php":
                    line = GetAd(context.Response, site, unit, request.Path + request.QueryString.Value, query["after"], out body)
                        .Replace(" ->", (query["keys"].Count > 0 ? " keys=" + query["keys"] : string.Empty) + " ->");
                    break;
                case "/userinfo.php" when query["type"] == "au_start":
                    counts["au_start"]++;
                    var sid = Guid.NewGuid().ToString("N").Substring(0, 12);
                    line = "app open unit=" + unit + " -> sid " + sid;
                    context.Response.ContentType = "text/plain";
                    body = sid;
                    break;
                case "/userinfo.php" when query["type"] == "au_end":
                    counts["au_end"]++;
                    line = "app end unit=" + unit + " sid=" + query["sid"] + " imps=" + query["imps"] + " clicks=" + query["clicks"];
                    break;
                case "/track.php" when counts.ContainsKey(query["kind"].ToString()):
                    counts[query["kind"]]++;
                    line = query["kind"] + " unit=" + unit + " ad=" + query["ad"];
                    break;
                default:
                    context.Response.StatusCode = 404;
                    line = "unknown " + request.Path + request.QueryString;
                    break;
            }
            line += " | " + string.Join(" ", Kinds.Select(k => k + "=" + counts[k]));
            lines.Add(line);
            Console.WriteLine(line);
        }
        if (body != null)
        {
            await context.Response.WriteAsync(body);
        }
    }

    /// <summary>
    /// The unit's next ad as headers (an HTML ad's page as the body). The same URL again gets the
    /// same ad; a fail URL (after=N) gets the ad after N.
    /// </summary>
    private string GetAd(HttpResponse response, string site, string unit, string url, string after, out string body)
    {
        body = null;
        counts[after == null ? "getad" : "fail"]++;
        if (!units.TryGetProperty(unit, out var ads) || ads.GetArrayLength() == 0)
        {
            response.Headers["G-AdType"] = "-1";
            response.Headers["G-RetryTime"] = retry.ToString();
            return "getad unit=" + unit + " -> no ad, retry in " + retry + " s";
        }
        if (!servedUrls.TryGetValue(url, out var index))
        {
            index = after != null ? int.Parse(after) + 1 : nextAd.GetValueOrDefault(unit);
            index %= ads.GetArrayLength();
            if (after == null)
            {
                nextAd[unit] = index + 1;
            }
            servedUrls[url] = index;
        }
        var ad = ads[index];
        var type = ad.GetProperty("type").GetString();
        var track = site + "track.php?unit_id=" + Uri.EscapeDataString(unit) + "&ad=" + index + "&kind=";
        var refresh = Number(ad, "refresh", 30);
        response.Headers["G-AdType"] = type == "html" ? "0" : "1";
        response.Headers["G-NetworkType"] = type == "smartmad" ? "94" : type == "airad" ? "107" : string.Empty;
        response.Headers["G-NetworkKeys"] = ad.TryGetProperty("keys", out var keys) ? keys.GetString() : string.Empty;
        response.Headers["G-Style"] = "{\"size\":{\"width\":" + Number(ad, "width", 480) + ",\"height\":" + Number(ad, "height", 80) + "},\"cbtn\":" + Number(ad, "cbtn", 0) + "}";
        response.Headers["G-Refresh"] = "{\"refresh_type\":" + (refresh > 0 ? 1 : 0) + ",\"time\":" + refresh + "}";
        response.Headers["G-ImpUrl"] = track + "imp";
        response.Headers["G-ClkUrl"] = track + "click";
        if (!ad.TryGetProperty("failurl", out var failUrl) || failUrl.GetBoolean())
        {
            response.Headers["G-FailUrl"] = site + "getad.php?unit_id=" + Uri.EscapeDataString(unit) + "&after=" + index;
        }
        response.Headers["G-AdID"] = unit + "-" + index;
        response.Headers["G-AdUpdateTime"] = "2012-04-01 00:00:00";
        response.Headers["G-DayActivityUrl"] = track + "day";
        response.Headers["G-AppActivityUrl"] = track + "app";
        if (type == "html")
        {
            response.ContentType = "text/html; charset=utf-8";
            body = ("<html><body><a href=\"" + ad.GetProperty("link").GetString() + "\">" + ad.GetProperty("text").GetString()
                + "</a><script type=\"text/javascript\">window.external.notify('shown');</script></body></html>");
        }
        return "getad unit=" + unit + (after != null ? " (fail url)" : string.Empty) + " -> ad " + unit + "-" + index + " " + type;
    }

    private static int Number(JsonElement ad, string name, int otherwise)
    {
        return ad.TryGetProperty(name, out var value) ? value.GetInt32() : otherwise;
    }
}
