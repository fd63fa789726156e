// One test a job, driven as the start program drives the mod: commands in, printed output out.
using Xunit;

namespace StackLimitPlus.Tests;

/// <summary>
/// Each test builds a Harness from saved-settings JSON and drives it with the same command lines
/// Host.Execute takes. It then checks the printed log, screen and world text and the saved
/// settings.
/// </summary>
public class JobTests
{
    [Fact]
    public void Start_LoadsTheSavedSettings()
    {
        // The completed tutorial and the F7 hotkey are checked through the world limit and through
        // F7 opening the overlay.
        using var g = new Harness("""{"HasTutorialCompleted":true,"Global":50,"Hotkey":"F7"}""");
        Assert.Contains("StackLimitPlus loaded. Global limit: 50, hotkey: F7", g.Log);
        Assert.Contains("herb: 50", g.World);
        Assert.Contains("StackLimitPlusOverlay", g.Run("key F7", "screen"));
    }

    [Fact]
    public void PlayerDetection_AppliesLimitsAndShowsTheFirstRunNotice()
    {
        // The scene is loaded by the test itself. The 59 frames that follow make just under one
        // second at 1/60 s per frame.
        using var g = new Harness("""{"Global":40}""", main: false);
        g.Run("scene Main", "frames 59");
        Assert.DoesNotContain("Local player detected", g.Log);
        Assert.Equal("(nothing on screen)\n", g.Screen);
        // The 60th frame completes one second, and detection happens there.
        g.Run("frames 1");
        Assert.Contains("Local player detected. Applied limits to 29 items.", g.Log);
        Assert.Contains("herb: 40", g.World);
        Assert.Contains("Press F6 for a quick tour", g.Screen);
        // 600 frames are ten seconds, after which the notice is gone.
        Assert.DoesNotContain("StackLimitPlusNotice", g.Run("frames 600", "screen"));
    }

    [Fact]
    public void MenuWindow_OpensClosesMovesAndSavesItsSize()
    {
        using var g = new Harness();
        Assert.Contains("StackLimitPlusOverlay", g.Run("key F6", "screen"));
        Assert.Contains("cursor free, look off, move off", g.World);
        Assert.Equal("(nothing on screen)\n", g.Run("key Escape", "screen"));
        Assert.Contains("cursor locked, look on, move on", g.World);
        // The 780x520 window is centred on 1920x1080: its header at y 770, its grip at (1338, 292).
        // Moved by (100, -100), the grip is then found at (1438, 192); pulled by (100, -100), it grows.
        g.Run("key F6", "drag 960 770 1060 670", "drag 1438 192 1538 92");
        // Screen y grows upward, so pulling the grip from y 192 to 92 moves the bottom edge down.
        // The window becomes 780+100 by 520+100.
        Assert.Equal((880, 620), ((int)g.Saved["WindowWidth"], (int)g.Saved["WindowHeight"]));
    }

    [Fact]
    public void ItemsTab_SetsLimitsAndResetsThem()
    {
        using var g = new Harness();
        // "Setting:Stack limit" contains a space, and Host.Type finds it as the longest visible
        // name; the per-item herb value is set after the global one.
        g.Run("key F6", "type Setting:Stack limit 100", "type Item:herb 7");
        // A global limit of 100 splits 150 baggies into 100 and 50, and the third slot stays
        // empty.
        Assert.Contains("slots: baggie×100 | baggie×50 | -", g.Run("give Pockets baggie 150"));
        // The herb's own 7 outranks the global 100. The newline keeps a value such as 70 from
        // matching.
        Assert.Contains("herb: 7\n", g.World);
        Assert.Equal((100, 7), ((int)g.Saved["Global"], (int)g.Saved["Items"]["herb"]));
        g.Run("click Setting:Stack limit/Reset");
        // After the reset a baggie stacks to 20, the value that untouched storage shows in other
        // tests. Global is then saved as an empty value.
        Assert.Contains("baggie: 20", g.World);
        Assert.Equal("", g.Saved["Global"].ToString());
    }

    [Fact]
    public void PlacesTab_PresetAndCustomNumberChangeWhereLimitsApply()
    {
        using var g = new Harness("""{"HasTutorialCompleted":true,"Global":100}""");
        g.Run("key F6", "click Places", "click Pockets only");
        // With Pockets only, the shelf keeps the game's 20, so 30 baggies fill 20 and 10. Pockets
        // use the global 100 and take all 30 in one slot.
        Assert.Contains("slots: baggie×20 | baggie×10 | -", g.Run("give Shelf baggie 30"));
        Assert.Contains("slots: baggie×30 | -", g.Run("give Pockets baggie 30"));
        g.Run("click Setting:Vehicle trunks/Custom", "type Setting:Vehicle trunks 7", "click Setting:Box van/Item limits");
        // The trunk's custom 7 splits 10 into 7 and 3. The box van is switched to item limits, so
        // the global 100 holds all 10.
        Assert.Contains("slots: baggie×7 | baggie×3 | -", g.Run("give Pickup baggie 10"));
        Assert.Contains("slots: baggie×10 | -", g.Run("give Van baggie 10"));
        // Setting the box van alone does not change the saved Vehicles mode, which stays Custom
        // with 7.
        Assert.Equal(("Vanilla", "Custom", 7), ((string)g.Saved["Places"]["Storage"]["Mode"],
            (string)g.Saved["Places"]["Vehicles"]["Mode"], (int)g.Saved["Places"]["Vehicles"]["Custom"]));
    }

