// Job tests (JOBS.md 10, 11, 12, 17, 18, 19, 21, 22): each runs the example host in its own process
// on a command script, with its own profile folder, and checks what the player is shown.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static Host;

public class JobsOnlineAndScreenTests
{
    static readonly string Play = Tap("MainMenu/Center/But_Play"), ToMenu = Tap("SummaryScreen/But_Menu") + "wait 1\n",
        Settings = Tap("MainMenu/But_Settings"), TopMe = Tap("MainMenu/Center/But_MyAndTopScore") + "wait 1\n";
    const string Board = @"LeaderboardItem\(Clone\)", Results = @"LBRewadsPanel/Position_\d+";

    static string Login(string nick) => Tap("Login/TextField") + "type " + nick + "\n" + Tap("Login/Frame/But_OK");

    static readonly HttpClient http = new HttpClient();

    static string Post(int port, string json) => http.PostAsync("http://127.0.0.1:" + port + "/apkdata/index3.php",
        new StringContent(json.Replace('\'', '"'))).Result.Content.ReadAsStringAsync().Result;

    // Another player (on another device) with this week's best.
    static void AddPlayer(GameServer server, string name, int best, string flags = "C0")
    {
        string id = Regex.Match(Post(server.Port, "{'call':'newUser','data':{'player_name':'" + name + "','add_data':'" + flags + "'}}"), @"id"":""(\d+)").Groups[1].Value;
        Post(server.Port, "{'call':'newScore','player_id':" + id + ",'data':{'player_score':" + best + "}}");
    }

    // Rows of a list on a screen, top first: "position name score [+reward] [Android|iOS] [me]";
    // a name in the golden font ends in '*'.
    static string[] Rows(string screen, string list)
    {
        List<string> rows = new List<string>();
        foreach (Match m in Regex.Matches(screen, list + @"/(\w+): (.*)"))
        {
            string value = Regex.Replace(m.Groups[2].Value.Replace(" (golden)", m.Groups[1].Value == "Name" ? "*" : ""), @"^\(|\)$", "");
            if (m.Groups[1].Value == "Index")
                rows.Add(value);
            else
                rows[rows.Count - 1] += " " + value;
        }
        return rows.OrderBy(r => int.Parse(r.Split(' ')[0])).ToArray();
    }

    // A bar's or ring's value on a screen.
    static float Value(string screen, string name) => float.Parse(Regex.Match(screen, name + " = ([\\d.]+)").Groups[1].Value);

    // A run from the main menu (ending at about 200 with GAME_SEED 1) and back; then the menu shown.
    static readonly string Run = Play + "wait 40\n" + ToMenu + "show\n";
    static string Best(HostResult r) => Rows(Shows(r)[0], Board).Last().Split(' ')[2];

    [Fact]
    public void Job10_WeeklyLeaderboard()
    {
        using GameServer server = new GameServer();
        for (int i = 1; i <= 125; i++)
            AddPlayer(server, "p" + i, 2000 - 10 * i, i == 3 ? "D1" : "D0");

        // alice's run, started right after OK: she is registered after it, her best is submitted
        // (at the retry a minute on), her own row framed at her rank
        HostResult alice = Host.Run(Login("alice") + Run + "wait 61\n", server);
        Assert.Matches(@"^126 alice \d+ Android me$", Rows(Shows(alice)[0], Board).Last());

        // bob, another profile: loading; the rows around him with alice's; Top; Me; Me scrolled up
        string[] s = Shows(Host.Run(Login("bob") + "show\nwait 1\nshow\n" + TopMe + "show\n" + TopMe + "show\n" + Repeat("scroll -1\nwait 1\n", 4) + "show\n", server));
        Assert.Contains("[loading] GUICamera/MainMenu/Center/Leaderboard/Loading", s[0]);
        Assert.DoesNotContain("[loading]", s[1]);
        Assert.Equal(new[] { "125 p125 750 Android", "126 alice " + Best(alice) + " Android", "127 bob 0 Android me" }, Rows(s[1], Board).TakeLast(3));
        Assert.Equal("ME", Text(s[2], "MainMenu/Center/But_MyAndTopScore/Info"));
        Assert.Equal(new[] { "1 p1 1990 Android", "2 p2 1980 Android", "3 p3* 1970 Android" }, Rows(s[2], Board).Take(3));
        Assert.Equal("TOP", Text(s[3], "MainMenu/Center/But_MyAndTopScore/Info"));
        Assert.Contains("127 bob 0 Android me", Rows(s[3], Board));
        // rows that neither the top 100 nor the rows around bob held: downloaded once on the list
        Assert.All(Rows(s[4], Board), r => Assert.Matches(@"^(\d+) p\1 \d+ Android$", r));
        Assert.Contains(Rows(s[4], Board), r => int.Parse(r.Split(' ')[0]) is > 100 and < 116);
    }

