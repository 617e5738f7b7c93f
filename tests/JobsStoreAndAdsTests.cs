// Job tests 7, 9, 13-16: the example host run on a command script with its own profile.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Host;

public class JobsStoreAndAdsTests
{
    static readonly string Play = Tap("MainMenu/Center/But_Play"), ToMenu = Tap("SummaryScreen/But_Menu");
    static readonly string Repair = Tap("SaveMe/Frame/But_Repair"), Dismiss = Tap("SaveMe/Frame/But_Dismiss");
    // A tap that misses (no popup, an alert open) is only reported: a run ends by repeating it.
    static readonly string EndRun = Repeat("wait 1\n" + Dismiss, 30);
    // A show every second, a repair every 3 s: a popup (5 s) is shown before it is repaired (unless it comes just then).
    static readonly string RepairAll = Repeat(Repeat("wait 1\nshow\n", 3) + Repair, 25);

    // The output of each command (from the command on).
    static string[] Steps(HostResult r) => r.Out.Split("\n> ");
    static int Ads(HostResult r) => Regex.Matches(r.Out, @"\[ad\] AdColony video ad played").Count;
    static float Ring(string show) => float.Parse(Regex.Match(show, @"\[ring\] \S+ = ([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
    // The last show of the save-me popup of this attempt.
    static string Popup(string[] shows, int n) => shows.Last(s => s.Contains("SaveMe/Frame/CurrentLabel: " + n + "\n"));

    [Fact]
    public void Job07_SaveMe()
    {
        HostResult r = Host.Run(Play + RepairAll + "alert cancel\nwait 3\nshow\n" + Repair + "alert ok\nshow\nalert ok\nwait 6\nshow\n"
            + Tap("SummaryScreen/But_PlayAgain") + EndRun + "show\n", dataDir: Profile("int Coins 120", "string Nick Tester"));
        string[] steps = Steps(r), shows = Shows(r);
        // Attempt 1 of 5 costs 50: paid, the run goes on.
        string first = Popup(shows, 1);
        Assert.Contains("SaveMe/Frame/MaxLabel: /5", first);
        Assert.Contains("CoinsVersion/price: 50", first);
        Assert.Contains("SaveMe/Coins: 125", first);
        Assert.InRange(Ring(first), 0.01f, 1f);
        Assert.DoesNotContain("SaveMe/Title", shows[Array.IndexOf(shows, first) + 1]);
        // Attempt 2 is on the ad interval: an ad pays for it.
        Assert.Contains("AdsVersion: WATCH AD", Popup(shows, 2));
        Assert.Contains("SaveMe/Coins: 75", Popup(shows, 2));
        Assert.Equal(1, Ads(r));
        // Attempt 3 costs 200, with 75 coins: the smallest pack covering the shortfall is offered.
        Assert.Contains("CoinsVersion/price: 200", Popup(shows, 3));
        Assert.Contains("[alert] Out of coins: Do you want to buy Pile of Coins (500 coins)? [Cancel] [Buy]", r.Out);
        // Cancel restarts the countdown, 3 s drain it; bought again, the store refuses and it restarts.
        int buy = Array.FindIndex(steps, s => s.Contains("[store] buy coins_500: payment declined"));
        Assert.Contains("[alert] Purchase failed", steps[buy]);
        float drained = Ring(steps[buy - 2]);
        Assert.InRange(drained, 0.2f, 0.6f);
        Assert.True(Ring(steps[buy + 1]) > drained + 0.3f);
        // Left alone, the countdown ends the run; in the next run a dismiss ends it.
        Assert.Contains("SummaryScreen/But_PlayAgain", shows[^2]);
        Assert.Contains(steps.SkipWhile(s => !s.Contains("But_PlayAgain\n")), s => s == Dismiss.Trim());
        Assert.Contains("SummaryScreen/But_PlayAgain", shows[^1]);
    }

    [Fact]
    public void SaveMeStopsPastMaxAttemptsWithAdsOnTheInterval()
    {
        HostResult r = Host.Run(Play + RepairAll + "show\n", dataDir: Profile("int Coins 2000", "string Nick Tester"));
        string[] steps = Steps(r);
        // Five repairs taken: an ad pays for the 2nd and 4th, coins for the others (50 + 200 + 800).
        int[] repairs = Enumerable.Range(0, steps.Length).Where(i => steps[i].StartsWith(Repair.Trim()) && !steps[i].Contains("not on screen")).ToArray();
        Assert.Equal(new[] { false, true, false, true, false }, repairs.Select(i => steps[i].Contains("[ad] AdColony video ad played")));
        string coins = Regex.Match(File.ReadAllText(Path.Combine(r.DataDir, "PlayerPrefs.txt")), @"Coins\t(\d+)").Groups[1].Value;
        Assert.InRange(int.Parse(coins), 950, 999);
        // The 6th hit ends the run without a popup.
        string[] after = steps.Skip(repairs[^1] + 1).ToArray();
        Assert.DoesNotContain(after, s => s.Contains("SaveMe/Title"));
        Assert.Contains("SummaryScreen/But_PlayAgain", after[^1]);
    }

    [Fact]
    public void Job09_Ships()
    {
        // A run spends a ship and starts the 5 minute clock; free ships: an alert, an ad, one ship more.
        HostResult r = Host.Run(Play + EndRun + "show\n" + ToMenu + Tap("Counters/ShipsCounter/But_Add", "Shop/ShipsPanel/Button")
            + "alert ok\nshow\n", dataDir: Profile("float MaxReachedSpeed 999", "string Nick Tester"));
        string[] shows = Shows(r);
        Assert.Contains("But_PlayAgain/Lives/LivesCounter: 4 ", shows[0]);
        Assert.Matches(@"But_PlayAgain/Lives/LifeCountdown: \(4:5\d\)", shows[0]);
        Assert.Contains("[alert] Get free ships: Watch ad and recieve 1 free ship [Cancel] [Watch Ad]", r.Out);
        Assert.Equal(1, Ads(r));
        Assert.Contains("ShipsCounter/ShipsCounter: 5\n", shows[1]);

        // Recovery time 4 s, the game running: a ship back after it, the countdown going on for the next.
        using (GameServer server = new GameServer(ChangedBalance("RecoveryTime=\"300\"", "RecoveryTime=\"4\"")))
            r = Host.Run("show\n" + Repeat("sleep 0.5\nwait 1\n", 8) + "show\n", server, Profile("int Lives 3", "string Nick Tester"));
        for (int i = 0; i < 2; i++)
        {
            Assert.Contains("ShipsCounter/ShipsCounter: " + (3 + i) + "\n", Shows(r)[i]);
            Assert.Matches(@"ShipsCounter/LifeCountdown: \(0:0[1-3]\)", Shows(r)[i]);
        }

        // Lives disabled: no ship counters, a run starts without ships.
        r = Host.Run("show\n" + Play + "show\n", dataDir: Profile("int Lives 0", "int LivesDisabled 1", "string Nick Tester"));
        Assert.DoesNotContain("ShipsCounter", r.Out);
        Assert.Contains("HUD/Right/But_Pause", Shows(r)[1]);
    }

    [Fact]
    public void Job13_Shop()
    {
        HostResult r = Host.Run(Play + "show\n" + Tap("Shop/Radiobuttons/Coins") + "show\n" + Tap("Shop/CoinsPanel/Item1/Coins_500/Button")
            + "alert ok\n" + Tap("Shop/Radiobuttons/Shop") + "show\n" + Tap("Shop/ShopPanel/Button") + "alert ok\nalert ok\n"
            + Tap("Shop/But_Restore", "Shop/But_Back", "MainMenu/Center/But_Faster", "MainMenu/Center/LockedPanel/RightFrame/But_UnlockAll") + "alert ok\n",
            dataDir: Profile("int Lives 0", "int AdsDisabled 1", "string Nick Tester"));
        string[] shows = Shows(r);
        Assert.DoesNotContain("not on screen", r.Out);
        // Out of ships: the shop opens on the ships tab, its items built from ShopItems.xml.
        Assert.Contains("[tab] GUICamera/Shop/Radiobuttons/Ships (selected)", shows[0]);
        Assert.Contains("ShipsPanel/Item2/Ships_15/Name: Ship Squadron", shows[0]);
        // The coins tab with the store's prices; buying asks the store, which refuses.
        Assert.Contains("[tab] GUICamera/Shop/Radiobuttons/Coins (selected)", shows[1]);
        Assert.Contains("CoinsPanel/Item1/Coins_500/Price: $?.??", shows[1]);
        Assert.Contains("[store] buy coins_500: payment declined\n[alert] Purchase failed: Your purchase has failed [OK]", r.Out);
        // The shop tab: an owned item is disabled, one including it unavailable.
        Assert.Contains("[button] GUICamera/Shop/ShopPanel/Item3/RemoveAds/Button (disabled)", shows[2]);
        Assert.Contains("ShopPanel/Item3/RemoveAds/Price: Owned", shows[2]);
        Assert.Contains("ShopPanel/Item5/RemoveAds+RemoveLives/Price: Unavailable", shows[2]);
        // Golden font, restore, unlock all speeds (+coins, +ships: jobs 14, 9).
        Assert.Contains("[store] buy golden_font: payment declined", r.Out);
        Assert.Contains("[store] restore purchases: nothing to restore", r.Out);
        Assert.Contains("[store] buy unlock_speeds: payment declined", r.Out);
    }

    [Fact]
    public void Job14_FreeRewardsForAds()
    {
        HostResult r = Host.Run(Tap("Counters/CoinsCounter/But_Add", "Shop/CoinsPanel/Button") + "alert ok\nshow\n"
            + Tap("Shop/Radiobuttons/Ships", "Shop/ShipsPanel/Button") + "alert cancel\nshow\n" + Tap("Shop/ShipsPanel/Button") + "alert ok\nshow\n",
            dataDir: Profile("string Nick Tester"));
        string[] shows = Shows(r);
        Assert.Contains("[alert] Get free coins: Watch ad and recieve 100 free coins [Cancel] [Watch Ad]", r.Out);
        Assert.Contains("CoinsCounter/CoinsCounter: 100\n", shows[0]);
        // Cancelled: no ad, no ship; watched: one ship more.
        Assert.Contains("ShipsCounter/ShipsCounter: 5\n", shows[1]);
        Assert.Contains("ShipsCounter/ShipsCounter: 6\n", shows[2]);
        Assert.Equal(2, Ads(r));
    }

    [Fact]
    public void Job15_SpecialOffers()
    {
        // The last ship spent: back on the menu the ad offer shows at once and grants 5 ships.
        HostResult r = Host.Run("show\n" + Play + EndRun + ToMenu + "show\n" + Tap("SpecialOffer/AdButton") + "show\n",
            dataDir: Profile("int Lives 1", "float MaxReachedSpeed 999", "string Nick Tester"));
        string[] shows = Shows(r);
        Assert.DoesNotContain("SpecialOffer", shows[0]);
        Assert.Contains("SpecialOffer/ItemGranted: FREE SHIPS", shows[1]);
        Assert.Contains("SpecialOffer/AmountGranted: 5", shows[1]);
        Assert.Equal(1, Ads(r));
        Assert.Contains("ShipsCounter/ShipsCounter: 5\n", shows[2]);

        // After the cooldown (2 s) the coins offer (the only one without ships); buying asks the store.
        using GameServer server = new GameServer(ChangedBalance("SpecialOfferCooldown=\"300\"", "SpecialOfferCooldown=\"2\""));
        r = Host.Run(Play + EndRun + "sleep 2\n" + ToMenu + "show\n" + Tap("SpecialOffer/BuyButton") + "alert ok\n",
            server, Profile("int LivesDisabled 1", "float MaxReachedSpeed 999", "string Nick Tester"));
        Assert.Contains("SpecialOffer/ItemGranted: 4000 COINS", Shows(r)[0]);
        Assert.Contains("[store] buy coins_4000_sale: payment declined", r.Out);
    }

    [Fact]
    public void Job16_Ads()
    {
        // After 3 runs: the banner in the 4th (HUD raised), reconfigured on a turn; an interstitial on the menu.
        HostResult r = Host.Run("wait 1\n" + Play + "orientation Portrait\n" + EndRun + ToMenu,
            dataDir: Profile("int GameplayCount 3", "float MaxReachedSpeed 999", "string Nick Tester"));
        string[] steps = Steps(r);
        int play = Array.FindIndex(steps, s => s.StartsWith(Play.Trim()));
        Assert.DoesNotContain("[banner]", string.Concat(steps.Take(play)));
        Assert.DoesNotContain("[ad] interstitial shown", string.Concat(steps.SkipLast(1)));
        Assert.Contains("[banner] shown", steps[play]);
        Assert.Contains("[banner] hidden", steps[play + 1]);
        Assert.Contains("[ad] interstitial shown", steps[^1]);
        MatchCollection moves = Regex.Matches(r.Err, @"Move hud up, \(width, height\): \([\d.]+, 0\.\d+\)");
        Assert.Equal(2, moves.Count);
        Assert.NotEqual(moves[0].Value, moves[1].Value);
    }
}
