using SCH1_StackLimitPlus.Game;

namespace SCH1_StackLimitPlus.Settings;

/// <summary>
/// Everything the player set. A null value means "not set": the item, place or world keeps what
/// it inherits, and in the end the game's own value.
/// </summary>
public class ModSettings
{
    public int? Global { get; set; }
    public Dictionary<string, int> Categories { get; set; } = [];
    public Dictionary<string, int> Items { get; set; } = [];
    public bool IncludeUnstackable { get; set; }

    /// <summary>Holds every Place once loaded; see SettingsStore.</summary>
    public Dictionary<Place, PlaceSetting> Places { get; set; } = [];

    /// <summary>Single objects by guid, and vehicle types under ObjectSettings.VehicleKey.</summary>
    public Dictionary<string, ObjectSetting> Objects { get; set; } = [];

    public float? CashPerSlot { get; set; }
    public float? AtmWeeklyLimit { get; set; }
    public int? DryingRackCapacity { get; set; }
    /// <summary>Keyed by the mixer's type name.</summary>
    public Dictionary<string, int> MixerMaxMix { get; set; } = [];

    // Per-computer preferences: never taken from a lobby host.
    public string Hotkey { get; set; } = "F6";
    public int? WindowWidth { get; set; }
    public int? WindowHeight { get; set; }
    public bool HasTutorialCompleted { get; set; }

    /// <summary>Every place present, set as "All but stations" with a custom size of 100.</summary>
    public static ModSettings CreateDefault()
    {
        var s = new ModSettings();
        s.FillPlaces();
        return s;
    }

    /// <summary>Adds the places missing from older files, as the default preset has them.</summary>
    internal void FillPlaces()
    {
        var defaults = new ModSettings();
        foreach (Place p in Enum.GetValues<Place>()) defaults.Places[p] = new PlaceSetting();
        PlacePresets.Apply(defaults, PlacePreset.ExceptStations);
        foreach (var (place, setting) in defaults.Places) Places.TryAdd(place, setting);
    }
}

public class PlaceSetting
{
    public PlaceMode Mode { get; set; }
    public int Custom { get; set; } = 100;
}

/// <summary>The order matches the Places tab's segments.</summary>
public enum PlaceMode { ItemLimits, Vanilla, Custom }