    [Fact]
    public async Task Job10_RetryAfterNetworkFailure()
    {
        // The game's hosts point at a closed port; the server comes up there once the nick is saved.
        GameServer closed = new GameServer();
        closed.Dispose();
        string dir = Profile(), prefs = Path.Combine(dir, "PlayerPrefs.txt");
        Task<HostResult> run = Task.Run(() => Host.Run(Login("ann") + "wait 1\nshow\nsleep 4\nwait 61\nshow\n", closed, dir));
        while (!File.Exists(prefs) || !File.ReadAllText(prefs).Contains("Nick"))
            Thread.Sleep(10);
        using Process server = Process.Start(Host.Dotnet(Host.Dll(Path.Combine("stubs", "Server"), "Server"), closed.Port.ToString(), "."));
        try
        {
            string[] s = Shows(await run);
            Assert.DoesNotContain(Rows(s[0], Board), r => r.EndsWith(" me"));
            Assert.Equal(new[] { "1 ann 0 Android me" }, Rows(s[1], Board));
        }
        finally
        {
            server.Kill(true);
        }
    }

    // "H:7 M:07 s:51" in seconds
    static int Seconds(string screen) => Regex.Matches(Text(screen, "MainMenu/Center/WeeklyFrame/WeeklyTimeout"), @"\d+").Aggregate(0, (sum, m) => sum * 60 + int.Parse(m.Value));
    static int Coins(string screen) => int.Parse(Text(screen, "Counters/CoinsCounter/CoinsCounter"));

    [Fact]
    public void Job11_Tournament()
    {
        using GameServer server = new GameServer();
        AddPlayer(server, "ann", 900);
        HostResult week = Host.Run(Login("carl") + "wait 1\n" + Run, server);
        int coins = Coins(Shows(week)[0]);

        // The week ends, on the server (test-only call) and on the profile's clock.
        Post(server.Port, "{'call':'endWeek'}");
        string prefs = Path.Combine(week.DataDir, "PlayerPrefs.txt");
        File.WriteAllText(prefs, Regex.Replace(File.ReadAllText(prefs), @"WeekStart\t(\S+)",
            m => "WeekStart\t" + DateTime.Parse(m.Groups[1].Value).AddDays(-7).ToString("yyyy-MM-dd")));
        string[] s = Shows(Host.Run("wait 1\nshow\n" + Tap("LBRewadsPanel/But_OK") + "sleep 1.1\nwait 1\nshow\n", server, week.DataDir));
        Assert.Equal(new[] { "1 ann 900 +1000 iOS", "2 carl " + Best(week) + " +500 Android me" }, Rows(s[0], Results));
        Assert.Equal(coins + 500, Coins(s[0]));
        Assert.Empty(Rows(s[1], Results));
        Assert.InRange(Seconds(s[0]) - Seconds(s[1]), 1, 3);

        // granted once: the next start shows no results and keeps the coins
        s = Shows(Host.Run("wait 1\nshow\n", server, week.DataDir));
        Assert.Empty(Rows(s[0], Results));
        Assert.Equal(coins + 500, Coins(s[0]));
    }

