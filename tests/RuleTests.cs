// The rules, branches and error paths that the jobs rest on.
using SCH1_StackLimitPlus.Game;
using SCH1_StackLimitPlus.Settings;
using Xunit;

namespace StackLimitPlus.Tests;

/// <summary>
/// Tests how an item's stack limit is chosen from item, category and global settings, how a slot's
/// capacity is chosen from object, vehicle type and place, and how place presets are applied and
/// recognised. The later tests drive a Harness by text commands and read its log, screen, world
/// dump and saved JSON. They cover how settings files load, how number fields clamp, how the Items
/// tab pages and filters, how per-object values apply, and how a lobby host's settings reach a
/// ChildGame client. Each test builds its own settings or harness, so no state carries between
/// tests.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Herb and Jar stack to 20 and Trowel to 1 by default. Cash, the only one built with true,
    /// keeps its 1000 in the first test through every global, category and IncludeUnstackable
    /// change.
    /// </summary>
    static readonly ItemInfo Herb = new("herb", "Product", 20, false), Jar = new("jar", "Packaging", 20, false),
        Trowel = new("trowel", "Tools", 1, false), Cash = new("cash", "Cash", 1000, true);

    [Fact]
    public void ItemLimits_ItemBeatsCategoryBeatsGlobal_ExcludedAndUnstackableKeepVanilla()
    {
        var s = ModSettings.CreateDefault();
        // With default settings nothing overrides Herb, so it keeps its own 20.
        Assert.Equal(20, LimitResolver.ItemLimit(s, Herb));
        s.Global = 100;
        s.Categories["Product"] = s.Categories["Tools"] = s.Categories["Cash"] = 30;
        // Jar's Packaging category has no entry, so Jar falls through to the global 100.
        Assert.Equal(100, LimitResolver.ItemLimit(s, Jar));
        Assert.Equal(30, LimitResolver.ItemLimit(s, Herb));
        s.Items["herb"] = 7;
        // InheritedItemLimit is what Herb would get without its own entry, which is the Product
        // category's 30.
        Assert.Equal((7, 30), (LimitResolver.ItemLimit(s, Herb), LimitResolver.InheritedItemLimit(s, Herb)));
        // Trowel, which stacks to 1, is left alone until IncludeUnstackable is set. Cash keeps
        // 1000 although its category is set to 30.
        Assert.Equal((1, 1000), (LimitResolver.ItemLimit(s, Trowel), LimitResolver.ItemLimit(s, Cash)));
        s.IncludeUnstackable = true;
        Assert.Equal((30, 1000), (LimitResolver.ItemLimit(s, Trowel), LimitResolver.ItemLimit(s, Cash)));
        s.Items["cash"] = 5;
        // An item entry still applies to Cash, where the category and global values did not.
        Assert.Equal(5, LimitResolver.ItemLimit(s, Cash));
    }

    [Fact]
    public void SlotRule_ObjectBeatsVehicleTypeBeatsPlace_CustomTakesItsLevelsNumber()
    {
        var s = ModSettings.CreateDefault();
        s.Global = 100;
        // Here "van" is the object key and "box" the vehicle type. With no overrides, Vehicles
        // follows item limits and gives the global 100.
        int Van() => LimitResolver.SlotCapacity(s, Herb, Place.Vehicles, "van", "box");
        Assert.Equal(100, Van());
        // The drying rack place gives Herb its own 20 under default settings.
        Assert.Equal(20, LimitResolver.SlotCapacity(s, Herb, Place.DryingRack, "rack", null));
        s.Places[Place.Vehicles] = new PlaceSetting { Mode = PlaceMode.Custom, Custom = 40 };
        Assert.Equal(40, Van());
        // This vehicle-type entry overrides the Vehicles place's 40 only for "box", as the check
        // with type "other" shows.
        ObjectSettings.Update(s, ObjectSettings.VehicleKey("box"), o => { o.SlotMode = ObjectSlotMode.Custom; o.SlotCustom = 12; });
        Assert.Equal(12, Van());
        Assert.Equal(40, LimitResolver.SlotCapacity(s, Herb, Place.Vehicles, "pickup", "other"));
        // An object entry beats its vehicle type: Vanilla gives Herb's own 20, and ItemLimits
        // gives the global 100.
        ObjectSettings.Update(s, "van", o => o.SlotMode = ObjectSlotMode.Vanilla);
        Assert.Equal(20, Van());
        ObjectSettings.Update(s, "van", o => o.SlotMode = ObjectSlotMode.ItemLimits);
        Assert.Equal(100, Van());
        // Back to following everything, the object's entry is dropped.
        ObjectSettings.Update(s, "van", o => o.SlotMode = ObjectSlotMode.Follow);
        Assert.False(s.Objects.ContainsKey("van"));
        // With the object entry gone, the vehicle type's 12 applies again.
        Assert.Equal(12, Van());
    }

    [Fact]
    public void Presets_ApplySetEveryPlace_CurrentIsNullWhenNoneMatches()
    {
        var s = ModSettings.CreateDefault();
        s.Places[Place.Storage].Custom = 55;
        // Storage's custom number has no effect while its mode is not Custom, so the defaults
        // still match ExceptStations.
        Assert.Equal(PlacePreset.ExceptStations, PlacePresets.Current(s));
        PlacePresets.Apply(s, PlacePreset.PocketsOnly);
        Assert.Equal((PlaceMode.ItemLimits, PlaceMode.Vanilla), (s.Places[Place.Pockets].Mode, s.Places[Place.Storage].Mode));
        Assert.Equal(PlacePreset.PocketsOnly, PlacePresets.Current(s));
        PlacePresets.Apply(s, PlacePreset.Everywhere);
        Assert.Equal(PlaceMode.ItemLimits, s.Places[Place.PackagingStation].Mode);
        Assert.Equal(PlacePreset.Everywhere, PlacePresets.Current(s));
        s.Places[Place.Storage].Mode = PlaceMode.Custom;
        // No preset sets a place to Custom, so none matches.
        Assert.Null(PlacePresets.Current(s));
        // The presets changed only modes, so the custom number set at the start survived both of
        // them.
        Assert.Equal(55, s.Places[Place.Storage].Custom);
    }

    [Theory]
    [InlineData("{broken", null, "[ERROR] Could not read StackLimitPlus.json, using defaults", "Shelf", "baggie×20 | baggie×20 | baggie×20 | baggie×20")]
    [InlineData(null, "limit\n50\n", "Global limit: 50,", "Shelf", "baggie×50 | baggie×50 | -")]
    [InlineData("""{"Global":30}""", "50", "Global limit: 30,", "Shelf", "baggie×30 | baggie×30 | baggie×30 | baggie×10")]
    [InlineData("""{"Global":60,"Places":{"Pockets":{"Mode":"Vanilla"}}}""", null, "Global limit: 60,", "DryingRack", "baggie×20 | baggie×20")]
    public void SettingsLoad_BrokenJsonGivesDefaults_OldTxtGivesGlobal_OldJsonGetsEveryPlace(
        string json, string txt, string logged, string into, string slots)
    {
        using var g = new Harness(json, txt: txt);
        Assert.Contains(logged, g.Log);
        // Giving 100 baggies shows how much fits per slot. After the broken file, the default 20
        // fills each shown slot. The old text file's 50 fills two slots. With the JSON present,
        // its 30 leaves 10 in a fourth slot. A JSON that names only Pockets still gives the drying
        // rack its default.
        Assert.Contains("slots: " + slots, g.Run($"give {into} baggie 100"));
    }

    [Theory]
    [InlineData("Items", "Setting:Stack limit", "0", "Global", "1")]
    [InlineData("Cash", "Setting:Cash per slot", "99999999", "CashPerSlot", "1000000")]
    [InlineData("Items", "Item:herb", "", "Items.herb", "")]
    [InlineData("Items", "Setting:Product", "-", "Categories.Product", "")]
    public void NumberField_ClampsToItsRange_BlankOrUnreadableRemovesTheEntry(string tab, string field, string text, string path, string saved)
    {
        using var g = new Harness();
        // Typing 7 first gives each field a saved value. The second text then shows either
        // clamping (0 to 1, 99999999 to 1000000) or, when blank or unreadable, removal of the
        // entry.
        g.Run("key F6", "click Sidebar/" + tab, $"type {field} 7", $"type {field} {text}");
        // Focusing the field and leaving it unchanged keeps what it shows, "1,000,000" too.
        var shown = Start.Ui.FindField(field);
        shown.onEndEdit.Invoke(shown.text);
        g.Run("frames 1");
        // A removed entry has no token, so it compares as an empty string.
        Assert.Equal(saved, g.Saved.SelectToken(path)?.ToString() ?? "");
    }

    [Fact]
    public void ItemsTab_PagesOf25_SearchAndCategoryChipsFilter()
    {
        using var g = new Harness();
        // At 25 items per page, Cap lands on the first page and Jacket on the second.
        string page1 = g.Run("key F6", "screen"), page2 = g.Run("click Next ›", "screen");
        Assert.Contains("Cap / Clothing", page1);
        Assert.DoesNotContain("Jacket /", page1);
        // On the last page, Next is shown as off.
        Assert.Contains("[‹ Prev]  Page 2 of 2  [Next ›] (off)", page2);
        Assert.Contains("Jacket / Clothing", page2);
        Assert.DoesNotContain("Herb /", page2);
        // The search ignores case: "SEED" finds "Green seed". The filtered list shows no pager.
        string seeds = g.Run("type Search SEED", "screen");
        Assert.Contains("Green seed /", seeds);
        Assert.DoesNotContain("Herb /", seeds);
        Assert.DoesNotContain("Page ", seeds);
        Assert.Contains("No items match your search.", g.Run("type Search zzz", "screen"));
        // Typing Search with no text clears the search before the Tools chip narrows the list to
        // that category.
        string tools = g.Run("type Search", "click Tools", "screen");
        Assert.Contains("Trowel / Tools", tools);
        Assert.Contains("Spray bottle / Tools", tools);
        Assert.DoesNotContain("Herb /", tools);
        Assert.DoesNotContain("No items match", tools);
    }

    [Fact]
    public void ObjectValues_RackCapacityBeatsStations_CashCaseCashOnlyWhileLookedAt()
    {
        using var g = new Harness("""{"HasTutorialCompleted":true,"DryingRackCapacity":50}""");
        // The capacity 5 goes to the rack being looked at, and the cash per slot 50 goes to the
        // cash case being looked at.
        g.Run("look DryingRack", "key F6", "type Setting:Capacity 5", "key Escape", "look CashCase", "key F6",
            "type Setting:Cash per slot 50");
        string world = g.World;
        Assert.Contains("DryingRack (DryingRack): capacity 5\n", world);
        // The second rack keeps the 50 from the loaded file.
        Assert.Contains("DryingRack2 (DryingRack): capacity 50", world);
        // 120 cash at 50 per slot fills two slots, leaves 20 in a third and leaves the fourth
        // empty.
        Assert.Contains("slots: cash×50 | cash×50 | cash×20 | -", g.Run("give CashCase cash 120"));
        // Once nothing is looked at, the world dump shows the cash per slot back at 1000.
        Assert.Contains("cash per slot: 1000", g.Run("key Escape", "look none", "world"));
        // Clearing all objects keeps the vehicle types, which belong to the Places tab.
        g.Run("look Shelf", "key F6", "click Places", "click Setting:Pickup/Vanilla", "click This object", "click Clear all objects");
        // Exactly one entry remains, the Pickup setting, and its key begins with the eight
        // characters "vehicle:".
        Assert.Equal(["vehicle:"], g.Saved["Objects"].Children<Newtonsoft.Json.Linq.JProperty>().Select(p => p.Name[..8]));
    }

    [Fact]
    public void Lobby_HostPublishesOnStartAndChange_ClientKeepsItsKey_HostLeavingGivesItsOwnBack()
    {
        using var g = new Harness("""{"HasTutorialCompleted":true,"Global":100,"Hotkey":"F7"}""");
        string lobby = Path.Combine(g.Root, "lobby");
        g.Run($"lobby host {lobby}", "frames 1");
        // The client has its own global 7 and hotkey F9, so the checks below can tell host values
        // from local ones.
        using var client = new ChildGame("""{"HasTutorialCompleted":true,"Global":7,"Hotkey":"F9"}""",
            $"lobby join {lobby}", "frames 5", "world");
        // Herb shows the host's 100, not the client's 7.
        client.Await("herb: 100\n");
        g.Run("key F7", "type Setting:Stack limit 64", "frames 1");
        // After the host changes the limit to 64, the client's own F9 still opens the window.
        client.Send("frames 2", "key F9", "screen", "world");
        client.Await("herb: 64\n");
        client.Await("F9 to close");
        g.Run("lobby leave");
        client.Send("frames 2", "world");
        // Once the host leaves, the client's own 7 is back.
        client.Await("herb: 7\n");
    }
}
