using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SCH1_StackLimitPlus.Settings;

/// <summary>
/// Reads and writes StackLimitPlus.json. The older plain-text file is read only while no json
/// exists; the next save writes the json.
/// </summary>
public class SettingsStore(string jsonPath, string txtPath)
{
    /// <summary>Replace keeps a loaded dictionary from merging into the defaults.</summary>
    public static readonly JsonSerializerSettings Options = new()
    {
        Formatting = Formatting.Indented,
        ObjectCreationHandling = ObjectCreationHandling.Replace,
        Converters = { new StringEnumConverter() },
    };

    /// <summary>Raised with the reason when a file can't be read or written.</summary>
    public event Action<string> Error;

    public ModSettings Load()
    {
        ModSettings s = null;
        try
        {
            if (File.Exists(jsonPath)) s = JsonConvert.DeserializeObject<ModSettings>(File.ReadAllText(jsonPath), Options);
            else if (File.Exists(txtPath)) s = LoadText(File.ReadAllLines(txtPath));
        }
        catch (Exception e)
        {
            Error?.Invoke($"Could not read {Path.GetFileName(jsonPath)}, using defaults: {e.Message}");
        }
        s ??= ModSettings.CreateDefault();
        s.FillPlaces();
        return s;
    }

    /// <summary>The old file: a number alone on a line is the global limit; other lines are ignored.</summary>
    static ModSettings LoadText(string[] lines)
    {
        var s = ModSettings.CreateDefault();
        foreach (var line in lines)
            if (int.TryParse(line.Trim(), out var n) && n > 0) s.Global = n;
        return s;
    }

    public void Save(ModSettings s)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(jsonPath)));
            File.WriteAllText(jsonPath, JsonConvert.SerializeObject(s, Options));
        }
        catch (Exception e)
        {
            Error?.Invoke($"Could not save {Path.GetFileName(jsonPath)}: {e.Message}");
        }
    }
}
