using SCH1_StackLimitPlus.Settings;

namespace SCH1_StackLimitPlus.Game;

/// <summary>The rules: what limit an item has, and how many of it one slot takes.</summary>
public static class LimitResolver
{
    public static bool IsStation(Place place) => place >= Place.DryingRack;

    /// <summary>
    /// What an item has without an entry of its own: its category's limit, else the global one,
    /// else its vanilla size. Items with their own count, and unstackable ones unless included,
    /// keep their vanilla size.
    /// </summary>
    public static int InheritedItemLimit(ModSettings s, ItemInfo info)
    {
        if (info.Excluded || (info.Vanilla == 1 && !s.IncludeUnstackable)) return info.Vanilla;
        return s.Categories.TryGetValue(info.Category, out var c) ? c : s.Global ?? info.Vanilla;
    }

    /// <summary>The item's own entry, else what it inherits.</summary>
    public static int ItemLimit(ModSettings s, ItemInfo info) =>
        s.Items.TryGetValue(info.Id, out var n) ? n : InheritedItemLimit(s, info);

    /// <summary>
    /// The slot rule: the object's own mode unless it follows, else its vehicle type's unless that
    /// follows, else the place's. Custom takes the number of the level that chose it.
    /// </summary>
    public static int SlotCapacity(ModSettings s, ItemInfo info, Place place, string objectGuid, string vehicleTypeGuid)
    {
        var own = Chosen(s, objectGuid) ?? Chosen(s, vehicleTypeGuid == null ? null : ObjectSettings.VehicleKey(vehicleTypeGuid));
        // ObjectSlotMode is PlaceMode shifted by the leading Follow.
        var (mode, custom) = own != null
            ? ((PlaceMode)(own.SlotMode - 1), own.SlotCustom)
            : (s.Places[place].Mode, s.Places[place].Custom);
        return mode switch
        {
            PlaceMode.Vanilla => info.Vanilla,
            PlaceMode.Custom => custom,
            _ => ItemLimit(s, info),
        };
    }

    /// <summary>The stored setting under key, when it doesn't follow the level above.</summary>
    static ObjectSetting Chosen(ModSettings s, string key) =>
        key != null && s.Objects.TryGetValue(key, out var o) && o.SlotMode != ObjectSlotMode.Follow ? o : null;
}
