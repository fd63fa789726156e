// The start's loader and game: creates the mod from its assembly's MelonInfo as the loader does,
// runs its lifecycle one frame at a time, and carries out the commands of the README's command table.
// Execute returns a command's output, so tests drive it in-process exactly as standard input does.
using System.Globalization;
using System.Reflection;
using Il2CppTMPro;
using MDSAPI.Network;
using MDSAPI.UI;
using MDSAPI.World;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;

namespace Start;

/// <summary>
/// Holds the mod that LoadMod made. Every command that acts on the game runs at least one Frame
/// afterwards, so the mod meets the change in its next Update. Mod callbacks go through Call, so a
/// throwing mod never stops a run of commands.
/// </summary>
public class Host(MelonMod mod)
{
    /// <summary>
    /// This list is printed only when a command is unknown, so it has to be kept in step with the
    /// cases in Run by hand.
    /// </summary>
    const string Commands = "scene NAME, frames N, key NAME, click TEXT, type NAME TEXT, look NAME|none, phone open|close|home, "
        + "give OBJECT ITEM N, drag X1 Y1 X2 Y2, lobby host DIR|join DIR|leave, screen, world, quit";

    /// <summary>
    /// Set by End, so a second quit does not tell the mod twice or leave a lobby twice.
    /// </summary>
    public bool Ended { get; private set; }

    /// <summary>Finds the mod's type through the assembly's MelonInfo, creates it and sets its Info.</summary>
    public static MelonMod LoadMod(Assembly assembly)
    {
        // SystemType is the type that MelonInfo names, and the mod is created from it with its
        // parameterless constructor. Info is set only after construction, so the mod's constructor
        // runs without it.
        var info = assembly.GetCustomAttribute<MelonInfoAttribute>()
            ?? throw new InvalidOperationException(assembly.GetName().Name + " carries no MelonInfo attribute");
        var loaded = (MelonMod)Activator.CreateInstance(info.SystemType);
        loaded.Info = info;
        return loaded;
    }

    /// <summary>One frame: time, the game, the mod's Update and LateUpdate, then the input edges end.</summary>
    public void Frame()
    {
        // Each frame is a fixed 1/60 s. That makes "frames 60" exactly one second and "frames
        // 1800" thirty seconds.
        Time.Advance(1f / 60f);
        // The game ticks before the mod updates, so within one frame the mod sees what the game
        // has just done.
        Call(World.Tick);
        Call(mod.OnUpdate);
        Call(mod.OnLateUpdate);
        // Input ends last, so a key or mouse change made before Frame is visible to both Update
        // and LateUpdate of that one frame.
        Input.EndFrame();
    }

    /// <summary>The application quits: the mod is told, and a lobby is left.</summary>
    public void End()
    {
        if (Ended) return;
        Ended = true;
        // The mod is told of the quit while it is still in any lobby; only then is the lobby left.
        Call(mod.OnApplicationQuit);
        Lobby.Leave();
    }

    /// <summary>Runs one command line and returns what it prints. A wrong command says what is wrong.</summary>
    public string Execute(string line)
    {
        line = line.Trim();
        // Blank lines and lines starting with # print nothing and run no frame, so scripts can
        // carry comments.
        if (line.Length == 0 || line.StartsWith('#')) return "";
        int space = line.IndexOf(' ');
        // The line is split at the first space only. The command is lower-cased later, while rest
        // keeps its case and inner spaces, so names like "Stack limit" survive.
        string command = space < 0 ? line : line[..space], rest = space < 0 ? "" : line[(space + 1)..].Trim();
        var output = new StringWriter();
        // The message of any exception becomes the output, so a wrong command prints its reason
        // and the caller goes on. Effects made before the throw stay in place.
        try { Run(command.ToLowerInvariant(), rest, output); }
        catch (Exception e) { output.WriteLine(e.Message); }
        return output.ToString();
    }

