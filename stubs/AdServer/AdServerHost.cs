// Stand-in for the ad backend: the HTTP server on 127.0.0.1 (session, ad requests, media, tracking, error reports).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace AdServer
{
    /// <summary>
    /// Serves the plug-in's backend traffic from an inventory file and prints one line per request
    /// ("POST /v2/sessions key=ok status=200 body={...}", "GET /events/ad-1/start status=200").
    /// Every URL it hands out points at itself.
    /// </summary>
    public sealed class AdServerHost : IDisposable
    {
        public const string DefaultApiKey = "local-stand-in-key";
        public const int DefaultPort = 8085;

        // Status codes as the plug-in's StatusCode maps them.
        private const int NotAvailable = 204;
        private const int BadRequest = 400;
        private const int Forbidden = 403;
        private const int FrequencyReached = 429;
        private const int AdUnitNotFound = 460;

        private const int MaximumAudioMs = 600000;
        private const string KeyItem = "key";
        private const string BodyItem = "body";

        private static readonly JsonSerializerOptions ResponseOptions = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        private readonly WebApplication app;
        private readonly string apiKey;
        private readonly IReadOnlyList<InventoryUnit> inventory;
        private readonly List<string> lines = new List<string>();
        private int sessionCount;
        private int requestCount;
        private int adCount;

        public string BaseUrl { get; private set; }

        /// <summary>
        /// Snapshot of every line printed so far.
        /// </summary>
        public IReadOnlyList<string> Lines
        {
            get
            {
                lock (lines)
                {
                    return lines.ToArray();
                }
            }
        }

        private AdServerHost(WebApplication app, string apiKey, IReadOnlyList<InventoryUnit> inventory)
        {
            this.app = app;
            this.apiKey = apiKey;
            this.inventory = inventory;
        }

        /// <summary>
        /// Starts listening on 127.0.0.1 (port 0 picks a free port) and returns once requests are
        /// served. A null key or inventory path takes the defaults: "local-stand-in-key" and
        /// inventory.json beside the program.
        /// </summary>
        public static AdServerHost Start(int port, string apiKey = null, string inventoryPath = null)
        {
            var inventory = Inventory.Load(inventoryPath ?? Path.Combine(AppContext.BaseDirectory, "inventory.json"));
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IHostLifetime, PlainLifetime>();
            builder.WebHost.UseKestrel(options => options.Listen(IPAddress.Loopback, port));
            var host = new AdServerHost(builder.Build(), apiKey ?? DefaultApiKey, inventory);
            host.MapRoutes();
            host.app.StartAsync().GetAwaiter().GetResult();
            var address = host.app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            host.BaseUrl = "http://127.0.0.1:" + new Uri(address).Port;
            return host;
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Leaves Ctrl+C and SIGTERM to the process; the default console lifetime would take them
        /// over, also inside a test run.
        /// </summary>
        private sealed class PlainLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

            public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }

        private void MapRoutes()
        {
            app.Use(async (context, next) =>
            {
                await next();
                Print(context);
            });
            // Cast to Delegate so the returned IResult is written (as a RequestDelegate it is dropped).
            app.MapPost("/v2/sessions", (Delegate)CreateSession);
            app.MapPost("/v2/aaf/requests", (Delegate)RequestAd);
            app.MapPost("/v2/aaf/tracking/requests", (Delegate)RequestAd);
            app.MapPost("/v2/errors", async context =>
            {
                await ReadBody(context);
                CheckKey(context);
            });
            app.MapGet("/events/{adId}/{eventName}", () => Results.Ok());
            app.MapGet("/report", (string id) => Results.Text($"Stand-in report page for ad {id}."));
            app.MapGet("/click/{adId}", (string adId) => Results.Text($"Stand-in landing page for ad {adId}."));
            app.MapGet("/media/audio/{file}", GetAudio);
            app.MapGet("/media/banner/{file}", GetBanner);
        }

        private void Print(HttpContext context)
        {
            var request = context.Request;
            var line = $"{request.Method} {request.Path}{request.QueryString}";
            if (request.Headers.TryGetValue("X-Original-Host", out var originalHost))
            {
                line += $" host={originalHost}";
            }
            if (context.Items.TryGetValue(KeyItem, out var key))
            {
                line += $" key={key}";
            }
            line += $" status={context.Response.StatusCode}";
            if (context.Items.TryGetValue(BodyItem, out var body))
            {
                line += $" body={body}";
            }
            lock (lines)
            {
                lines.Add(line);
            }
            Console.WriteLine(line);
        }

        private static async Task<string> ReadBody(HttpContext context)
        {
            using var reader = new StreamReader(context.Request.Body);
            var body = await reader.ReadToEndAsync();
            context.Items[BodyItem] = body.ReplaceLineEndings(" ");
            return body;
        }

        /// <summary>
        /// Records "ok", "wrong" or "missing" for the x-api-key header and returns whether it is ok.
        /// </summary>
        private bool CheckKey(HttpContext context)
        {
            var sent = context.Request.Headers["x-api-key"].ToString();
            var state = sent.Length == 0 ? "missing" : sent == apiKey ? "ok" : "wrong";
            context.Items[KeyItem] = state;
            return state == "ok";
        }

        private static JsonObject ParseObject(string body)
        {
            try
            {
                return JsonNode.Parse(body) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private async Task<IResult> CreateSession(HttpContext context)
        {
            var body = await ReadBody(context);
            if (!CheckKey(context))
            {
                return Results.StatusCode(Forbidden);
            }
            if (ParseObject(body) == null)
            {
                return Results.StatusCode(BadRequest);
            }
            var sessionId = "sess-" + Interlocked.Increment(ref sessionCount);
            return Results.Json(Responses.Session(BaseUrl, sessionId, inventory), ResponseOptions);
        }

        /// <summary>
        /// 403 for a bad key, 400 for a body that is not a JSON object with impression.ad_unit.id,
        /// 460 for an unknown unit, 204 for an unavailable one, 429 when the unit's counter has
        /// reached its cap, otherwise 200 with the unit's ads.
        /// </summary>
        private async Task<IResult> RequestAd(HttpContext context)
        {
            var body = await ReadBody(context);
            if (!CheckKey(context))
            {
                return Results.StatusCode(Forbidden);
            }
            var adUnit = ParseObject(body)?["impression"]?["ad_unit"];
            if (!(adUnit?["id"] is JsonValue idValue) || !idValue.TryGetValue<string>(out var unitId))
            {
                return Results.StatusCode(BadRequest);
            }
            var unit = inventory.FirstOrDefault(candidate => candidate.Id == unitId);
            if (unit == null)
            {
                return Results.StatusCode(AdUnitNotFound);
            }
            if (!unit.Available)
            {
                return Results.StatusCode(NotAvailable);
            }
            var counter = adUnit["frequency_cap"]?["counter"] is JsonValue counterValue && counterValue.TryGetValue<int>(out var count) ? count : 0;
            if (unit.FrequencyCap > 0 && counter >= unit.FrequencyCap)
            {
                return Results.StatusCode(FrequencyReached);
            }
            var requestId = "req-" + Interlocked.Increment(ref requestCount);
            var adIds = Enumerable.Range(0, unit.Ads).Select(_ => "ad-" + Interlocked.Increment(ref adCount)).ToArray();
            return Results.Json(Responses.Ad(BaseUrl, requestId, unit, adIds), ResponseOptions);
        }

        /// <summary>
        /// /media/audio/{milliseconds}.wav, up to ten minutes.
        /// </summary>
        private static IResult GetAudio(string file)
        {
            if (file.EndsWith(".wav") && long.TryParse(file[..^4], out var milliseconds) && milliseconds > 0 && milliseconds <= MaximumAudioMs)
            {
                return Results.Bytes(MediaFiles.Wav(milliseconds), "audio/wav");
            }
            return Results.NotFound();
        }

        /// <summary>
        /// /media/banner/{300x250|320x50}.{png|gif}.
        /// </summary>
        private static IResult GetBanner(string file)
        {
            var (width, height) = Path.GetFileNameWithoutExtension(file) switch
            {
                "300x250" => (300, 250),
                "320x50" => (320, 50),
                _ => (0, 0)
            };
            if (width == 0)
            {
                return Results.NotFound();
            }
            switch (Path.GetExtension(file))
            {
                case ".png":
                    return Results.Bytes(MediaFiles.Png(width, height), "image/png");
                case ".gif":
                    return Results.Bytes(MediaFiles.Gif(width, height), "image/gif");
            }
            return Results.NotFound();
        }
    }
}
