namespace SCH1_StackLimitPlus.Settings;

/// <summary>One object's own settings; every null or Follow value follows its place.</summary>
public class ObjectSetting
{
    public ObjectSlotMode SlotMode { get; set; }
    public int SlotCustom { get; set; } = 100;
    public int? Capacity { get; set; }
    public float? CashPerSlot { get; set; }

    internal bool FollowsAll => SlotMode == ObjectSlotMode.Follow && Capacity == null && CashPerSlot == null;
}

/// <summary>The order matches the segments of the This object tab and the vehicle type rows.</summary>
public enum ObjectSlotMode { Follow, ItemLimits, Vanilla, Custom }

public static class ObjectSettings
{
    const string VehiclePrefix = "vehicle:";

    /// <summary>The stored setting, or a blank one (not stored) when there is none.</summary>
    public static ObjectSetting Get(ModSettings s, string key) =>
        s.Objects.TryGetValue(key, out var o) ? o : new ObjectSetting();

    /// <summary>Changes one object's setting; one that is back to following everything is dropped.</summary>
    public static void Update(ModSettings s, string key, Action<ObjectSetting> change)
    {
        var o = Get(s, key);
        change(o);
        if (o.FollowsAll) s.Objects.Remove(key);
        else s.Objects[key] = o;
    }

    public static string VehicleKey(string typeGuid) => VehiclePrefix + typeGuid;

    public static bool IsVehicle(string key) => key.StartsWith(VehiclePrefix, StringComparison.Ordinal);
}
