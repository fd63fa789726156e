using MDSAPI.World;

namespace SCH1_StackLimitPlus.Game;

/// <summary>Hooks into the game.</summary>
public static class Hooks
{
    /// <summary>The game asks this how many of an item a slot takes; null leaves the game's own answer.</summary>
    public static void Install() => Slots.CapacityHook = SlotCapacity;

    static int? SlotCapacity(ItemSlot slot, ItemDefinition def)
    {
        try
        {
            var place = PlaceResolver.Resolve(slot.Owner);
            var item = place == null ? null : Core.Catalog.Find(def);
            if (item == null) return null;
            var vehicleType = (slot.Owner as LandVehicle)?.VehicleType?.Guid;
            return LimitResolver.SlotCapacity(Core.Settings, item.Info, place.Value, slot.Owner.Guid, vehicleType);
        }
        catch (Exception e)
        {
            Core.ErrorOnce($"Slot capacity hook failed: {e.Message}");
            return null;
        }
    }
}
