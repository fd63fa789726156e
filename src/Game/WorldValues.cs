using MDSAPI.World;
using SCH1_StackLimitPlus.Settings;

namespace SCH1_StackLimitPlus.Game;

/// <summary>Cash per slot, the ATM limit, and the sizes of drying racks and mixers.</summary>
public static class WorldValues
{
    /// <summary>
    /// The game's own values, as first seen: "CashPerSlot", "AtmWeeklyLimit", "DryingRack" and
    /// MixerKey(type) for each mixer type.
    /// </summary>
    public static Dictionary<string, float> Vanilla { get; } = [];

    public static string MixerKey(string type) => "Mixer:" + type;

    /// <summary>Records the vanilla values before anything is changed.</summary>
    public static void Install()
    {
        Vanilla.TryAdd("CashPerSlot", Economy.CashPerSlot);
        Vanilla.TryAdd("AtmWeeklyLimit", Economy.AtmWeeklyLimit);
        Vanilla.TryAdd("DryingRack", Stations.DryingRackCapacity);
        foreach (var mixer in Stations.MixerTypes) Vanilla.TryAdd(MixerKey(mixer.TypeName), mixer.MaxMix);
    }

    /// <summary>The values that need no world: the setting, else vanilla.</summary>
    public static void ApplyConstants(ModSettings s)
    {
        Economy.CashPerSlot = s.CashPerSlot ?? Vanilla["CashPerSlot"];
        Economy.AtmWeeklyLimit = s.AtmWeeklyLimit ?? Vanilla["AtmWeeklyLimit"];
    }

    /// <summary>The constants, then every rack and mixer: its own capacity, else its kind's setting, else vanilla.</summary>
    public static void Apply(ModSettings s)
    {
        ApplyConstants(s);
        foreach (var rack in UnityEngine.Object.FindObjectsOfType<DryingRack>())
            rack.ItemCapacity = ObjectSettings.Get(s, rack.Guid).Capacity ?? s.DryingRackCapacity ?? (int)Vanilla["DryingRack"];
        foreach (var mixer in UnityEngine.Object.FindObjectsOfType<MixingStation>())
            mixer.MaxMixQuantity = ObjectSettings.Get(s, mixer.Guid).Capacity
                ?? (s.MixerMaxMix.TryGetValue(mixer.TypeName, out var n) ? n : (int)Vanilla[MixerKey(mixer.TypeName)]);
    }
}