    [Fact]
    public void CashTab_SetsCashPerSlotAndTheAtmLimit()
    {
        using var g = new Harness();
        g.Run("key F6", "click Cash", "type Setting:Cash per slot 5000", "type Setting:Weekly deposit limit 25000");
        // At 5000 per slot, 12000 cash fills 5000, 5000 and 2000.
        Assert.Contains("slots: cash×5000 | cash×5000 | cash×2000 | -", g.Run("give Shelf cash 12000"));
        Assert.Contains("ATM weekly limit: 25000", g.World);
        g.Run("click Setting:Cash per slot/Reset");
        Assert.Contains("cash per slot: 1000", g.World);
        // Resetting cash per slot back to 1000 leaves the saved ATM limit at 25000.
        Assert.Equal(25000, (float)g.Saved["AtmWeeklyLimit"]);
    }

    [Fact]
    public void StationsTab_SetsRackAndMixerSizes()
    {
        using var g = new Harness();
        g.Run("key F6", "click Stations", "type Setting:Drying rack 50", "type Setting:Mixing station Mk2 40");
        string world = g.World;
        // Only the Mk2 mixer gets 40; the plain mixer keeps 10, and the rack value lands on
        // DryingRack2.
        Assert.Contains("DryingRack2 (DryingRack): capacity 50", world);
        Assert.Contains("MixerMk2 (MixingStationMk2): max mix 40", world);
        Assert.Contains("Mixer (MixingStation): max mix 10", world);
        Assert.Equal(40, (int)g.Saved["MixerMaxMix"]["MixingStationMk2"]);
    }

    [Fact]
    public void ThisObjectTab_ChangesOnlyTheShelfLookedAt()
    {
        using var g = new Harness();
        string screen = g.Run("look Shelf", "key F6", "screen");
        // Opening the menu while looking at a shelf selects the This object tab, marked by the
        // asterisk.
        Assert.Contains("[This object]*", screen);
        Assert.Contains("Wooden shelf", screen);
        g.Run("click Setting:Stack size/Custom", "type Setting:Custom size 7");
        // The shelf's custom size of 7 splits 10 into 7 and 3. The cash case is untouched and
        // holds all 10 in one slot.
        Assert.Contains("slots: baggie×7 | baggie×3 | -", g.Run("give Shelf baggie 10"));
        Assert.Contains("slots: baggie×10 | -", g.Run("give CashCase baggie 10"));
        Assert.Contains("1 object customised", g.Screen);
    }

    [Fact]
    public void SettingsTab_RebindsResetsWithTwoClicksAndShowsTheTour()
    {
        using var g = new Harness("""{"HasTutorialCompleted":true,"Global":100}""");
        Assert.Contains("Press a key…", g.Run("key F6", "click Settings", "click Change", "screen"));
        g.Run("key F8");
        Assert.Equal("F8", (string)g.Saved["Hotkey"]);
        // F8 is now the toggle, so it closes the menu that "click Change" left open.
        Assert.Equal("(nothing on screen)\n", g.Run("key F8", "screen"));
        Assert.Contains("[Click again to reset]", g.Run("key F8", "click Reset", "screen"));
        g.Run("click Click again to reset");
        // The confirmed reset clears Global but keeps the rebound F8 hotkey.
        Assert.Equal(("", "F8"), (g.Saved["Global"].ToString(), (string)g.Saved["Hotkey"]));
        Assert.Contains("Welcome to StackLimit Plus", g.Run("click Show tutorial", "screen"));
    }

    [Fact]
    public void PhoneApp_OpensTheMenuOnThePhoneAndHomeClosesIt()
    {
        using var g = new Harness();
        // Two seconds of frames run before the phone is opened and the app is checked for.
        Assert.Contains("[StackLimit]", g.Run("frames 120", "phone open", "screen"));
        string screen = g.Run("click StackLimit", "screen");
        Assert.Contains("[Items]*  [Places]  [Cash]  [Stations]  [Settings]", screen);
        Assert.Contains("phone: open, home screen hidden, horizontal", g.World);
        g.Run("type Setting:Stack limit 60");
        Assert.Contains("herb: 60", g.World);
        Assert.DoesNotContain("ALL ITEMS", g.Run("phone home", "screen"));
        // Going home closes the menu and turns the phone back upright.
        Assert.Contains("phone: open, home screen, upright", g.World);
    }

