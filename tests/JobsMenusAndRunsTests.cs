// Job tests (JOBS.md 1-6, 8, 20): each runs the example host on a command script and checks what it prints.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Host;

/// <summary>
/// Each test starts the example host in a new process, with a fresh profile folder or a given one,
/// and checks the blocks printed by its show commands, which are indexed in script order.
/// </summary>
public class JobsMenusAndRunsTests
{
    /// <summary>
    /// Text gives null for a path that is not on screen, and int.Parse then throws, so a missing
    /// label fails the test instead of reading as zero.
    /// </summary>
    static int Number(string show, string path) => int.Parse(Text(show, path));

    /// <summary>
    /// Counts a button as enabled only when the show has a line that is exactly "[button]
    /// GUICamera/&lt;path&gt;", with nothing before or after it on that line.
    /// </summary>
    static bool Enabled(string show, string path) =>
        Regex.IsMatch(show, "^\\[button\\] GUICamera/" + Regex.Escape(path) + "$", RegexOptions.Multiline);

    /// <summary>
    /// Reads the first "ship: x=… y=…" line of a show; Skip(1) drops group 0, the whole match.
    /// </summary>
    static (float x, float y) Ship(string show)
    {
        // Both numbers are parsed with the invariant culture so that a decimal point parses the
        // same on any machine locale; if the show has no ship line, the empty groups make
        // float.Parse throw.
        float[] p = Regex.Match(show, "ship: x=(\\S+) y=(\\S+)").Groups.Values.Skip(1).Select(g => float.Parse(g.Value, CultureInfo.InvariantCulture)).ToArray();
        return (p[0], p[1]);
    }

    /// <summary>
    /// Profile lines are tab-separated "type key value"; the last line for a key wins, and a key
    /// that is never written gives null.
    /// </summary>
    static string Pref(string dataDir, string key) => File.ReadAllLines(Path.Combine(dataDir, "PlayerPrefs.txt"))
        .Select(l => l.Split('\t')).Where(f => f[1] == key).Select(f => f[2]).LastOrDefault();

    /// <summary>
    /// The tap that starts a run from the main menu, followed by the on-screen paths of the
    /// starting-speed label, the in-run speed counter and a leaderboard row's name.
    /// </summary>
    const string Play = "tap GUICamera/MainMenu/Center/But_Play\n";
    const string Start = "MainMenu/Center/StartingSpeed";
    const string Speed = "HUD/Center/BackgroundParent/Background/SpeedCounter";
    const string Row = "MainMenu/Center/Leaderboard/List/Mover/LeaderboardItem(Clone)/Name";

