using MDSAPI.World;
using SCH1_StackLimitPlus.Settings;
using UnityEngine;

namespace SCH1_StackLimitPlus.Game;

/// <summary>What the rules need to know of an item. Vanilla is its stack size as first seen.</summary>
public record ItemInfo(string Id, string Category, int Vanilla, bool Excluded);

public class CatalogItem(ItemInfo info, string name, Sprite icon, ItemDefinition definition)
{
    public ItemInfo Info { get; } = info;
    public string Name { get; } = name;
    public Sprite Icon { get; } = icon;
    /// <summary>The Items tab's filter chips group by category.</summary>
    public string Group => Info.Category;
    internal ItemDefinition Definition { get; } = definition;
}

/// <summary>The game's items, with their vanilla sizes, and the item limits written into them.</summary>
public class ItemCatalog
{
    readonly List<CatalogItem> _items = [];
    readonly HashSet<string> _ids = [];

    /// <summary>From game item to catalog entry, for the slot hook. Cleared on a scene change.</summary>
    static readonly Dictionary<ItemDefinition, CatalogItem> _byDefinition = [];

    public IReadOnlyList<CatalogItem> Items => _items;

    /// <summary>Adds the items the game has that aren't listed yet; a listed item keeps the vanilla size seen first.</summary>
    public void Rescan()
    {
        foreach (var def in Registry.Items)
        {
            if (!_ids.Add(def.ID)) continue;
            _items.Add(new CatalogItem(new ItemInfo(def.ID, def.Category, def.StackLimit, def.OwnQuantity), def.Name, def.Icon, def));
        }
    }

    /// <summary>Sets every item's stack limit: its own entry, else the inherited limit.</summary>
    public void Apply(ModSettings s)
    {
        Rescan();
        foreach (var item in _items) item.Definition.StackLimit = LimitResolver.ItemLimit(s, item.Info);
    }

    /// <summary>The entry for a game item, or null when the item isn't listed.</summary>
    internal CatalogItem Find(ItemDefinition def)
    {
        if (_byDefinition.TryGetValue(def, out var item)) return item;
        item = _items.Find(i => i.Info.Id == def.ID);
        if (item != null) _byDefinition[def] = item;
        return item;
    }

    public static void ClearPointerCache() => _byDefinition.Clear();
}
