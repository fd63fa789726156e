using MDSAPI.World;

namespace SCH1_StackLimitPlus.Game;

public static class VehicleTypes
{
    /// <summary>The vehicle types the game has, as (guid, name); empty before the world loads.</summary>
    public static List<(string guid, string name)> All() => Vehicles.Types.Select(t => (t.Guid, t.Name)).ToList();
}