    void Run(string command, string rest, StringWriter o)
    {
        switch (command)
        {
            case "scene":
                // The scene loads and the mod is told, but no frame runs; the mod's own updates
                // start with the next command that advances time.
                int index = World.Load(Need(rest, "scene NAME"));
                Call(() => mod.OnSceneWasLoaded(index, World.Scene));
                break;
            case "frames":
                // "frames 0" runs nothing. Number rejects negatives and non-integers before the
                // loop starts.
                for (int i = Number(Need(rest, "frames N")); i > 0; i--) Frame();
                break;
            case "key":
                // The key is pressed and one frame follows, so the mod sees it as pressed in that
                // single Update.
                Input.PressKey(Key(Need(rest, "key NAME")));
                Frame();
                break;
            case "click": Click(Need(rest, "click TEXT"), o); break;
            case "type": Type(Need(rest, "type NAME TEXT"), o); break;
            case "look":
                // Need has already rejected an empty rest. "none" clears what is looked at; any
                // other text is passed on as the name to look at.
                World.Look(Need(rest, "look NAME|none") is "none" ? null : rest);
                Frame();
                break;
            case "phone": UsePhone(rest); break;
            case "give": Give(rest, o); break;
            case "drag": Drag(rest); break;
            case "lobby": UseLobby(rest, o); break;
            // screen and world only print. They advance no frame and change nothing.
            case "screen": o.Write(View.Screen()); break;
            case "world": o.Write(View.World()); break;
            case "quit": End(); break;
            default: throw new ArgumentException($"unknown command '{command}'; commands: {Commands}");
        }
    }

    static string Need(string value, string usage) =>
        value.Length > 0 ? value : throw new ArgumentException("usage: " + usage);

