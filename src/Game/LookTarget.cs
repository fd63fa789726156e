using MDSAPI.Players;
using MDSAPI.World;
using SCH1_StackLimitPlus.Settings;

namespace SCH1_StackLimitPlus.Game;

/// <summary>An object that has settings of its own: storage, a vehicle, a station or a worker's cash case.</summary>
public class Target(Entity item, Place place)
{
    public Entity Item { get; } = item;
    public Place Place { get; } = place;
    public string Guid => Item.Guid;
    public string Name => Item.DisplayName;
    public bool CashCase => Item is MDSAPI.World.CashCase;
    /// <summary>Racks and mixers work on a number of items at once.</summary>
    public bool HasCapacity => Item is DryingRack or MixingStation;
}

/// <summary>What the player is looking at, when it is something with settings of its own.</summary>
public static class LookTarget
{
    public static Target Current { get; private set; }

    /// <summary>While the menu is closed, follows the player's look; open, it keeps what it had.</summary>
    public static void Tick(bool menuOpen)
    {
        if (menuOpen) return;
        var seen = LocalPlayer.LookedAt;
        // By reference: a destroyed object equals null, and a stale target must still be replaced.
        if (Current != null && ReferenceEquals(seen, Current.Item)) return;
        var place = PlaceResolver.Resolve(seen);
        bool settable = place is { } p && (p == Place.Storage || p == Place.Vehicles || LimitResolver.IsStation(p));
        Current = settable ? new Target(seen, place.Value) : null;
    }

    /// <summary>
    /// The game has one cash-per-slot value: a cash case with its own is in force while it is
    /// looked at, the world's otherwise.
    /// </summary>
    public static void TickCash()
    {
        var own = Current is { CashCase: true } t ? ObjectSettings.Get(Core.Settings, t.Guid).CashPerSlot : null;
        if (own != null) Economy.CashPerSlot = own.Value;
        else WorldValues.ApplyConstants(Core.Settings);
    }
}
