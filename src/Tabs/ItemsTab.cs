/*
 * Builds the Items tab, which edits stack limits at three levels: one global value, one per fixed
 * category, and one per catalog item. It also has an unstackable-items switch, group filter chips,
 * a search box and a pager showing 25 items at a time. Build creates the fixed rows plus rows for
 * the catalog items already present. Refresh adds rows for newly loaded items, rebuilds the chips
 * if the set of groups changed, writes the current settings into every field, and then calls
 * ApplyFilter. The search, chip and pager handlers only change _filter, _group or _page and then
 * call ApplyFilter, which decides which rows are visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCH1_StackLimitPlus.Game;
using SCH1_StackLimitPlus.Settings;
using Il2CppTMPro;
using MDSAPI.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace SCH1_StackLimitPlus.UI.Tabs
{
    public class ItemsTab : Tab
    {
        public override string Title => "Items";

        class ValueRow { public TMP_InputField Field; public Button Reset; }
        /// <summary>
        /// ItemRow keeps its row GameObject so ApplyFilter can show or hide the whole row.
        /// </summary>
        class ItemRow : ValueRow { public CatalogItem Item; public GameObject Go; }

        readonly ValueRow _global = new ValueRow();
        readonly Dictionary<string, ValueRow> _categories = new Dictionary<string, ValueRow>();
        readonly List<ItemRow> _items = new List<ItemRow>();
        /// <summary>
        /// Ids that already have a row, so that the AddMissingItems call on every Refresh creates
        /// no duplicates.
        /// </summary>
        readonly HashSet<string> _builtIds = new HashSet<string>();

        Action<bool> _showUnstackable;
        RectTransform _itemList;
        TextMeshProUGUI _noMatches;
        string _filter = "";

        RectTransform _chips;
        string _chipKey = "";
        /// <summary>
        /// Pairs each chip's group with its selected-state setter; the "All" chip has a null group.
        /// </summary>
        readonly List<(string group, Action<bool> set)> _chipViews = new List<(string, Action<bool>)>();
        /// <summary>
        /// A null _group means no group filter.
        /// </summary>
        string _group;

        const int PageSize = 25;
        GameObject _pager;
        Button _prev, _next;
        TextMeshProUGUI _pageText;
        int _page;

        /// <summary>
        /// This order sets both the category rows and the trailing order of the chips.
        /// </summary>
        static readonly string[] Categories =
        {
            "Product", "Packaging", "Agriculture", "Ingredient", "Consumable",
            "Tools", "Equipment", "Furniture", "Lighting", "Decoration", "Storage",
            "Clothing", "Cash",
        };

        bool _phone;

        public override void Build(RectTransform content, bool phone)
        {
            _phone = phone;
            var body = ScrollBody(content, phone);

            UiFactory.SectionTitle(body, "All items", 12);
            var globalRow = UiFactory.SettingRow(body, "Stack limit",
                "Used by every item unless a category or the item has its own", phone, out _);
            AddValue(_global, globalRow, v => Commit(s => s.Global = v));

            UiFactory.SectionTitle(body, "Categories", 18);
            foreach (var cat in Categories)
            {
                var row = new ValueRow();
                var controls = UiFactory.SettingRow(body, cat, null, phone, out _);
                AddValue(row, controls, v => Commit(s =>
                {
                    // An empty value removes the category entry, so that category inherits again.
                    if (v.HasValue) s.Categories[cat] = v.Value; else s.Categories.Remove(cat);
                }));
                _categories[cat] = row;
            }

            UiFactory.SectionTitle(body, "Items", 18);
            var unstackableRow = UiFactory.SettingRow(body, "Include unstackable items",
                "Guns, tools and magazines normally keep their vanilla size", phone, out _);
            _showUnstackable = UiFactory.Switch(unstackableRow, on => Commit(s => s.IncludeUnstackable = on));

            _chips = UiFactory.Node("GroupFilter", body);
            var grid = _chips.gameObject.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(phone ? 96 : 112, 32);
            grid.spacing = new Vector2(4, 2);
            grid.padding = new RectOffset(0, 0, 4, 6);

            var searchRow = UiFactory.Row(body, 8, 42, "SearchRow");
            var search = UiFactory.SearchField(searchRow.transform, "Search items",
                text => { _filter = text.Trim(); _page = 0; ApplyFilter(); }, phone ? 200 : 280);
            UiFactory.Size(search, flexWidth: 1);

            _itemList = UiFactory.Column(body, 0, "ItemList").GetComponent<RectTransform>();
            _noMatches = UiFactory.Text(body, "No items match your search.", Theme.Body, Theme.TextMuted, name: "NoMatches");
            UiFactory.Size(_noMatches, height: 40);

            var pager = UiFactory.Row(body, 12, 48, "Pager");
            pager.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            _pager = pager.gameObject;
            _prev = UiFactory.Button(pager.transform, "‹ Prev", () => { _page--; ApplyFilter(); }, height: 34);
            _pageText = UiFactory.Text(pager.transform, "", Theme.Small, Theme.TextMuted);
            _pageText.alignment = TextAlignmentOptions.Center;
            UiFactory.Size(_pageText, width: 110, height: 34);
            _next = UiFactory.Button(pager.transform, "Next ›", () => { _page++; ApplyFilter(); }, height: 34);

            // Uses Core.Catalog with a null-forgiving operator, so the catalog has to exist by the
            // time Build runs.
            AddMissingItems();
        }

        /// <summary>Rebuilds the category chip bar to match the loaded catalog.</summary>
        void BuildChips()
        {
            var groups = new HashSet<string>(_items.Select(r => r.Item.Group));
            // Groups outside Categories come first in alphabetical order, then the known
            // categories in their fixed order. For example, {Tools, Weapons, Product} becomes
            // Weapons, Product, Tools.
            var ordered = groups.Where(g => !Categories.Contains(g)).OrderBy(g => g)
                .Concat(Categories.Where(groups.Contains)).ToList();

            // If the joined group list is unchanged, the existing chips are kept and nothing is
            // rebuilt.
            var key = string.Join("|", ordered);
            if (key == _chipKey) return;
            _chipKey = key;
            // Children are destroyed from the last index down.
            for (int i = _chips.childCount - 1; i >= 0; i--) UnityEngine.Object.Destroy(_chips.GetChild(i).gameObject);
            _chipViews.Clear();

            // Prepending null produces the leading "All" chip.
            foreach (var g in new string[] { null }.Concat(ordered))
            {
                var group = g;
                var set = UiFactory.TextTab(_chips, group ?? "All", () => { _group = group; _page = 0; ApplyFilter(); }, 32, Theme.Small).set;
                _chipViews.Add((group, set));
            }

            // If the selected group no longer exists in the catalog, the filter falls back to All.
            if (_group != null && !groups.Contains(_group)) _group = null;
        }

        static void AddValue(ValueRow row, Transform controls, Action<int?> commit)
        {
            row.Reset = UiFactory.LinkButton(controls, "Reset", () => commit(null));
            // Values from 1 to 9999 are passed as bounds for stack limits.
            row.Field = UiFactory.NumberField(controls, commit, 1, 9999, 96);
        }

        void AddMissingItems()
        {
            foreach (var item in Core.Catalog!.Items)
            {
                // HashSet.Add returns false for an id that already has a row, so that item is
                // skipped.
                if (!_builtIds.Add(item.Info.Id)) continue;

                var row = new ItemRow { Item = item };
                var go = UiFactory.Row(_itemList, 12, 48, $"Item:{item.Info.Id}");
                row.Go = go.gameObject;

                var iconBox = UiFactory.Panel(go.transform, Theme.Raised, rounded: true, name: "IconBox");
                iconBox.raycastTarget = false;
                UiFactory.Size(iconBox, 34, 34);
                if (item.Icon != null)
                {
                    var icon = UiFactory.Panel(iconBox.transform, Color.white, false, name: "Icon");
                    icon.sprite = item.Icon;
                    icon.preserveAspect = true;
                    icon.raycastTarget = false;
                    UiFactory.Stretch(icon.rectTransform, 3, 3, 3, 3);
                }

                // Excluded items say they have their own count, with a shorter text on phone.
                // Other items show their category and vanilla size.
                var hint = item.Info.Excluded
                    ? (_phone ? "own count" : $"{item.Info.Category} · has its own count, set individually")
                    : $"{item.Info.Category} · vanilla {item.Info.Vanilla}";
                UiFactory.LabelText(go.transform, item.Name, hint, 44);

                var controls = UiFactory.Row(go.transform, 8, 34, "Controls");
                var id = item.Info.Id;
                // Clearing the field removes the item's entry, so the item inherits again.
                AddValue(row, controls.transform, v => Commit(s =>
                {
                    if (v.HasValue) s.Items[id] = v.Value; else s.Items.Remove(id);
                }));

                _items.Add(row);
            }
        }

        void ApplyFilter()
        {
            // Highlights only the chip whose group equals _group.
            foreach (var (g, set) in _chipViews) set(g == _group);

            // A row matches if it is in the selected group and its name contains the filter,
            // ignoring case.
            var matching = _items.Where(r => (_group == null || r.Item.Group == _group)
                && (_filter.Length == 0 || r.Item.Name.IndexOf(_filter, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();

            // This is ceiling division with at least one page: 51 matches give (51+24)/25 = 3
            // pages, and 0 matches give 1.
            int pages = Math.Max(1, (matching.Count + PageSize - 1) / PageSize);
            // The page is clamped when a narrower filter leaves fewer pages. For example, page
            // index 2 becomes 0 if only one page remains.
            _page = Math.Clamp(_page, 0, pages - 1);
            var shown = new HashSet<ItemRow>(matching.Skip(_page * PageSize).Take(PageSize));

            // Every row outside the current page is hidden.
            foreach (var row in _items) row.Go.SetActive(shown.Contains(row));
            _noMatches.gameObject.SetActive(matching.Count == 0);

            // The pager is hidden when everything fits on one page.
            _pager.SetActive(pages > 1);
            _pageText.text = $"Page {_page + 1} of {pages}";
            _prev.interactable = _page > 0;
            _next.interactable = _page < pages - 1;
        }

        public override void Refresh()
        {
            // Items have to be added before BuildChips, which reads groups from _items.
            // ApplyFilter runs last, after the values are set.
            AddMissingItems();
            BuildChips();
            var settings = Core.Settings;
            // The global row inherits nothing, so its empty field shows "Vanilla".
            SetRow(_global, settings.Global, null, "Vanilla");
            foreach (var (key, row) in _categories)
                SetRow(row, settings.Categories.TryGetValue(key, out var v) ? v : (int?)null, settings.Global, "Vanilla");

            _showUnstackable(settings.IncludeUnstackable);

            foreach (var row in _items)
            {
                var info = row.Item.Info;
                // The inherited value for an item comes from LimitResolver.InheritedItemLimit,
                // which is given the settings and the item info.
                SetRow(row, settings.Items.TryGetValue(info.Id, out var v) ? v : (int?)null,
                    LimitResolver.InheritedItemLimit(settings, info));
            }
            ApplyFilter();
        }

        static void SetRow(ValueRow row, int? value, int? inherited, string inheritedText = null)
        {
            // The inherited value, or 0 when there is none, is passed to SetNumber.
            UiFactory.SetNumber(row.Field, value, inherited ?? 0);
            // The placeholder text is replaced only when nothing is inherited and a text is given.
            // Item rows pass no text.
            if (inherited == null && inheritedText != null)
                row.Field.placeholder.As<TextMeshProUGUI>().text = inheritedText;
            row.Field.interactable = !ReadOnly;
            UiFactory.SetShown(row.Reset, value.HasValue && !ReadOnly);
        }
    }
}
