using SCH1_StackLimitPlus.Game;
using SCH1_StackLimitPlus.Settings;
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SCH1_StackLimitPlus.UI.Tabs;

/// <summary>
/// What the player is looking at, and the settings for it.
///
/// Note the difference from the Places tab: there, every row changes the <b>world</b>. Here a
/// setting can be taken back with <i>Reset</i> or <i>Follow place</i>, because for a particular
/// object "no setting" means "follow what the place says", which is a different statement.
/// </summary>
public class ObjectTab : Tab
{
    public override string Title => "This object";
    public override bool PhoneVisible => false;
    /// <summary>
    /// The tab exists only while an object is open, so Refresh and Edit can assume a target most of
    /// the time but still check.
    /// </summary>
    public override bool Available => Core.OpenTarget != null;

    /// <summary>
    /// Reads Core.OpenTarget on every use, so the target can differ between two calls.
    /// </summary>
    private static Target? Target => Core.OpenTarget;

    private TextMeshProUGUI _name = null!, _place = null!;
    private Action<int> _selectMode = null!;
    private TMP_InputField _slotCustom = null!;
    private GameObject _capacityRow = null!;
    private TMP_InputField _capacity = null!;
    private Button _capacityReset = null!;
    private TextMeshProUGUI _count = null!;
    private GameObject _cashTitle = null!, _slotTitle = null!;
    private readonly List<GameObject> _slotSection = [];
    private TMP_InputField _cash = null!;
    private Button _cashReset = null!;

    public override void Build(RectTransform content, bool phone)
    {
        var root = ScrollBody(content, phone);

        _name = UiFactory.Text(root, "", Theme.Title, Theme.Text, FontStyles.Bold);
        UiFactory.Size(_name, height: 30);
        _place = UiFactory.Text(root, "", Theme.Small, Theme.TextMuted);
        UiFactory.Size(_place, height: 20);

        // Cash cases carry money, not stacks, so the slot section below never applies to them and
        // would only be noise. The sections are shown or hidden in Refresh.
        _cashTitle = UiFactory.SectionTitle(root, "Cash", 18).transform.parent.gameObject;
        var cash = UiFactory.SettingRow(root, "Cash per slot", "How much cash fits in one slot of this case only", phone, out _);
        _cashReset = UiFactory.LinkButton(cash, "Reset", () => Edit(o => o.CashPerSlot = null));
        // Clearing the field gives null, which removes the override just like Reset. Accepted
        // range is 1 to 1,000,000.
        _cash = UiFactory.NumberField(cash, v => Edit(o => o.CashPerSlot = v is { } n ? n : null),
            1, 1_000_000, 120);

        _slotTitle = UiFactory.SectionTitle(root, "Slot stack size", 18).transform.parent.gameObject;

        // No "Reset" link here: the Follow button is what removes the override, and a second,
        // different control saying the same thing invites asking which one to use.
        var modeRow = UiFactory.SettingRow(root, "Stack size",
            "Overrides the Places setting for this object only", phone, out _);
        // The segment index is cast straight to ObjectSlotMode, so the label order must match the
        // enum order, with Follow place at 0.
        _selectMode = UiFactory.Segmented(modeRow, ["Follow place", "Item limits", "Vanilla", "Custom"],
            i => Edit(o => o.SlotMode = (ObjectSlotMode)i));

        var customRow = UiFactory.SettingRow(root, "Custom size", null, phone, out _);
        _slotCustom = UiFactory.NumberField(customRow, v => Edit(o =>
        {
            // Typing a number is a deliberate intent, so it also switches modes.
            o.SlotMode = ObjectSlotMode.Custom;
            // An empty field still switches to Custom but keeps the previous SlotCustom.
            if (v is { } n) o.SlotCustom = n;
        }), 1, 9999, 96);

        // Hidden together for cash cases; see _cashTitle.
        _slotSection.Add(modeRow.parent.gameObject);
        _slotSection.Add(customRow.parent.gameObject);

        _capacityRow = UiFactory.SectionTitle(root, "Capacity", 18).transform.parent.gameObject;
        var capRow = UiFactory.SettingRow(root, "Capacity", "How many items this one works on at once", phone, out _);
        _capacityReset = UiFactory.LinkButton(capRow, "Reset", () => Edit(o => o.Capacity = null));
        // An empty field gives null and removes the override, the same as Reset.
        _capacity = UiFactory.NumberField(capRow, v => Edit(o => o.Capacity = v), 1, 9999, 96);

        var footer = UiFactory.Row(root, 12, Theme.RowHeight, "Customised");
        _count = UiFactory.Text(footer.transform, "", Theme.Small, Theme.TextMuted);
        UiFactory.Size(_count, height: 20, flexWidth: 1);
        UiFactory.LinkButton(footer.transform, "Clear all objects", () => Commit(s =>
        {
            // Copies the keys first so entries can be removed while looping. Vehicle keys stay
            // because the Places tab owns them.
            foreach (var key in s.Objects.Keys.ToList())
                if (!ObjectSettings.IsVehicle(key)) s.Objects.Remove(key);
        }));
    }