    [Fact]
    public void Job01_Load()
    {
        // Offline: the bundled copies.
        HostResult offline = Host.Run("show\n");
        // With only one show in the script, index 0 is the main menu as it looks at start.
        string menu = Shows(offline)[0];
        Assert.Equal("100", Text(menu, Start));
        Assert.Equal("0", Text(menu, "Counters/CoinsCounter/CoinsCounter"));
        Assert.Equal("5", Text(menu, "Counters/ShipsCounter/ShipsCounter"));
        Assert.Equal("+1000", Text(menu, "MainMenu/Center/WeeklyFrame/WeeklyBonus"));
        // The timeout is read as hours, two-digit minutes and two-digit seconds, e.g. "H:7 M:07
        // s:51".
        Match t = Regex.Match(Text(menu, "MainMenu/Center/WeeklyFrame/WeeklyTimeout"), "^H:(\\d+) M:(\\d\\d) s:(\\d\\d)$");
        // Days to the next Monday: (DayOfWeek + 6) % 7 counts the days since Monday (Sunday 0
        // becomes 6), and 7 minus that goes forward. A Wednesday (3) gives 7 - 2 = 5, a Sunday
        // gives 1, and a Monday gives 7, the following Monday.
        DateTime weekEnd = DateTime.Today.AddDays(7 - ((int)DateTime.Today.DayOfWeek + 6) % 7);
        TimeSpan shown = new TimeSpan(int.Parse(t.Groups[1].Value), int.Parse(t.Groups[2].Value), int.Parse(t.Groups[3].Value));
        // The minute of slack on either side covers the time between the host printing the timer
        // and this line reading the clock.
        Assert.InRange((weekEnd - DateTime.Now - shown).TotalSeconds, -60, 60);
        Assert.DoesNotContain("LOADING", offline.Out);

        // Online: the four files downloaded from the served folder; a change there applies at the next start.
        string served = ChangedBalance("SpeedDisplayMultiplier=\"10\"", "SpeedDisplayMultiplier=\"20\"");
        string settings = Path.Combine(served, "Settings.xml");
        using var server = new GameServer(served);
        HostResult first = Host.Run("show\n", server);
        Assert.Equal("200", Text(Shows(first)[0], Start));
        // Each served file must land in the profile folder byte-for-byte as text.
        foreach (string f in Directory.GetFiles(served))
            Assert.Equal(File.ReadAllText(f), File.ReadAllText(Path.Combine(first.DataDir, Path.GetFileName(f))));
        File.WriteAllText(settings, File.ReadAllText(settings).Replace("SpeedDisplayMultiplier=\"20\"", "SpeedDisplayMultiplier=\"30\""));
        // The profile already holds the downloaded copy with multiplier 20, so a 300 here shows
        // that the new download replaces the stored copy at start.
        HostResult next = Host.Run("show\n", server, first.DataDir);
        Assert.Equal("300", Text(Shows(next)[0], Start));
    }

    [Fact]
    public void Job02_NickLogin()
    {
        using var server = new GameServer();
        HostResult r = Host.Run("tap GUICamera/Login/TextField\ntype Ab$\nkey Escape\nwait 1\nshow\ntap GUICamera/Login/Frame/But_OK\n"
            + "tap GUICamera/Login/TextField\ntype Abc!\nshow\nkey Return\ntap GUICamera/Login/TextField\ntype Abc\nshow\n"
            + "tap GUICamera/Login/Frame/But_OK\nwait 1\nshow\n", server);
        string[] s = Shows(r);
        // The '$' typed after "Ab" does not appear in the field.
        Assert.Contains("[field] GUICamera/Login/TextField: Ab\n", s[0]);
        Assert.DoesNotContain("[alert]", r.Out);   // the back key while typing closes the keyboard only
        // With the two-character "Ab" the OK button is not enabled, and the tap on it below is
        // reported as ignored; with "Abc" (three characters) it is enabled.
        Assert.False(Enabled(s[0], "Login/Frame/But_OK"));
        Assert.Contains("tap ignored: GUICamera/Login/Frame/But_OK", r.Out);
        Assert.Contains("[field] GUICamera/Login/TextField: Abc\n", s[1]);
        Assert.True(Enabled(s[1], "Login/Frame/But_OK"));
        // Committed with the keyboard's Done: the next focus starts from empty.
        Assert.Contains("[field] GUICamera/Login/TextField: Abc\n", s[2]);
        // The login title no longer being on screen after OK means the login screen closed.
        Assert.Null(Text(s[3], "Login/Title"));
        Assert.Equal("Abc", Text(s[3], Row));
        Assert.Equal("Abc", Pref(r.DataDir, "Nick"));
        string id = Pref(r.DataDir, "PlayerId");
        // A missing id is mapped to "0", so it fails this check the same way a zero id would.
        Assert.NotEqual("0", id ?? "0");

        // Second start: no login, same player.
        HostResult again = Host.Run("wait 1\nshow\n", server, r.DataDir);
        Assert.Null(Text(Shows(again)[0], "Login/Title"));
        Assert.Equal("Abc", Text(Shows(again)[0], Row));
        Assert.Equal(id, Pref(r.DataDir, "PlayerId"));
    }

