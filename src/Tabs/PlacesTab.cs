/*
 * Builds and refreshes the Places tab: a preset selector, one mode and custom-size row per place,
 * and one row per vehicle type. Build creates the controls and keeps each row's mode setter and
 * number field in dictionaries keyed by place or vehicle key, and every control callback writes to
 * settings through Commit. Refresh reads Core.Settings back into those controls. The vehicle rows
 * are created on the first refresh that finds any vehicle types, inside the column that Build
 * reserves for them.
 */
using SCH1_StackLimitPlus.Game;
using SCH1_StackLimitPlus.Settings;
using Il2CppTMPro;
using MDSAPI.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace SCH1_StackLimitPlus.UI.Tabs;

/// <summary>
/// The one most people will mostly use: pick a preset, then adjust the places it gets wrong.
/// Changes are written straight to settings.
/// </summary>
public class PlacesTab : Tab
{
    public override string Title => "Places";

    /// <summary>
    /// The order here sets the layout: the vehicle-types column and the Stations heading are
    /// inserted just before DryingRack, so every row from DryingRack onward falls under Stations.
    /// </summary>
    private static readonly (Place Place, string Title, string Detail)[] Rows =
    [
        (Place.Pockets, "Pockets", "Your inventory and hotbar"),
        (Place.Storage, "Storage", "Shelves, safes and racks"),
        (Place.Vehicles, "Vehicle trunks", "Every vehicle; change one type below"),
        (Place.Deliveries, "Deliveries", "Delivery vans; higher lets you order more at once"),
        (Place.Npcs, "Employees & dealers", "Their own inventories"),
        (Place.DryingRack, "Drying rack", "Vanilla keeps one batch per slot"),
        (Place.BrickPress, "Brick press", "Vanilla keeps one batch per slot"),
        (Place.Cauldron, "Cauldron", "Vanilla keeps one batch per slot"),
        (Place.ChemistryStation, "Chemistry station", "Vanilla keeps one batch per slot"),
        (Place.LabOven, "Lab oven", "Vanilla keeps one batch per slot"),
        (Place.MixingStation, "Mixing station", "Vanilla keeps one batch per slot"),
        (Place.PackagingStation, "Packaging station", "Vanilla keeps one batch per slot"),
    ];

    /// <summary>
    /// The segmented control's index is used directly as an index into this array, both when
    /// applying a preset and when showing the current one, so labels and presets stay paired by
    /// position.
    /// </summary>
    private static readonly (PlacePreset Preset, string Label)[] Presets =
    [
        (PlacePreset.PocketsOnly, "Pockets only"),
        (PlacePreset.ExceptStations, "All but stations"),
        (PlacePreset.Everywhere, "Everywhere"),
    ];

    /// <summary>
    /// Filled once in Build and read on every Refresh; each entry holds the setter for the row's
    /// mode selector and its custom-size field.
    /// </summary>
    private readonly Dictionary<Place, (Action<int> Mode, TMP_InputField Custom)> _rows = [];
    /// <summary>
    /// Keyed by ObjectSettings.VehicleKey(guid). It stays empty until BuildVehicleRows finds
    /// vehicle types, and Refresh uses that emptiness to decide whether to build them.
    /// </summary>
    private readonly Dictionary<string, (Action<int> Mode, TMP_InputField Custom)> _vehicleRows = [];
    private Action<int> _selectPreset = null!;
    private RectTransform _vehicles = null!;
    /// <summary>
    /// Kept so BuildVehicleRows, which runs later from Refresh, lays out its rows for the same
    /// layout as Build.
    /// </summary>
    private bool _phone;