    [Fact]
    public void Job12_PlayerPassing()
    {
        using GameServer server = new GameServer();
        AddPlayer(server, "ann", 160);
        AddPlayer(server, "ben", 250);
        // the run (from speed 100) passes ann at 160 and ends before ben's 250
        string[] s = Shows(Host.Run(Login("carl") + "wait 1\n" + Play + Repeat("wait 2\nshow\n", 9), server));
        var seen = s.Select(x => (name: Text(x, "HUD/Left/TheirsNickLabel"), bar: Value(x, "CompetitionProgressBar"))).ToList();
        Assert.Equal(new[] { "ann", "ben" }, seen.Select(x => x.name).Distinct());
        foreach (string name in new[] { "ann", "ben" })
        {
            float[] bars = seen.Where(x => x.name == name).Select(x => x.bar).ToArray();
            Assert.True(bars.Length > 1 && bars[0] < 0.3f && bars.Zip(bars.Skip(1)).All(b => b.First < b.Second), name + ": " + string.Join(" ", bars));
        }
    }

    // Twelve others tie the player's best after the player reached it (the server ranks the player
    // first among them; the game lists the player after them), 98 are higher, one lower: every player
    // is listed once, in order, and the player is not their own opponent.
    [Fact]
    public void TiedBest_ListedOnce()
    {
        using GameServer server = new GameServer();
        HostResult first = Host.Run(Login("carl") + "wait 1\n" + Run, server);
        int best = int.Parse(Best(first));
        for (int i = 1; i <= 12; i++)
            AddPlayer(server, "t" + i, best);
        for (int i = 1; i <= 98; i++)
            AddPlayer(server, "h" + i, 3000 - i);
        AddPlayer(server, "cat", 150);
        string[] s = Shows(Host.Run("wait 1\n" + Repeat("show\nscroll -0.3\nwait 1\n", 8) + Play + "wait 1\nshow\n", server, first.DataDir));
        string[][] seen = s.SkipLast(1).SelectMany(x => Rows(x, Board)).Distinct().Select(r => r.Split(' ')).ToArray();
        Assert.All(seen, r => Assert.Equal(int.Parse(r[0]) switch { <= 98 and var i => "h" + i, <= 110 and var i => "t" + (i - 98), 111 => "carl", _ => "cat" }, r[1]));
        Assert.Equal(Enumerable.Range(99, 14), seen.Select(r => int.Parse(r[0])).Where(i => i > 98).Distinct().OrderBy(i => i));
        Assert.Equal("t12", Text(s.Last(), "HUD/Left/TheirsNickLabel"));
    }

    [Fact]
    public void Job17_GooglePlay()
    {
        // Signed in at start; a run from speed 250 passes 300 after crashing (and being repaired).
        string dir = Profile("string Nick me", "int Coins 3000", "int MaxUnlockedSpeed 3", "int SelectedSpeed 3");
        HostResult r = Host.Run(Settings + "show\n" + Tap("SettingsPopup/But_Back") + Play + Repeat("wait 2\n" + Tap("SaveMe/Frame/But_Repair"), 12)
            + "show\n" + ToMenu + Settings + Tap("SettingsPopup/But_Achievements") + Tap("SettingsPopup/But_Leaderboards"), null, dir);
        string[] s = Shows(r);
        Assert.StartsWith("[play games] signed in\n", r.Out);
        Assert.Equal(new[] { false, true, true }, new[] { s[0].Contains("But_SignIn"), s[0].Contains("But_Achievements"), s[0].Contains("But_Leaderboards") });
        Assert.Contains("[play games] achievements: YOUR_ACHIEVEMENT_ID_SPEED_200 (completed), YOUR_ACHIEVEMENT_ID_NO_CRASH_200 (completed), "
            + "YOUR_ACHIEVEMENT_ID_SPEED_300 (completed)\n", r.Out);
        Assert.Contains("[play games] leaderboard: YOUR_LEADERBOARD_ID " + Text(s[1], "SummaryScreen/WindowUpper/LowerPart/SpeedValue") + "\n", r.Out);

        // A profile that declined: no sign-in at start; the sign-in button signs in.
        r = Host.Run(Settings + "show\n" + Tap("SettingsPopup/But_SignIn") + "show\n", null, Profile("string Nick me", "int SignInDeclined 1"));
        s = Shows(r);
        Assert.StartsWith("> " + Settings, r.Out);
        Assert.Contains("> " + Tap("SettingsPopup/But_SignIn") + "[play games] signed in\n", r.Out);
        Assert.Equal(new[] { true, false, false, true }, new[] { s[0].Contains("But_SignIn"), s[0].Contains("But_Achievements"), s[1].Contains("But_SignIn"), s[1].Contains("But_Achievements") });
    }

