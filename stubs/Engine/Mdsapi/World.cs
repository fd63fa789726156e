// Stand-in for the game world that MDSAPI gives access to (MDSAPI.World): item definitions,
// containers whose slots fill up to the capacity the game asks (through the slot-capacity hook),
// vehicles, stations, the economy's constants, and the scenes ("Main" builds the world and, a few
// frames later, the player). Plain data; no physics, no drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MDSAPI.Network;
using MDSAPI.Players;
using MDSAPI.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace MDSAPI.World
{
    public class ItemDefinition
    {
        public string ID { get; }
        public string Name { get; }
        public string Category { get; }
        public int StackLimit { get; set; }
        public Sprite Icon { get; }
        /// <summary>The item carries its own amount (cash): a slot holds up to Economy.CashPerSlot of it.</summary>
        public bool OwnQuantity { get; }

        internal ItemDefinition(string id, string name, string category, int stackLimit, Sprite icon, bool ownQuantity = false)
        {
            ID = id; Name = name; Category = category; StackLimit = stackLimit; Icon = icon; OwnQuantity = ownQuantity;
        }
    }

    public static class Registry
    {
        public static IReadOnlyList<ItemDefinition> Items { get; } = Build();

        // host: an item by id or name (case-insensitive), or null.
        public static ItemDefinition Find(string idOrName) => Items.FirstOrDefault(i =>
            string.Equals(i.ID, idOrName, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(i.Name, idOrName, StringComparison.OrdinalIgnoreCase));

        static List<ItemDefinition> Build()
        {
            var list = new List<ItemDefinition>();
            void Add(string category, int stack, params string[] names)
            {
                foreach (string name in names)
                    list.Add(new ItemDefinition(name.ToLowerInvariant().Replace(' ', '_'), name, category, stack, Icon(list.Count)));
            }
            Add("Product", 20, "Herb", "Powder", "Crystal");
            Add("Packaging", 20, "Baggie", "Jar");
            Add("Agriculture", 10, "Soil", "Fertilizer", "Plant pot");
            Add("Ingredient", 10, "Sugar", "Energy drink", "Baking soda");
            Add("Consumable", 10, "Cola", "Chips");
            Add("Tools", 1, "Trowel");
            Add("Tools", 5, "Spray bottle");
            Add("Equipment", 5, "Scale");
            Add("Furniture", 10, "Chair", "Table");
            Add("Lighting", 10, "Lamp", "Grow light");
            Add("Decoration", 10, "Poster", "House plant");
            Add("Storage", 10, "Crate", "Small shelf");
            Add("Clothing", 5, "Cap", "Jacket");
            Add("Seeds", 10, "Green seed", "Purple seed");
            list.Add(new ItemDefinition("cash", "Cash", "Cash", 1000, Icon(list.Count), ownQuantity: true));
            return list;
        }

        /// <summary>A small one-colour picture, a different hue per item.</summary>
        static Sprite Icon(int n)
        {
            var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            var c = new Color((n * 0.37f) % 1f, (n * 0.61f + 0.3f) % 1f, (n * 0.23f + 0.6f) % 1f, 1f);
            for (int y = 0; y < 4; y++) for (int x = 0; x < 4; x++) tex.SetPixel(x, y, c);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 100f);
        }
    }

    public class ItemSlot
    {
        public Entity Owner { get; internal set; }
        public int Index { get; internal set; }
        public ItemDefinition Item { get; internal set; }
        public int Quantity { get; internal set; }

        public override string ToString() => Item == null ? "-" : $"{Item.ID}×{Quantity}";
    }

    public static class Slots
    {
        /// <summary>The game's slot-capacity hook: a null answer leaves the game's own.</summary>
        public static Func<ItemSlot, ItemDefinition, int?> CapacityHook;

        /// <summary>How many of an item a slot takes: cash by the cash-per-slot value, else the hook's answer or the item's stack limit.</summary>
        public static int Capacity(ItemSlot slot, ItemDefinition def) =>
            def.OwnQuantity ? (int)Economy.CashPerSlot : CapacityHook?.Invoke(slot, def) ?? def.StackLimit;
    }

    /// <summary>A thing in the world with item slots.</summary>
    public class Entity : MonoBehaviour
    {
        public string Guid { get; internal set; }
        public string DisplayName { get; internal set; }
        public List<ItemSlot> Slots { get; } = new List<ItemSlot>();
        public string TypeName => GetType().Name;

        /// <summary>Puts up to n in: slots with the same item first, up to their capacity, then empty ones. Returns how many went in.</summary>
        public int Give(ItemDefinition def, int n)
        {
            int left = n;
            foreach (ItemSlot slot in Slots.Where(s => s.Item == def).Concat(Slots.Where(s => s.Item == null)))
            {
                if (left <= 0) break;
                int put = Math.Min(left, MDSAPI.World.Slots.Capacity(slot, def) - slot.Quantity);
                if (put <= 0) continue;
                slot.Item = def;
                slot.Quantity += put;
                left -= put;
            }
            return n - left;
        }
    }

    public class PlayerInventory : Entity { }
    public class StorageEntity : Entity { }
    public class LandVehicle : Entity { public VehicleType VehicleType { get; internal set; } }
    public class DeliveryVehicle : Entity { }
    public class NPCInventory : Entity { }
    public class CashCase : Entity { }
    public class DryingRack : Entity { public int ItemCapacity { get; set; } = Stations.DryingRackCapacity; }
    public class BrickPress : Entity { }
    public class Cauldron : Entity { }
    public class ChemistryStation : Entity { }
    public class LabOven : Entity { }
    public class MixingStation : Entity { public int MaxMixQuantity { get; set; } }
    public class MixingStationMk2 : MixingStation { }
    public class PackagingStation : Entity { }

    public class VehicleType
    {
        public string Guid { get; }
        public string Name { get; }
        internal VehicleType(string name) { Guid = World.GuidOf("vehicle:" + name); Name = name; }
    }

    public static class Vehicles
    {
        internal static readonly List<VehicleType> List = new List<VehicleType>();
        /// <summary>The vehicle types; empty until Main is built.</summary>
        public static IReadOnlyList<VehicleType> Types => List;
    }

    public class MixerType
    {
        public string TypeName { get; }
        public string Name { get; }
        public int MaxMix { get; }
        internal MixerType(string typeName, string name, int maxMix) { TypeName = typeName; Name = name; MaxMix = maxMix; }
    }

    public static class Stations
    {
        public static int DryingRackCapacity => 20;
        public static IReadOnlyList<MixerType> MixerTypes { get; } = new[]
        {
            new MixerType("MixingStation", "Mixing station", 10),
            new MixerType("MixingStationMk2", "Mixing station Mk2", 20),
        };
    }

    public static class Economy
    {
        public static float CashPerSlot { get; set; } = 1000f;
        public static float AtmWeeklyLimit { get; set; } = 10000f;
    }

    // host: the scenes and the frame, driven by the start program.
    public static class World
    {
        static readonly string[] Scenes = { "Menu", "Main" };
        static readonly List<Entity> _entities = new List<Entity>();
        static int _spawnIn;

        // host: the loaded scene's name, or null.
        public static string Scene { get; private set; }

        // host: the live entities of the scene, in the order they were built.
        public static IEnumerable<Entity> Entities => _entities.Where(e => e != null);

        // host: unloads the scene's objects and builds the named one; returns its build index.
        public static int Load(string scene)
        {
            int index = Array.FindIndex(Scenes, s => string.Equals(s, scene, StringComparison.OrdinalIgnoreCase));
            if (index < 0) throw new ArgumentException($"unknown scene '{scene}' (scenes: {string.Join(", ", Scenes)})");
            SceneManager.UnloadScene();
            Scene = Scenes[index];
            _entities.Clear();
            Vehicles.List.Clear();
            LocalPlayer.Exists = false;
            LocalPlayer.Looking = null;
            _spawnIn = 0;
            new GameObject("EventSystem").AddComponent<EventSystem>();
            if (Scene == "Main") BuildMain();
            return index;
        }

        static void BuildMain()
        {
            Hud.Build();
            Phone.Build();
            var box = new VehicleType("Box van");
            var pickup = new VehicleType("Pickup");
            Vehicles.List.AddRange(new[] { box, pickup });

            var root = new GameObject("World");
            T Add<T>(string name, string display, int slots) where T : Entity
            {
                var go = new GameObject(name);
                go.transform.SetParent(root.transform, false);
                T e = go.AddComponent<T>();
                e.Guid = GuidOf("entity:" + name);
                e.DisplayName = display;
                for (int i = 0; i < slots; i++) e.Slots.Add(new ItemSlot { Owner = e, Index = i });
                _entities.Add(e);
                return e;
            }
            Add<PlayerInventory>("Pockets", "Pockets", 8);
            Add<StorageEntity>("Shelf", "Wooden shelf", 4);
            Add<LandVehicle>("Van", "Box van", 4).VehicleType = box;
            Add<LandVehicle>("Pickup", "Pickup truck", 4).VehicleType = pickup;
            Add<DeliveryVehicle>("DeliveryVan", "Delivery van", 4);
            Add<NPCInventory>("Worker", "Worker", 4);
            Add<DryingRack>("DryingRack", "Drying rack", 2);
            Add<DryingRack>("DryingRack2", "Drying rack", 2);
            Add<BrickPress>("BrickPress", "Brick press", 2);
            Add<Cauldron>("Cauldron", "Cauldron", 2);
            Add<ChemistryStation>("ChemistryStation", "Chemistry station", 2);
            Add<LabOven>("LabOven", "Lab oven", 2);
            foreach (MixerType type in Stations.MixerTypes)
            {
                MixingStation m = type.TypeName == "MixingStationMk2"
                    ? Add<MixingStationMk2>("MixerMk2", type.Name, 2)
                    : Add<MixingStation>("Mixer", type.Name, 2);
                m.MaxMixQuantity = type.MaxMix;
            }
            Add<PackagingStation>("PackagingStation", "Packaging station", 2);
            Add<CashCase>("CashCase", "Worker's cash case", 4);
            _spawnIn = 30;
        }

        // host: one frame of the game, run before the mod's OnUpdate.
        public static void Tick()
        {
            if (_spawnIn > 0 && --_spawnIn == 0)
            {
                LocalPlayer.Exists = true;
                Controls.Reset();
            }
            InteractionPrompt.Tick(LocalPlayer.LookedAt);
            // Escape: the exit handlers first; none took it, so an open phone is put away.
            if (Input.GetKeyDown(KeyCode.Escape) && !Controls.Exit() && Phone.IsOpen) Phone.PutAway();
            Phone.Tick();
            HudQuest.Tick();
            Lobby.Poll();
        }

        // host: points the player at an entity by object name, or at nothing (null).
        public static void Look(string name)
        {
            if (!LocalPlayer.Exists) throw new InvalidOperationException("the player hasn't spawned yet");
            if (!Controls.LookEnabled) throw new InvalidOperationException("looking around is disabled right now");
            if (name == null) { LocalPlayer.Looking = null; return; }
            Entity e = Find(name) ?? throw new ArgumentException($"nothing named '{name}' to look at ({string.Join(", ", Entities.Where(x => !(x is PlayerInventory)).Select(x => x.name))})");
            if (e is PlayerInventory) throw new ArgumentException("the pockets are the player's own");
            LocalPlayer.Looking = e;
        }

        // host: an entity by object name (case-insensitive), or null.
        public static Entity Find(string name) =>
            Entities.FirstOrDefault(e => string.Equals(e.name, name, StringComparison.OrdinalIgnoreCase));

        internal static string GuidOf(string key) => new System.Guid(MD5.HashData(Encoding.UTF8.GetBytes(key))).ToString();
    }
}
