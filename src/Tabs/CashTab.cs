/*
 * Builds the Cash settings tab with two numeric rows, cash per storage slot and the weekly ATM
 * deposit limit, each bound to a nullable value on ModSettings. Build creates the rows and records
 * them in _rows. Refresh walks that list to show the current values, so Build must run before
 * Refresh has anything to update.
 */
using SCH1_StackLimitPlus.Game;
using SCH1_StackLimitPlus.Settings;
using Il2CppTMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SCH1_StackLimitPlus.UI.Tabs
{
    /// <summary>Money limits — fixed settings, no per-item list needed.</summary>
    public class CashTab : Tab
    {
        public override string Title => "Cash";

        /// <summary>
        /// Each row keeps its key to look up the vanilla default in WorldValues.Vanilla, and a
        /// getter to read the current override.
        /// </summary>
        private readonly System.Collections.Generic.List<(string key,
            System.Func<ModSettings, float?> get,
            TMP_InputField field, Button reset)> _rows = new();

        public override void Build(RectTransform content, bool phone)
        {
            var body = ScrollBody(content, phone);

            UiFactory.SectionTitle(body, "Storage", 12);
            Add(body, phone, "CashPerSlot", "Cash per slot",
                "How much cash fits in one storage slot, like employee beds and storage racks",
                s => s.CashPerSlot, (s, v) => s.CashPerSlot = v);

            UiFactory.SectionTitle(body, "ATM", 18);
            Add(body, phone, "AtmWeeklyLimit", "Weekly deposit limit",
                "How much you can deposit at ATMs each week",
                s => s.AtmWeeklyLimit, (s, v) => s.AtmWeeklyLimit = v);
        }

        void Add(RectTransform body, bool phone, string key, string label, string help,
            System.Func<ModSettings, float?> get, System.Action<ModSettings, float?> set)
        {
            var row = UiFactory.SettingRow(body, label, help, phone, out _);
            // Reset commits null, which clears the override so the vanilla value applies again.
            var reset = UiFactory.LinkButton(row, "Reset", () => Commit(s => set(s, null)));
            // Typed values are passed through Commit, with bounds 1 and 1,000,000 given to the
            // field.
            var field = UiFactory.NumberField(row, n => Commit(s => set(s, n)), 1, 1_000_000, 120);
            _rows.Add((key, get, field, reset));
        }

        public override void Refresh()
        {
            foreach (var (key, get, field, reset) in _rows)
            {
                var value = get(Core.Settings);
                // The vanilla value is the fallback passed to SetNumber, and a key missing from
                // WorldValues.Vanilla falls back to 0.
                UiFactory.SetNumber(field, value,
                    WorldValues.Vanilla.TryGetValue(key, out var vanilla) ? vanilla : 0f);
                field.interactable = !ReadOnly;
                // Reset appears only when an override exists and the tab is editable.
                UiFactory.SetShown(reset, value.HasValue && !ReadOnly);
            }
        }
    }
}