    [Fact]
    public void Job18_Replays()
    {
        HostResult r = Host.Run(Play + "wait 40\nshow\n" + Tap("SummaryScreen/But_Replay") + ToMenu + Settings + Tap("SettingsPopup/But_Replays"), null, Profile("string Nick me"));
        Assert.Contains("[button] GUICamera/SummaryScreen/But_PlayAgain", Shows(r)[0]);
        Assert.DoesNotContain("Replay", Shows(r)[0]);
        Assert.Contains("> " + Tap("SettingsPopup/But_Replays") + "[replay] Everyplay hub opened\n", r.Out);
    }

    [Fact]
    public void Job19_Analytics()
    {
        string dir = Profile("string Nick me", "int Coins 100"), faster = Tap("MainMenu/Center/But_Faster");
        HostResult r = Host.Run(Play + Repeat("wait 1\n" + Tap("SaveMe/Frame/But_Dismiss"), 30) + ToMenu + faster + faster, null, dir);
        Assert.Contains("[flurry] StartSession", r.Err);
        Assert.Contains("[flurry] LogEventWithParams SAVE_ME level=1 currency=inapp action=dismissed\n", r.Err);
        Assert.Single(Regex.Matches(r.Err, @"\[flurry\] LogEvent FASTER_TAPPED\n"));
        // once per profile: not again on the next start
        Assert.DoesNotContain("FASTER_TAPPED", Host.Run(faster, null, dir).Err);
    }

    [Fact]
    public void Job21_Sound()
    {
        string[] s = Shows(Host.Run("show\n" + Play + Repeat("wait 0.25\nshow\n", 100) + ToMenu + "show\n", null, Profile("string Nick me")));
        int death = Array.FindIndex(s, x => x.Contains("SoundParent/DeathSound: DeathSound"));
        Assert.Contains("[sound] Main Camera: MenuMusic", s[0]);
        Assert.All(s[1..death], x => Assert.Contains("[sound] Main Camera: IngameMusic", x));
        Assert.Contains("SoundParent/CoinSound: CoinSound", string.Concat(s[1..death]));
        Assert.Contains("SoundParent/ObstacleSound: ObstacleSound", string.Concat(s[1..death]));
        Assert.Contains("[sound] Main Camera: MenuMusic", s[^1]);
    }

    [Fact]
    public void Job22_ScreenHelpers()
    {
        // the FPS counter; the save-me countdown ring shrinking (the loading circle: Job10)
        string[] s = Shows(Host.Run("wait 1\nshow\n" + Play + Repeat("wait 1\nshow\n", 30), null, Profile("string Nick me", "int Coins 1000")));
        Assert.Contains("DebugItems/FpsCounter: 60.00 FPS", s[0]);
        float[] ring = s.Where(x => x.Contains("[ring] GUICamera/SaveMe/Frame/ProgressCircle/VanishingCake")).Select(x => Value(x, "VanishingCake")).ToArray();
        Assert.True(ring.Length >= 3 && ring.Zip(ring.Skip(1)).All(p => p.Second < p.First), string.Join(" ", ring));
    }
}
