/*
 * Builds a settings tab with one number row for the drying rack and one row per mixer type, and
 * later fills those rows from the current settings. Build creates each row through Add, which
 * records the row's key, getter, field and Reset button in _rows. Refresh walks _rows to show each
 * stored value and to hide Reset where nothing is stored or the tab is read-only. Typing a number
 * and pressing Reset both go through Commit, with a setter that either writes the value or clears
 * it.
 */
using SCH1_StackLimitPlus.Game;
using SCH1_StackLimitPlus.Settings;
using Il2CppTMPro;
using MDSAPI.World;
using UnityEngine;
using UnityEngine.UI;

namespace SCH1_StackLimitPlus.UI.Tabs
{
    /// <summary>How much every drying rack, and every mixer of a type, works on at once.</summary>
    public class StationsTab : Tab
    {
        public override string Title => "Stations";

        /// <summary>Each entry keeps its WorldValues.Vanilla key and getter so Refresh can re-read the row.</summary>
        private readonly System.Collections.Generic.List<(string key,
            System.Func<ModSettings, int?> get,
            TMP_InputField field, Button reset)> _rows = new();

        public override void Build(RectTransform content, bool phone)
        {
            var body = ScrollBody(content, phone);

            UiFactory.SectionTitle(body, "Drying racks", 12);
            Add(body, phone, "DryingRack", "Drying rack", "How many items one rack dries at once",
                s => s.DryingRackCapacity, (s, v) => s.DryingRackCapacity = v);

            UiFactory.SectionTitle(body, "Mixers", 18);
            foreach (var mixer in Stations.MixerTypes)
            {
                // The getter and setter below close over this string, so each row reads and writes
                // only its own mixer type's entry.
                var type = mixer.TypeName;
                // A null value removes the type's entry from MixerMaxMix, so after a reset the
                // getter's TryGetValue fails and the row reads null again.
                Add(body, phone, WorldValues.MixerKey(type), mixer.Name, "How many items one mixer mixes at once",
                    s => s.MixerMaxMix.TryGetValue(type, out var n) ? n : null,
                    (s, v) => { if (v.HasValue) s.MixerMaxMix[type] = v.Value; else s.MixerMaxMix.Remove(type); });
            }
        }

        void Add(RectTransform body, bool phone, string key, string label, string help,
            System.Func<ModSettings, int?> get, System.Action<ModSettings, int?> set)
        {
            var row = UiFactory.SettingRow(body, label, help, phone, out _);
            // Reset commits null, which puts the game's own size back.
            var reset = UiFactory.LinkButton(row, "Reset", () => Commit(s => set(s, null)));
            var field = UiFactory.NumberField(row, n => Commit(s => set(s, n)), 1, 9999, 96);
            // Refresh re-reads every row through the stored key and getter, so any row Add skips
            // here is never updated.
            _rows.Add((key, get, field, reset));
        }

        public override void Refresh()
        {
            foreach (var (key, get, field, reset) in _rows)
            {
                var value = get(Core.Settings);
                // The third argument comes from WorldValues.Vanilla for this row's key, and is 0
                // when the key is absent there.
                UiFactory.SetNumber(field, value, WorldValues.Vanilla.TryGetValue(key, out var vanilla) ? vanilla : 0f);
                field.interactable = !ReadOnly;
                // Reset shows only when a value is stored and editing is allowed; a mixer type
                // with no MixerMaxMix entry reads null and shows no Reset.
                UiFactory.SetShown(reset, value.HasValue && !ReadOnly);
            }
        }
    }
}