    [Fact]
    public void Job03_StartingSpeed()
    {
        const string faster = "tap GUICamera/MainMenu/Center/But_Faster\n";
        // The profile unlocks speeds up to index 1. One Faster goes from 100 to 150, and a second
        // goes to the locked 200, where Play is ignored and GoBack returns to 150.
        HostResult r = Host.Run(faster + "show\n" + faster + "show\n" + Play
            + "tap GUICamera/MainMenu/Center/LockedPanel/LeftFrame/GoBack\nshow\n", dataDir: Profile("int MaxUnlockedSpeed 1"));
        string[] s = Shows(r);
        Assert.Equal("150", Text(s[0], Start));
        Assert.True(Enabled(s[0], "MainMenu/Center/But_Play"));
        Assert.Null(Text(s[0], "MainMenu/Center/LockedPanel/Locked"));
        Assert.Equal("200", Text(s[1], Start));
        Assert.Equal("200 LOCKED", Text(s[1], "MainMenu/Center/LockedPanel/Locked"));
        Assert.False(Enabled(s[1], "MainMenu/Center/But_Play"));
        Assert.Contains("tap ignored: GUICamera/MainMenu/Center/But_Play", r.Out);
        Assert.Equal("150", Text(s[2], Start));
        Assert.True(Enabled(s[2], "MainMenu/Center/But_Play"));

        // The next start in the same folder shows 150, the speed left selected, not the locked
        // 200.
        HostResult again = Host.Run("show\n", dataDir: r.DataDir);
        Assert.Equal("150", Text(Shows(again)[0], Start));
    }

    [Fact]
    public void Job04_PlayARun()
    {
        // One ship left and a high best speed (no refill at the end).
        HostResult r = Host.Run("show\n" + Play + "wait 1\nshow\nwait 10\nshow\nwait 20\nshow\n"
            + "tap GUICamera/SummaryScreen/But_PlayAgain\nshow\n", dataDir: Profile("int Lives 1", "float MaxReachedSpeed 50"));
        string[] s = Shows(r);
        // The profile's single ship is shown on the Play button as "1 …".
        Assert.StartsWith("1 ", Text(s[0], "MainMenu/Center/But_Play/Lives/LivesCounter"));
        // The speed grows during the run: already above 100 after one second, and higher again ten
        // seconds later.
        Assert.True(Number(s[2], Speed) > Number(s[1], Speed) && Number(s[1], Speed) > 100);
        Assert.Equal("NEW SPEED UNLOCKED", Text(s[2], "HUD/Center/NewSpeedInfo/speed"));
        Assert.Equal("150", Text(s[2], "HUD/Center/NewSpeedInfo"));
        // After the run the counter has reached 0, which is why Play again below cannot start a
        // run.
        Assert.StartsWith("0 ", Text(s[3], "SummaryScreen/But_PlayAgain/Lives/LivesCounter"));
        // No ship left: Play again opens the shop on the ships tab instead of a run.
        Assert.Contains("[tab] GUICamera/Shop/Radiobuttons/Ships (selected)", s[4]);
        Assert.DoesNotContain("HUD/Right/But_Pause", s[4]);
    }