    private static void Edit(Action<ObjectSetting> change)
    {
        if (Target == null) return;
        // The guid is taken now, so the change lands on the object that was open at click time.
        var guid = Target.Guid;
        Commit(s => ObjectSettings.Update(s, guid, change));
    }

    public override void Refresh()
    {
        if (Target == null) return;
        var s = Core.Settings;
        var o = ObjectSettings.Get(s, Target.Guid);

        _name.text = Target.Name;
        _place.text = Target.CashCase ? "A worker's cash case" : "Counts as " + PlaceName(Target.Place) + " in Places";

        // Which sections exist depends on what managed this object, so show only the relevant half.
        var cash = Target.CashCase;
        _cashTitle.SetActive(cash);
        // parent.parent is the whole setting row, not just the field.
        _cash.transform.parent.parent.gameObject.SetActive(cash);
        _slotTitle.SetActive(!cash);
        _slotSection.ForEach(g => g.SetActive(!cash));

        if (cash)
        {
            // Shows the override if set, otherwise the world setting, otherwise vanilla.
            UiFactory.SetNumber(_cash, o.CashPerSlot, s.CashPerSlot ?? WorldValues.Vanilla["CashPerSlot"]);
            _cash.interactable = !ReadOnly;
            UiFactory.SetShown(_cashReset, o.CashPerSlot != null && !ReadOnly);
        }

        // The custom number below is written even when hidden, so switching back to Custom shows
        // the last value.
        _selectMode((int)o.SlotMode);
        _slotCustom.SetTextWithoutNotify(o.SlotCustom.ToString());
        UiFactory.SetShown(_slotCustom.transform.parent.parent, o.SlotMode == ObjectSlotMode.Custom);
        _slotCustom.interactable = !ReadOnly;

        _capacityRow.SetActive(Target.HasCapacity);
        _capacity.transform.parent.parent.gameObject.SetActive(Target.HasCapacity);
        if (Target.HasCapacity)
        {
            // Falls back to the world drying-rack setting, then vanilla, then 0 if vanilla has no
            // entry.
            var fallback = Target.Place == Place.DryingRack
                ? s.DryingRackCapacity ?? (WorldValues.Vanilla.TryGetValue("DryingRack", out var v) ? v : 0f)
                // Mixer: the per-type setting if there is one, otherwise vanilla for the item.
                : MixerInherited(s);
            UiFactory.SetNumber(_capacity, o.Capacity, fallback);
            _capacity.interactable = !ReadOnly;
            UiFactory.SetShown(_capacityReset, o.Capacity != null && !ReadOnly);
        }

        // Vehicle type overrides share this dictionary but belong to the Places tab, so they are
        // not counted.
        var customised = s.Objects.Keys.Count(k => !ObjectSettings.IsVehicle(k));
        _count.text = customised == 1 ? "1 object customised" : $"{customised} objects customised";
    }

    private static float MixerInherited(ModSettings s)
    {
        // Only called from Refresh after its null check, so Target is set here.
        var item = Target!.Item.TypeName;
        return s.MixerMaxMix.TryGetValue(item, out var set) ? set
            : WorldValues.Vanilla.TryGetValue(WorldValues.MixerKey(item), out var v) ? v : 0f;
    }

    /// <summary>
    /// Multi-word places get spaced names; any other place shows its enum name.
    /// </summary>
    private static string PlaceName(Place p) => p switch
    {
        Place.DryingRack => "Drying rack",
        Place.BrickPress => "Brick press",
        Place.ChemistryStation => "Chemistry station",
        Place.LabOven => "Lab oven",
        Place.MixingStation => "Mixing station",
        Place.PackagingStation => "Packaging station",
        _ => p.ToString()
    };
}