    public override void Build(RectTransform content, bool phone)
    {
        _phone = phone;
        var root = ScrollBody(content, phone);

        UiFactory.SectionTitle(root, "Where limits apply", 12);
        var note = UiFactory.Text(root,
            "Item limits uses the Items tab. Vanilla keeps the game's own stack size. " +
            "Custom uses one number for every item there.", Theme.Small, Theme.TextMuted);
        note.enableWordWrapping = true;

        var presetRow = UiFactory.SettingRow(root, "Preset", null, phone, out _);
        var presetLabels = Array.ConvertAll(Presets, p => p.Label);

        _selectPreset = UiFactory.Segmented(presetRow, presetLabels,
            i => Commit(s => PlacePresets.Apply(s, Presets[i].Preset)));

        UiFactory.SectionTitle(root, "Inventories", 18);

        foreach (var (place, title, detail) in Rows)
        {
            if (place == Place.DryingRack)
            {
                // Vehicle types are built on first refresh, once the list has been loaded.
                _vehicles = UiFactory.Column(root, 0, "VehicleTypes").GetComponent<RectTransform>();
                UiFactory.SectionTitle(root, "Stations", 18);
            }

            // Station rows get no detail line; the shared note after the loop explains them
            // instead.
            var row = UiFactory.SettingRow(root, title,
                LimitResolver.IsStation(place) ? null : detail, phone, out _);

            // The lambdas below capture p so that each row writes only to its own place.
            var p = place;
            // The segment index is cast straight to PlaceMode, so the label order Item limits,
            // Vanilla, Custom has to match that enum's order.
            var mode = UiFactory.Segmented(row, ["Item limits", "Vanilla", "Custom"], i => Commit(s =>
                s.Places[p].Mode = (PlaceMode)i));

            var field = UiFactory.NumberField(row, v => Commit(s =>
            {
                // Typing a number switches the place to Custom. An empty field gives null, which
                // still sets the mode but keeps the previous custom value.
                s.Places[p].Mode = PlaceMode.Custom;
                if (v is { } n) s.Places[p].Custom = n;
            }), 1, 9999, 84);

            _rows[place] = (mode, field);
        }

        var stationNote = UiFactory.Text(root,
            "Stations on vanilla let workers spread batches over every slot, so nothing gets halved.",
            Theme.Small, Theme.TextMuted);
        stationNote.enableWordWrapping = true;
    }

    /// <summary>
    /// Builds one row per vehicle type, on the first refresh that finds any.
    /// </summary>
    private void BuildVehicleRows()
    {
        var items = VehicleTypes.All();
        if (items.Count == 0) return;   // Re-checked on the next refresh

        UiFactory.SectionTitle(_vehicles, "Vehicle types", 18);
        foreach (var (guid, name) in items)
        {
            var key = ObjectSettings.VehicleKey(guid);
            var row = UiFactory.SettingRow(_vehicles, name, null, _phone, out _);

            // Index 0 here is "Same as trunks", and the index is cast to ObjectSlotMode, so these
            // four labels follow that enum's order.
            var mode = UiFactory.Segmented(row, ["Same as trunks", "Item limits", "Vanilla", "Custom"], i =>
                Commit(s => ObjectSettings.Update(s, key, o => o.SlotMode = (ObjectSlotMode)i)));

            var custom = UiFactory.NumberField(row, v => Commit(s => ObjectSettings.Update(s, key, o =>
            {
                o.SlotMode = ObjectSlotMode.Custom;
                if (v is { } n) o.SlotCustom = n;
            })), 1, 9999, 84);

            _vehicleRows[key] = (mode, custom);
        }
    }

    public override void Refresh()
    {
        var s = Core.Settings;

        var current = PlacePresets.Current(s);
        // When the settings match no preset, or match one that is not in Presets, the selector is
        // given -1.
        _selectPreset(current == null ? -1 : Array.FindIndex(Presets, p => p.Preset == current));

        foreach (var (place, (mode, field)) in _rows)
        {
            var setting = s.Places[place];
            mode((int)setting.Mode);
            ShowField(field, setting.Custom, setting.Mode == PlaceMode.Custom);
        }

        // This runs on each refresh until VehicleTypes.All returns a non-empty list. Once rows
        // exist, they are not rebuilt.
        if (_vehicleRows.Count == 0) BuildVehicleRows();
        foreach (var (key, (mode, field)) in _vehicleRows)
        {
            var o = ObjectSettings.Get(s, key);
            mode((int)o.SlotMode);
            ShowField(field, o.SlotCustom, o.SlotMode == ObjectSlotMode.Custom);
        }
    }

    /// <summary>
    /// Writes the stored value into the field without firing its change callback, shows the field
    /// only when its mode is Custom, and locks it when ReadOnly.
    /// </summary>
    private static void ShowField(TMP_InputField field, int value, bool shown)
    {
        field.SetTextWithoutNotify(value.ToString());        // Keeps the value when hidden
        field.placeholder.As<TextMeshProUGUI>().text = "100";
        UiFactory.SetShown(field, shown);
        field.interactable = !ReadOnly;
        // Every Button under the field's parent is locked or unlocked together with the field.
        foreach (var step in field.transform.parent.GetComponentsInChildren<Button>()) step.interactable = !ReadOnly;
    }
}