    /// <summary>
    /// Parsed in the invariant culture and never negative: "-1" and "1.5" both fail with "is not a
    /// count".
    /// </summary>
    static int Number(string s) =>
        int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) && n >= 0 ? n
            : throw new ArgumentException($"'{s}' is not a count");

    static float Coordinate(string s) =>
        float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f
            : throw new ArgumentException($"'{s}' is not a screen coordinate");

    /// <summary>
    /// Digit-only names are rejected, because Enum.TryParse accepts numbers; Alpha5 must be named,
    /// not written as 5. IsDefined rejects what TryParse still lets through, such as "-5" or
    /// comma-joined names that combine into an undefined value.
    /// </summary>
    static KeyCode Key(string name) =>
        !name.All(char.IsDigit) && Enum.TryParse(name, true, out KeyCode key) && Enum.IsDefined(key) ? key
            : throw new ArgumentException($"'{name}' is no KeyCode (e.g. F6, Escape, Return, A, Alpha1)");

    /// <summary>Exceptions from the mod are logged and the game goes on, as the loader and Unity do.</summary>
    static void Call(Action action)
    {
        // A mod exception is logged with its stack trace and swallowed, so the frame or command
        // carries on.
        try { action(); }
        catch (Exception e) { MelonLogger.Error(e.ToString()); }
    }

    void Click(string text, StringWriter o)
    {
        // FindButton returns the button and a message. With no button, the message is the error.
        // With a button, a message is a notice that is printed before the click still happens.
        var (found, why) = Ui.FindButton(text);
        if (found == null) throw new ArgumentException(why);
        if (why != null) o.WriteLine(why);
        Call(found.onClick.Invoke);
        Frame();
    }

    /// <summary>NAME may hold spaces: the longest leading part that names a visible object is NAME.</summary>
    void Type(string rest, StringWriter o)
    {
        // Candidates run from the whole rest back to each earlier space. For "Setting:Stack limit
        // 100", the whole string is tried first, then "Setting:Stack limit" matches and the text
        // is "100". The loop ends when no space is left (LastIndexOf gives -1).
        for (int cut = rest.Length; cut > 0; cut = rest.LastIndexOf(' ', cut - 1))
        {
            string name = rest[..cut].TrimEnd();
            if (!Ui.Shows(name)) continue;
            TMP_InputField field = Ui.FindField(name);
            string text = rest[cut..].Trim();
            Call(() => field.Type(text));
            Frame();
            return;
        }
        // Only the first word is echoed, since the name's real length is unknown once nothing has
        // matched.
        throw new ArgumentException($"nothing on screen is named '{rest.Split(' ')[0]}…' (e.g. Setting:Stack limit, Item:<id>, Search)");
    }

    void UsePhone(string what)
    {
        switch (what)
        {
            case "open": Phone.Open(); Frame(); break;
            // Closing goes through Call, so a failure there is logged and the frame still runs. A
            // failure in Open instead ends the command before its frame.
            case "close": Call(Phone.PutAway); Frame(); break;
            case "home":
                if (!Phone.IsOpen) throw new InvalidOperationException("the phone is put away");
                // The button is held for one frame and released in the next, so the mod sees a
                // press and then a release at the centre of the home button.
                Vector2 at = Phone.HomeButtonRect.center;
                Input.SetMouse(at, true);
                Frame();
                Input.SetMouse(at, false);
                Frame();
                break;
            default: throw new ArgumentException("usage: phone open|close|home");
        }
    }

    static void Give(string rest, StringWriter o)
    {
        // Exactly three words are required, so object and item names here cannot contain spaces.
        // An unknown name's error lists the valid names.
        string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length != 3) throw new ArgumentException("usage: give OBJECT ITEM N");
        Entity target = World.Find(words[0])
            ?? throw new ArgumentException($"no object '{words[0]}' ({string.Join(", ", World.Entities.Select(e => e.name))})");
        ItemDefinition item = Registry.Find(words[1])
            ?? throw new ArgumentException($"no item '{words[1]}' ({string.Join(", ", Registry.Items.Select(i => i.ID))})");
        int n = Number(words[2]);
        // put may be less than n when the target runs out of room; the line reports both numbers
        // and the resulting slots.
        int put = target.Give(item, n);
        o.WriteLine($"{target.name}: {put} of {n} {item.ID} went in; slots: {View.Slots(target)}");
    }

    /// <summary>Presses at the start, moves in four steps with the button held, and releases at the end.</summary>
    void Drag(string rest)
    {
        string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length != 4) throw new ArgumentException("usage: drag X1 Y1 X2 Y2");
        var from = new Vector2(Coordinate(words[0]), Coordinate(words[1]));
        var to = new Vector2(Coordinate(words[2]), Coordinate(words[3]));
        // Steps 0 to 4 give five frames with the button held. For "drag 960 770 1060 670" the
        // mouse sits at (960,770), (985,745), (1010,720), (1035,695) and (1060,670). The release
        // follows at the end point in a sixth frame.
        for (int step = 0; step <= 4; step++)
        {
            Input.SetMouse(from + (to - from) * (step / 4f), true);
            Frame();
        }
        Input.SetMouse(to, false);
        Frame();
    }

    void UseLobby(string rest, StringWriter o)
    {
        int space = rest.IndexOf(' ');
        // The first word is the action and everything after it is DIR, so a directory may contain
        // spaces.
        string what = space < 0 ? rest : rest[..space], dir = space < 0 ? "" : rest[(space + 1)..].Trim();
        switch (what)
        {
            case "host":
                Lobby.Host(Need(dir, "lobby host DIR"));
                o.WriteLine($"hosting a lobby in {dir}");
                break;
            case "join":
                // Join returns false when no host is found in DIR, and that becomes the command's
                // error.
                if (!Lobby.Join(Need(dir, "lobby join DIR"))) throw new InvalidOperationException($"nobody hosts a lobby in {dir}");
                o.WriteLine($"joined the lobby in {dir} ({Lobby.MemberCount} members)");
                break;
            case "leave":
                if (!Lobby.InLobby) throw new InvalidOperationException("not in a lobby");
                Lobby.Leave();
                o.WriteLine("left the lobby");
                break;
            default: throw new ArgumentException("usage: lobby host DIR|join DIR|leave");
        }
        // The closing frame runs only when the action succeeded; any throw above skips it.
        Frame();
    }
}