    [Fact]
    public void Job05_SteerHitCollect()
    {
        HostResult r = Host.Run("show\n" + Play + "wait 5\ntap GUICamera/HUD/Right/But_Pause\ntap GUICamera/InGameMenu/WindowUpper/But_Quit\nshow\n"
            + Play + "wait 0.5\ndrag 100 0\nwait 0.1\nshow\nstick LeftX -1\nwait 0.3\nshow\nstick LeftX 0\nstick LeftY 1\nwait 1\nshow\n"
            + "stick LeftY 0\ndrag 2000 0\nwait 4\nshow\nwait 0.5\nshow\n");
        // Shows in order: menu at start, menu after quitting the first run, after the drag, after
        // the stick left, after the stick up, ending four seconds after the long drag, and half a
        // second later.
        string[] s = Shows(r);
        // The first ring's coin, in the tube's centre, collected.
        Assert.Equal("0", Text(s[0], "Counters/CoinsCounter/CoinsCounter"));
        Assert.Equal("1", Text(s[1], "Counters/CoinsCounter/CoinsCounter"));
        var (dragged, left, up) = (Ship(s[2]), Ship(s[3]), Ship(s[4]));
        // A 100-pixel drag right puts x above 0.3, the left stick then lowers x, and the up stick
        // raises y above 0.3.
        Assert.True(dragged.x > 0.3f && left.x < dragged.x && up.y > 0.3f);
        // Every sampled position stays within radius 0.95 of the centre; the 0.01 added to the
        // squared bound allows for float rounding.
        foreach (var p in new[] { dragged, left, up, Ship(s[5]) })
            Assert.True(p.x * p.x + p.y * p.y <= 0.95f * 0.95f + 0.01f);
        // At the edge the ring hits the ship: save-me, the run stopped.
        Assert.Equal("SAVE ME?", Text(s[5], "SaveMe/Title"));
        // The speed text is the same half a second later, which is how the stop is detected.
        Assert.Equal(Text(s[5], Speed), Text(s[6], Speed));

        // Two drags past the edge stop the ship at the edge, not inside it. Served patterns name a
        // mesh the game lacks: those obstacles are left out and the others come (a hit).
        using GameServer server = new GameServer(ChangedBalance("mesh=\"Obstacle_Ring\"", "mesh=\"Obstacle_Missing\"", "PatternDefinitions.xml"));
        string[] m = Shows(Host.Run(Play + "wait 0.5\ndrag 100 0\ndrag 100 0\nwait 1\nshow\nwait 20\nshow\n", server));
        // Two 100-pixel drags would reach well past the edge, yet x only has to exceed 0.85 while
        // 378's bound still holds.
        Assert.True(Ship(m[0]).x > 0.85f);
        // Save-me still appears within 20 seconds, so the obstacles that were kept still hit the
        // ship.
        Assert.Equal("SAVE ME?", Text(m[1], "SaveMe/Title"));
    }

    [Fact]
    public void Job06_PauseAndSettings()
    {
        const string resume = "[button] GUICamera/InGameMenu/WindowUpper/But_Resume";
        HostResult r = Host.Run(Play + "wait 0.5\ndrag 50 0\nwait 0.1\nshow\ntap GUICamera/HUD/Right/But_Pause\nwait 1\nshow\n"
            + "key Escape\nwait 1\nshow\nkey JoystickButton7\nshow\ntap GUICamera/InGameMenu/WindowUpper/But_Quit\nshow\n"
            + "tap GUICamera/MainMenu/But_Settings\ntap GUICamera/SettingsPopup/But_Sounds\ntap GUICamera/SettingsPopup/But_Music\n"
            + "slide GUICamera/SettingsPopup/Slider 1\ntap GUICamera/SettingsPopup/But_Back\n");
        // Shows: during the run, paused, after Escape, after JoystickButton7, and the menu after
        // Quit; the settings taps at the end have no show and take effect only on the next start.
        string[] s = Shows(r);
        Assert.Contains("[sound] ", s[0]);
        Assert.Contains(resume, s[1]);
        // An unchanged speed over a paused second shows the run frozen; in s[2] the speed is
        // higher again after Escape, so the run resumed.
        Assert.Equal(Text(s[0], Speed), Text(s[1], Speed));
        Assert.DoesNotContain(resume, s[2]);
        Assert.True(Number(s[2], Speed) > Number(s[1], Speed));
        // JoystickButton7 brings the pause menu back at once, before any wait.
        Assert.Contains(resume, s[3]);
        Assert.NotNull(Text(s[4], Start));
        Assert.DoesNotContain("HUD/Right/But_Pause", s[4]);

        // Second start: the settings kept and applied (silence, a larger step for the same drag).
        HostResult again = Host.Run("show\ntap GUICamera/MainMenu/But_Settings\nshow\ntap GUICamera/SettingsPopup/But_Back\n"
            + Play + "wait 0.5\ndrag 50 0\nwait 0.1\nshow\nbackground\nshow\nkey JoystickButton0\nwait 1\nshow\n"
            + Play + "wait 1\nshow\nwait 1\nshow\n", dataDir: r.DataDir);
        string[] a = Shows(again);
        // Sounds and music were both switched off, so no "[sound] " line appears in the menu or
        // during the run.
        Assert.DoesNotContain("[sound] ", a[0]);
        Assert.Contains("[slider] GUICamera/SettingsPopup/Slider = 1.00", a[1]);
        Assert.DoesNotContain("[sound] ", a[2]);
        // The same 50-pixel drag now moves the ship at least 0.1 further, the effect of the slider
        // set to 1.
        Assert.True(Ship(a[2]).x > Ship(s[0]).x + 0.1f);
        // The "background" command pauses the run, like the pause button does.
        Assert.Contains(resume, a[3]);
        // A in the pause menu ends the run like Quit: the next Play is a fresh run.
        Assert.NotNull(Text(a[4], Start));
        // A speed rising between the two later shows means the new run is moving, not resumed
        // paused.
        Assert.True(Number(a[6], Speed) > Number(a[5], Speed));
    }

