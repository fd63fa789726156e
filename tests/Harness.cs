// The tests' one helper: a fresh UserData folder and a fresh mod per test, driven through the
// start's Host exactly as the start program drives it from standard input.
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using MelonLoader;
using MelonLoader.Utils;
using Newtonsoft.Json.Linq;
using SCH1_StackLimitPlus;
using Start;
using Xunit;

// Core and the stand-ins keep static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StackLimitPlus.Tests;

public sealed class Harness : IDisposable
{
    /// <summary>Settings that skip the tour, which otherwise starts on every menu open.</summary>
    public const string Toured = """{"HasTutorialCompleted":true}""";

    /// <summary>The test's own folder, removed at the end: UserData, and room for a lobby.</summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("slp-").FullName;
    public string UserData => Path.Combine(Root, "UserData");
    public string JsonPath => Path.Combine(UserData, "StackLimitPlus.json");
    readonly Host _host;

    /// <summary>Writes json and txt (if any) as the saved settings, starts the mod and, with main, loads Main until the player is found.</summary>
    public Harness(string json = Toured, bool main = true, string txt = null)
    {
        Directory.CreateDirectory(UserData);
        if (json != null) File.WriteAllText(JsonPath, json);
        if (txt != null) File.WriteAllText(Path.Combine(UserData, "StackLimitPlus.txt"), txt);
        MelonEnvironment.UserDataDirectory = UserData;
        lock (MelonLogger.Lines) MelonLogger.Lines.Clear();
        var mod = Host.LoadMod(typeof(Core).Assembly);
        mod.OnInitializeMelon();
        _host = new Host(mod);
        if (main) Run("scene Main", "frames 70");
    }

    /// <summary>
    /// Runs command lines and returns what they print. A command that says what is wrong, or
    /// makes the mod log an error, fails the test; Try runs one that may.
    /// </summary>
    public string Run(params string[] lines) => string.Concat(lines.Select(line =>
    {
        int logged = MelonLogger.Lines.Count;
        string output = Try(line);
        string errors = string.Join("\n", MelonLogger.Lines.Skip(logged).Where(l => l.Contains("[ERROR]")));
        Assert.True(errors.Length == 0, $"'{line}' logged {errors}");
        bool prints = Regex.IsMatch(line, @"^(give|screen|world|lobby)\b") || output.Contains(" buttons match ");
        Assert.True(prints || output.Length == 0, $"'{line}' said {output}");
        return output;
    }));

    public string Try(string line) => _host.Execute(line);

    public string Screen => Run("screen");
    public string World => Run("world");
    public string Log { get { lock (MelonLogger.Lines) return string.Join("\n", MelonLogger.Lines); } }
    public JObject Saved => JObject.Parse(File.ReadAllText(JsonPath));

    /// <summary>The program ends; a menu left open is closed, so the next test starts with free controls.</summary>
    public void Dispose()
    {
        _host.End();
        Core.HotkeyCapture = null;
        Core.Overlay.Close();
        Core.PhoneMenu.Close();
        Directory.Delete(Root, true);
    }
}

/// <summary>A second program: the built start in a folder of its own, reading commands from the test.</summary>
public sealed class ChildGame : IDisposable
{
    readonly Process _process;
    readonly StringBuilder _output = new();
    readonly string _dir = Directory.CreateTempSubdirectory("slp-child-").FullName;

    /// <summary>Starts it with json as its settings, loads Main until the player is found, and runs then.</summary>
    public ChildGame(string json, params string[] then)
    {
        Directory.CreateDirectory(Path.Combine(_dir, "UserData"));
        File.WriteAllText(Path.Combine(_dir, "UserData", "StackLimitPlus.json"), json);
        _process = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "Game.dll")])
            { WorkingDirectory = _dir, RedirectStandardInput = true, RedirectStandardOutput = true })!;
        _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.BeginOutputReadLine();
        Send(["scene Main", "frames 70", .. then]);
    }

    /// <summary>Writes command lines to its standard input; Await looks only at what they print.</summary>
    public void Send(params string[] lines)
    {
        lock (_output) _output.Clear();
        foreach (string line in lines) _process.StandardInput.WriteLine(line);
        _process.StandardInput.Flush();
    }

    /// <summary>Waits until the commands last sent have printed text.</summary>
    public void Await(string text)
    {
        var clock = Stopwatch.StartNew();
        while (!Printed(text) && clock.Elapsed.TotalSeconds < 30) Thread.Sleep(20);
        Assert.True(Printed(text), $"the second program never printed '{text}'");
    }

    bool Printed(string text) { lock (_output) return _output.ToString().Contains(text); }

    public void Dispose()
    {
        Send("quit");
        if (!_process.WaitForExit(10000)) _process.Kill();
        Directory.Delete(_dir, true);
    }
}
