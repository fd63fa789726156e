using MDSAPI.World;

namespace SCH1_StackLimitPlus.Game;

/// <summary>Which place a slot's owner counts as, found by its game type and kept per object.</summary>
public static class PlaceResolver
{
    static readonly Dictionary<string, Place> ByType = new()
    {
        ["PlayerInventory"] = Place.Pockets,
        ["StorageEntity"] = Place.Storage,
        ["CashCase"] = Place.Storage,
        ["LandVehicle"] = Place.Vehicles,
        ["DeliveryVehicle"] = Place.Deliveries,
        ["NPCInventory"] = Place.Npcs,
        ["DryingRack"] = Place.DryingRack,
        ["BrickPress"] = Place.BrickPress,
        ["Cauldron"] = Place.Cauldron,
        ["ChemistryStation"] = Place.ChemistryStation,
        ["LabOven"] = Place.LabOven,
        ["MixingStation"] = Place.MixingStation,
        ["MixingStationMk2"] = Place.MixingStation,
        ["PackagingStation"] = Place.PackagingStation,
    };

    /// <summary>By instance id; objects and ids are gone after a scene change.</summary>
    static readonly Dictionary<int, Place?> _cache = [];

    /// <summary>Null for an owner that is no place the mod knows.</summary>
    public static Place? Resolve(Entity owner)
    {
        if (owner == null) return null;
        int id = owner.GetInstanceID();
        if (!_cache.TryGetValue(id, out var place))
            _cache[id] = place = ByType.TryGetValue(owner.TypeName, out var p) ? p : null;
        return place;
    }

    public static void ClearCache() => _cache.Clear();
}