    [Fact]
    public void Job08_GameOver()
    {
        // A run in the centre (new best), then one steered into the first ring; both end by the save-me timeout.
        HostResult r = Host.Run(Play + "wait 30\nshow\ntap GUICamera/SummaryScreen/But_PlayAgain\ndrag 2000 0\nwait 12\nshow\n"
            + "tap GUICamera/SummaryScreen/But_Menu\nshow\n");
        // Shows: the summary after the first run, the summary after the second, and the main menu.
        string[] s = Shows(r);
        const string reached = "SummaryScreen/WindowUpper/LowerPart/SpeedValue";
        const string gained = "SummaryScreen/WindowUpper/Coins/CoinsCounter";
        const string hiscore = "SummaryScreen/WindowUpper/HidePart_ifNoHiscore/Text";
        // The summary's reached speed equals the HUD counter at the moment the run ended.
        Assert.Equal(Text(s[0], Speed), Text(s[0], reached));
        Assert.Contains("NEW HIGH SCORE", Text(s[0], hiscore));
        // Five ships after the first run and four after the second.
        Assert.Equal("5 left", Text(s[0], "SummaryScreen/But_PlayAgain/Lives/LivesCounter"));
        Assert.Equal("150", Text(s[0], "SummaryScreen/WindowUpper/LowerPart/UnlockInfo"));
        int coins = Number(s[0], gained);
        Assert.True(coins > 0);

        Assert.True(Number(s[1], reached) < Number(s[0], reached));
        Assert.Null(Text(s[1], hiscore));
        // Steered into the first ring at once, the second run collects no coins.
        Assert.Equal("0", Text(s[1], gained));
        Assert.StartsWith("4 ", Text(s[1], "SummaryScreen/But_PlayAgain/Lives/LivesCounter"));

        Assert.NotNull(Text(s[2], Start));
        Assert.Null(Text(s[2], reached));
        // The menu's total equals the first run's coins alone, since the second added 0.
        Assert.Equal(coins.ToString(), Text(s[2], "Counters/CoinsCounter/CoinsCounter"));
    }

    [Fact]
    public void Job20_Quit()
    {
        const string alert = "[alert] Close Game: Are you sure you want to quit the game? [Cancel] [Quit]";
        // The shorter timeout applies because the host is expected to exit after the second alert
        // is confirmed.
        HostResult r = Host.Run("key Escape\nalert cancel\nshow\nkey Escape\nalert ok\nshow\n", timeoutSeconds: 30);
        // Single: the show after "alert ok" never runs, so only the show after Cancel exists.
        Assert.NotNull(Text(Shows(r).Single(), Start));
        Assert.Equal(2, Regex.Matches(r.Out, Regex.Escape(alert)).Count);
        // Nothing is printed after the confirmed alert, not even the echo of the next command, so
        // the host stopped there.
        Assert.Equal("", r.Out.Split("> alert ok\n")[1]);
    }
}