    [Fact]
    public void LookHint_ShowsUnderTheGamesPromptForShelvesOnly()
    {
        using var g = new Harness();
        // The hint is checked only for a shelf; a worker gets none, and the hint disappears once
        // the menu is open.
        Assert.Contains("E  Open\n  F6  Change limit", g.Run("look Shelf", "screen"));
        Assert.DoesNotContain("Change limit", g.Run("look Worker", "screen"));
        Assert.DoesNotContain("Change limit", g.Run("look Shelf", "key F6", "screen"));
    }

    [Fact]
    public void Tour_StartsUntilDone_WalksThrough_PutsSettingsBack_PagesHaveTheirOwn()
    {
        using var g = new Harness(json: null);
        // With no saved JSON, the first F6 starts the 11-step tour instead of the plain menu.
        Assert.Contains("1 / 11\n  Welcome to StackLimit Plus", g.Run("key F6", "screen"));
        g.Run("key Escape");
        // Escape marks the tour done, so the next F6 opens the menu without it.
        Assert.True((bool)g.Saved["HasTutorialCompleted"]);
        Assert.DoesNotContain("Welcome", g.Run("key Escape", "key F6", "screen"));
        g.Run("click Settings", "click Show tutorial", "click Start", "type Setting:Stack limit 100");
        // Two frames after the step's value is typed, the tour reports the step as done.
        Assert.Contains("Done. Every stackable item now stacks to 100.", g.Run("frames 2", "screen"));
        Assert.Contains("herb: 100", g.World);
        Assert.Contains("Product gets its own", g.Run("click Next", "screen"));
        // Ending the tour puts back what it changed.
        g.Run("click Skip tour");
        Assert.Contains("herb: 20", g.World);
        Assert.Equal("", g.Saved["Global"].ToString());
        // A page's "?" walks through that page alone: no step counter.
        Assert.Contains("29 items\n  Cash per slot\n  Set how much cash", g.Run("click Cash", "click ?", "screen"));
    }

    /// <summary>
    /// The child game hosts with a global limit of 42, while this game's own saved limit is 10.
    /// </summary>
    [Fact]
    public void CoopLobby_ClientUsesTheHostsLimitsReadOnly()
    {
        using var g = new Harness("""{"HasTutorialCompleted":true,"Global":10}""");
        string lobby = Path.Combine(g.Root, "lobby");
        using var host = new ChildGame("""{"HasTutorialCompleted":true,"Global":42}""", $"lobby host {lobby}", "frames 5", "world");
        // The join waits until the child has printed that it is hosting.
        host.Await("lobby: host in");
        g.Run($"lobby join {lobby}", "frames 5");
        Assert.Contains("herb: 42", g.World);
        string screen = g.Run("key F6", "screen");
        Assert.Contains("Host's settings (read-only)", screen);
        Assert.Contains("{42} (off)", screen);
        // Typing into a read-only field fails with "not interactable" rather than changing the
        // limit.
        Assert.Contains("not interactable", g.Try("type Setting:Stack limit 5"));
        g.Run("lobby leave", "frames 1");
        // After leaving, the game's own 10 returns. The saved Global was never overwritten with
        // the host's 42.
        Assert.Contains("herb: 10\n", g.World);
        Assert.DoesNotContain("read-only", g.Screen);
        Assert.Equal(10, (int)g.Saved["Global"]);
        // Hosting a lobby of its own straight from another one leaves that one too.
        g.Run($"lobby join {lobby}", "frames 5", $"lobby host {lobby}-own", "frames 1");
        Assert.Contains("herb: 10\n", g.World);
    }

    [Theory]
    [InlineData("""{"HasTutorialCompleted":true,"DryingRackCapacity":50}""", 50, 50)]
    [InlineData(Harness.Toured, 3, 20)]
    public void WorldValues_ReappliedEvery30SecondsAndAfterASceneChange(string json, int after30s, int afterReload)
    {
        using var g = new Harness(json);
        // The game puts its own value back on a rack; only a customised world is re-applied.
        ((MDSAPI.World.DryingRack)MDSAPI.World.World.Find("DryingRack")).ItemCapacity = 3;
        // 1800 frames are thirty seconds. The customised rack is set back to 50, while the toured
        // world leaves the game's 3 in place.
        Assert.Contains($"DryingRack (DryingRack): capacity {after30s}", g.Run("frames 1800", "world"));
        // The menu is open at the scene change: the next open still takes the controls.
        Assert.Equal("(nothing on screen)\n", g.Run("key F6", "scene Menu", "frames 70", "key F6", "screen"));
        // After a return to Main, the customised rack shows 50 again and the toured one shows the
        // game's 20.
        Assert.Contains($"DryingRack (DryingRack): capacity {afterReload}", g.Run("scene Main", "frames 70", "world"));
        Assert.Contains("StackLimitPlusOverlay", g.Run("key F6", "screen"));
        Assert.Contains("cursor free, look off, move off", g.World);
    }
}
