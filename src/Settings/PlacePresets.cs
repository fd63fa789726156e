using SCH1_StackLimitPlus.Game;

namespace SCH1_StackLimitPlus.Settings;

public enum PlacePreset { PocketsOnly, ExceptStations, Everywhere }

public static class PlacePresets
{
    /// <summary>Whether a preset applies the item limits at a place; elsewhere it keeps vanilla.</summary>
    static bool UsesLimits(PlacePreset p, Place place) => p switch
    {
        PlacePreset.PocketsOnly => place == Place.Pockets,
        PlacePreset.ExceptStations => !LimitResolver.IsStation(place),
        _ => true,
    };

    /// <summary>Sets every place's mode; the custom numbers are kept.</summary>
    public static void Apply(ModSettings s, PlacePreset preset)
    {
        foreach (var (place, setting) in s.Places)
            setting.Mode = UsesLimits(preset, place) ? PlaceMode.ItemLimits : PlaceMode.Vanilla;
    }

    /// <summary>The preset the place modes match, or null.</summary>
    public static PlacePreset? Current(ModSettings s)
    {
        foreach (PlacePreset p in Enum.GetValues<PlacePreset>())
            if (s.Places.All(kv => kv.Value.Mode == (UsesLimits(p, kv.Key) ? PlaceMode.ItemLimits : PlaceMode.Vanilla)))
                return p;
        return null;
    }
}
