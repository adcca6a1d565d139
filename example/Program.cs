// The example host: starts the engine stand-in, builds the plug-in's prefab as a game's scene holds
// it, prints every public callback, and runs the game's calls and the player's input typed on
// standard input between frames.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Calrora;
using Calrora.Internal.UI;
using MediationSdk;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// All state here is static and shared by the frame loop in Main and by Run, which both run on the
/// main thread; only the input reader runs on another thread.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Every object built through Node is added here and never removed, so objects from earlier
    /// scene builds stay listed; Show skips those that test false, as destroyed Unity objects do,
    /// and those that are inactive.
    /// </summary>
    private static readonly List<GameObject> UiObjects = new List<GameObject>();
    private static StandInMediationSdk mediationSdk;

    /// <summary>
    /// The switches are applied before EngineHost.Start and BuildScene, so they are already in
    /// place when the plug-in's object is first activated.
    /// </summary>
    private static int Main(string[] args)
    {
        // The two switches: the game calls Init itself, and a mediation adapter hands its SDK in.
        if (args.Contains("--manual-init"))
        {
            CalroraSettings.Instance.AutoInitializePlugin = false;
        }

        if (args.Contains("--mediation"))
        {
            // The same instance is kept in mediationSdk so that the mediate command can make it
            // request an ad later.
            CalroraPluginInitialization.MediationAdapterSdk = mediationSdk = new StandInMediationSdk();
        }

        EngineHost.Start();
        BuildScene();
        // PrintCallbacks reads CalroraPlugin.Instance, so it must follow BuildScene, which creates
        // and activates the plug-in.
        PrintCallbacks(CalroraPlugin.Instance);

        var commands = new BlockingCollection<string>();
        // Console.ReadLine blocks, so a background thread feeds lines into the queue while the
        // main thread keeps running frames; IsBackground lets the process exit while that read is
        // still waiting.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Add(line);
            }

            // End of input marks the queue complete, and the loop below ends once the remaining
            // lines have been taken.
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        var scene = SceneManager.GetActiveScene().name;
        while (!commands.IsCompleted)
        {
            EngineHost.RunFrame();
            if (SceneManager.GetActiveScene().name != scene)
            {
                // Each example scene holds the plug-in's prefab, so a loaded scene is built anew.
                scene = SceneManager.GetActiveScene().name;
                var plugin = CalroraPlugin.Instance;
                BuildScene();
                // Callbacks are attached again only when the rebuild changed
                // CalroraPlugin.Instance; if the earlier instance is still the one returned, it
                // keeps the handlers it already has.
                if (CalroraPlugin.Instance != plugin)
                {
                    PrintCallbacks(CalroraPlugin.Instance);
                }
            }

            // TryTake waits at most 16 milliseconds for a line, so frames keep running while
            // nothing is typed; a command always runs after the frame, and a false result from Run
            // (quit) leaves the loop.
            if (commands.TryTake(out var line, 16) && !Run(line.Trim()))
            {
                break;
            }
        }

        return 0;
    }

    /// <summary>
    /// Assigns a printing handler to each public callback; because these are assignments, any
    /// handler set earlier is replaced.
    /// </summary>
    private static void PrintCallbacks(ICalroraPlugin plugin)
    {
        plugin.OnInitialized = () => Print("[Callback] OnInitialized");
        plugin.OnAdPlaybackStatusChanged = (sequence, status) =>
            Print($"[Callback] OnAdPlaybackStatusChanged {sequence?.AdUnitId} [{string.Join(",", sequence?.AdIds ?? new string[0])}] {status}");
        plugin.OnAdFailed = (unitId, reason) => Print($"[Callback] OnAdFailed {unitId} {reason}");
        // The invariant culture keeps the decimal separator a point whatever the machine's locale;
        // the numbers parsed below use it for the same reason.
        plugin.OnAdPaid = ad => Print($"[Callback] OnAdPaid {ad.AdUnitId} {ad.Id} {ad.Ecpm.ToString(CultureInfo.InvariantCulture)}");
        plugin.OnAdPaused = reason => Print($"[Callback] OnAdPaused {reason}");
        plugin.OnAdClicked = unitId => Print($"[Callback] OnAdClicked {unitId}");
    }

    /// <summary>
    /// Runs one typed command; false ends the program.
    /// </summary>
    private static bool Run(string line)
    {
        // Runs of spaces count as one separator, so a blank or all-space line has no words and is
        // ignored.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }

        var plugin = CalroraPlugin.Instance;
        // A missing word gives null, which most commands pass straight on to the plug-in; for
        // example "status" alone calls GetAdStatus(null).
        string Arg(int index) => words.Length > index ? words[index] : null;
        switch (words[0])
        {
            case "init":
                CalroraPlugin.Init(result => Print($"[Init] {result}"));
                break;
            case "play":
                // A second argument becomes a Moment: "play U M" passes new Moment("M"), while
                // "play U" passes null.
                plugin.PlayAd(Arg(1), Arg(2) == null ? null : new Moment(Arg(2)));
                break;
            case "pause":
                plugin.PauseAd(Arg(1));
                break;
            case "resume":
                plugin.ResumeAd(Arg(1));
                break;
            case "skip":
                plugin.SkipAd(Arg(1));
                break;
            case "stop":
                plugin.StopAd(Arg(1));
                break;
            case "status":
                Print($"[Status] {plugin.GetAdStatus(Arg(1))}");
                break;
            case "available":
                Print($"[Available] {Arg(1)} {plugin.IsAdAvailable(Arg(1))}");
                break;
            case "ecpm":
                var ecpm = plugin.GetAdEcpm(Arg(1));
                // GetAdEcpm may return null, and then both the value and the currency print empty.
                Print($"[Ecpm] {Arg(1)} {ecpm?.Value.ToString(CultureInfo.InvariantCulture)} {ecpm?.Currency}");
                break;
            case "user":
                plugin.SetCustomUser(Arg(1), Arg(2));
                break;
            case "attr":
                // All words after the key are rejoined, so a text value may hold spaces; the value
                // is tried as a case-insensitive bool, then as an invariant float, then kept as
                // text: "attr a true" adds a bool, "attr b 3.5" the float 3.5, "attr c two words"
                // the text "two words".
                var value = string.Join(" ", words.Skip(2));
                if (bool.TryParse(value, out var flag))
                {
                    plugin.AddCustomAttribute(Arg(1), flag);
                }
                else if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                {
                    plugin.AddCustomAttribute(Arg(1), number);
                }
                else
                {
                    plugin.AddCustomAttribute(Arg(1), value);
                }
                break;
            case "rmattr":
                plugin.RemoveCustomAttribute(Arg(1));
                break;
            case "rmattrs":
                plugin.RemoveAllCustomAttributes();
                break;
            case "set":
                // Only the exact word "on" switches on; anything else, including a missing word,
                // switches off.
                var on = Arg(2) == "on";
                // Any public bool property of CalroraPlugin can be set by name through reflection;
                // the fallback avoids passing null, on which GetProperty throws, so a missing name
                // ends in the unknown message.
                var property = typeof(CalroraPlugin).GetProperty(Arg(1) ?? "");
                if (property != null && property.PropertyType == typeof(bool))
                {
                    property.SetValue(plugin, on);
                }
                else if (Arg(1) == "UseLocation")
                {
                    CalroraSettings.Instance.UseLocation = on;
                }
                else if (Arg(1) == "LoggingMode" && Enum.TryParse(Arg(2), out LoggingMode mode))
                {
                    CalroraSettings.Instance.LoggingMode = mode;
                }
                else
                {
                    Print($"[Set] unknown {Arg(1)}");
                }
                break;
            case "click":
                // The tap reaches the engine before the button is looked up, so it is registered
                // even when no button is found.
                EngineHost.Tap();
                // GameObject.Find returns only active objects, so a button on a hidden panel or
                // banner is reported missing instead of being clicked.
                var button = Find(Arg(1))?.GetComponent<Button>();
                if (button == null)
                {
                    Print($"[Click] no active button {Arg(1)}");
                }
                else
                {
                    // Invoking onClick runs the listeners directly, without checking whether the
                    // button is interactable.
                    button.onClick.Invoke();
                }
                break;
            case "volume":
                // The volume is read as an invariant float, for example "volume 0.25"; in Unity,
                // setting Slider.value is what fires the slider's change listeners.
                Find("VolumeSlider").GetComponent<Slider>().value = float.Parse(Arg(1), CultureInfo.InvariantCulture);
                break;
            case "mediate":
                if (mediationSdk == null)
                {
                    Print("[Mediation] not handed in (start with --mediation)");
                }
                else
                {
                    mediationSdk.RequestAd();
                }
                break;
            case "show":
                Show();
                break;
            case "wait":
                EngineHost.RunFor(float.Parse(Arg(1), CultureInfo.InvariantCulture));
                break;
            case "quit":
                return false;
            default:
                Print($"[Unknown command] {line}");
                break;
        }

        return true;
    }

    private static GameObject Find(string name) => name == null ? null : GameObject.Find(name);

    /// <summary>
    /// Stands in for a renderer: prints every active UI object with what it shows.
    /// </summary>
    private static void Show()
    {
        // Objects are listed in the order they were built, so children follow their parent.
        foreach (var gameObject in UiObjects.Where(gameObject => gameObject && gameObject.activeInHierarchy))
        {
            var text = gameObject.GetComponent<Text>();
            var rawImage = gameObject.GetComponent<RawImage>();
            var image = gameObject.GetComponent<Image>();
            // The first component found, in the order Text, RawImage, Button, Image, decides the
            // line; NewButton also gives every button an Image, so Button is tested before Image
            // to keep buttons from printing as a fill.
            var shown = text != null ? $"text \"{text.text}\"{Colour(text.color)}"
                : rawImage != null ? $"texture {rawImage.texture?.width}x{rawImage.texture?.height} pixels {Digest(rawImage.texture as Texture2D)}"
                : gameObject.GetComponent<Button>() != null ? "button"
                : image != null ? $"fill {image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture)}"
                : "";
            Print($"[Show] {gameObject.name} {shown}".TrimEnd());
        }
    }

    /// <summary>
    /// A text's colour when it is not the default white.
    /// </summary>
    private static string Colour(Color colour) => colour.r == 1 && colour.g == 1 && colour.b == 1 ? ""
        : FormattableString.Invariant($" colour {colour.r:0.##},{colour.g:0.##},{colour.b:0.##}");

    /// <summary>
    /// A short checksum of a texture's pixels, so that a change of picture shows.
    /// </summary>
    private static string Digest(Texture2D texture) => texture == null ? "none"
        : texture.GetPixels32().Aggregate(17, (hash, pixel) => unchecked(hash * 31 + pixel.r + (pixel.g << 8) + (pixel.b << 16) + (pixel.a << 24))).ToString("x8");

    private static void Print(string line) => Console.WriteLine(line);

    /// <summary>
    /// Builds the objects of the plug-in's prefab, the debug panel and the scene switcher. Each
    /// root is built inactive and its serialized fields are filled before it wakes, as a prefab
    /// load does.
    /// </summary>
    private static void BuildScene()
    {
        var pluginObject = new GameObject("CalroraPlugin");
        pluginObject.SetActive(false);
        var audioSource = pluginObject.AddComponent<AudioSource>();
        var plugin = pluginObject.AddComponent<CalroraPlugin>();
        // This reference resolution equals the 1920 by 1080 that Screen reports here.
        var canvas = Node("Canvas", pluginObject);
        canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
        // EngineHost.SetField matches field names as strings, so each must equal the private
        // serialized field's name; dontDestroyOnLoad is filled for the plug-in and the debug panel
        // but not for the scene switcher.
        Fill(plugin, ("audioSource", audioSource), ("mediumRectangleBanner", BuildBanner("Rect", canvas)),
            ("mobileLeaderboardBanner", BuildBanner("Board", canvas)), ("unmutePrompt", BuildUnmutePrompt(canvas)),
            ("dontDestroyOnLoad", true));

        var debugObject = new GameObject("DebugPanel");
        debugObject.SetActive(false);
        var debugPanel = debugObject.AddComponent<CalroraDebugPanel>();
        // The panel's bannerButton and bannerText are objects named NoBannerButton and
        // NoBannerText, and those are the names that click and Show use.
        Fill(debugPanel, ("volumeSlider", Node("VolumeSlider", debugObject).AddComponent<Slider>()),
            ("silentModeButton", NewButton("SilentModeButton", debugObject)),
            ("silentModeText", Add<Text>("SilentModeText", debugObject)),
            ("adBidButton", NewButton("AdBidButton", debugObject)), ("adBidText", Add<Text>("AdBidText", debugObject)),
            ("bannerButton", NewButton("NoBannerButton", debugObject)), ("bannerText", Add<Text>("NoBannerText", debugObject)),
            ("dontDestroyOnLoad", true));

        var switcherObject = new GameObject("SwitchScenes");
        switcherObject.SetActive(false);
        var switcher = switcherObject.AddComponent<SwitchScenesManager>();
        var panel = Node("SwitchScenePanel", switcherObject);
        Fill(switcher, ("switchScenePanel", panel), ("closeButton", NewButton("SwitchSceneCloseButton", panel)),
            ("showButton", NewButton("SwitchSceneShowButton", switcherObject)),
            ("buttonExampleButton", NewButton("ButtonExampleButton", panel)),
            ("frogRunnerExampleButton", NewButton("FrogRunnerExampleButton", panel)),
            ("paddleBallExampleButton", NewButton("PaddleBallExampleButton", panel)));
        // The panel starts hidden, so click can find only SwitchSceneShowButton until the panel is
        // shown.
        panel.SetActive(false);

        // The roots are activated only after all three are filled, in this order: plug-in, debug
        // panel, switcher.
        pluginObject.SetActive(true);
        debugObject.SetActive(true);
        switcherObject.SetActive(true);
    }

    /// <summary>
    /// The prefix, "Rect" or "Board", keeps the two banners' object names apart, so click can
    /// address RectSkipButton or BoardSkipButton.
    /// </summary>
    private static Banner BuildBanner(string prefix, GameObject canvas)
    {
        var bannerObject = Node(prefix + "Banner", canvas);
        var banner = bannerObject.AddComponent<CalroraBanner>();
        var countdownObject = Node(prefix + "Countdown", bannerObject);
        var countdown = countdownObject.AddComponent<CalroraCountdown>();
        // The countdown's own fields are filled first, and the banner then receives the finished
        // countdown as one of its fields.
        Fill(countdown, ("fillImage", Add<Image>(prefix + "CountdownFill", countdownObject)),
            ("countdownText", Add<Text>(prefix + "CountdownText", countdownObject)));
        // The report button is made before the Fill call because its text object is created as its
        // child; the showReportAdButton field is backed by an object named InfoButton.
        var reportAdButton = NewButton(prefix + "ReportAdButton", bannerObject);
        Fill(banner, ("bannerImage", Add<RawImage>(prefix + "BannerImage", bannerObject)),
            ("bannerButton", NewButton(prefix + "BannerButton", bannerObject)),
            ("skipButton", NewButton(prefix + "SkipButton", bannerObject)),
            ("muteButton", NewButton(prefix + "MuteButton", bannerObject)),
            ("unmuteButton", NewButton(prefix + "UnmuteButton", bannerObject)),
            ("showReportAdButton", NewButton(prefix + "InfoButton", bannerObject)),
            ("reportAdButton", reportAdButton),
            ("reportAdButtonText", Add<Text>(prefix + "ReportAdButtonText", reportAdButton.gameObject)),
            ("countdown", countdown));
        return banner;
    }

    private static UnmutePrompt BuildUnmutePrompt(GameObject canvas)
    {
        var promptObject = Node("UnmutePrompt", canvas);
        var prompt = promptObject.AddComponent<CalroraUnmutePrompt>();
        // Both buttons are made first so that their text objects can be created as their children;
        // stopAdButtonText is the close button's text.
        var increaseVolumeButton = NewButton("TurnUpVolumeButton", promptObject);
        var closeButton = NewButton("UnmutePromptCloseButton", promptObject);
        Fill(prompt, ("promptText", Add<Text>("UnmutePromptText", promptObject)),
            ("increaseVolumeButtonText", Add<Text>("TurnUpVolumeButtonText", increaseVolumeButton.gameObject)),
            ("stopAdButtonText", Add<Text>("UnmutePromptCloseButtonText", closeButton.gameObject)),
            ("increaseVolumeButton", increaseVolumeButton), ("closeButton", closeButton));
        return prompt;
    }

    /// <summary>
    /// Parents the new object and records it for Show; parent must not be null.
    /// </summary>
    private static GameObject Node(string name, GameObject parent)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent.transform);
        UiObjects.Add(gameObject);
        return gameObject;
    }

    private static T Add<T>(string name, GameObject parent) where T : Component => Node(name, parent).AddComponent<T>();

    /// <summary>
    /// Each button gets an Image as its target graphic, which is why Show tests Button before
    /// Image.
    /// </summary>
    private static Button NewButton(string name, GameObject parent)
    {
        var button = Add<Button>(name, parent);
        button.image = button.gameObject.AddComponent<Image>();
        return button;
    }

    private static void Fill(object target, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields)
        {
            EngineHost.SetField(target, field, value);
        }
    }
}
