// In-process tests of the rules the jobs rest on. The game keeps its state in statics (the profile
// in PlayerPrefs among them), so tests run one at a time and each sets the saved keys it reads.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RulesTests
{
    static RulesTests()
    {
        // Read once, on the first use of PlayerPrefs.
        string dir = Path.Combine(Path.GetTempPath(), "rules-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
    }

    const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

    static DateTime ThisMonday()
    {
        return DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
    }

    static string Week(DateTime monday)
    {
        return monday.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    // ----- Obstacle spawner maths (v = 10, a = 2, max = 20: max speed after 5 s and 75 units) -----

    [Theory]
    [InlineData(44f, 10f, 16.6132f)]  // still accelerating: sqrt(v² + 2ad)
    [InlineData(100f, 10f, 20f)]      // past the distance where max speed is reached
    [InlineData(5f, 20f, 20f)]        // already at max speed
    public void SpeedAtDistance(float distance, float speed, float expected)
    {
        Assert.Equal(expected, ObstacleSpawner.SpeedAtDistance(distance, speed, 2f, 20f), 3);
    }

    [Fact]
    public void SpeedAtDistanceRefusesMaxBelowCurrent()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => ObstacleSpawner.SpeedAtDistance(10f, 30f, 2f, 20f));
    }

    [Theory]
    [InlineData(44f, 2f, 3.3066f)]  // reached while accelerating
    [InlineData(95f, 2f, 6f)]       // 5 s to cover 75, then 20 at max speed
    [InlineData(30f, 0f, 3f)]       // no acceleration: uniform
    public void TimeToReachDistance(float distance, float acceleration, float expected)
    {
        Assert.Equal(expected, ObstacleSpawner.TimeToReachDistance(distance, 10f, acceleration, 20f), 3);
    }

    [Theory]
    [InlineData(3f, 39f)]   // accelerating: 3 * (10 + 3)
    [InlineData(6f, 95f)]   // 75 to max speed, then 1 s at 20
    public void DistanceTravelledInTime(float time, float expected)
    {
        Assert.Equal(expected, ObstacleSpawner.DistanceTravelledInTime(time, 10f, 2f, 20f), 3);
    }

    [Theory]
    [InlineData("-1.5:2.5", -1.5f, 2.5f)]
    [InlineData("3", 3f, 3f)]
    public void SplitFloatRange(string range, float min, float max)
    {
        // Read alike on a device whose culture writes decimals with a comma.
        CultureInfo culture = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = comma;
        try
        {
            Assert.Equal(new Vector2(min, max), ObstacleSpawner.SplitFloatRange(range));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    // ----- Leaderboard flags and responses -----

    [Theory]
    [InlineData(Leaderboard.Platform.Android, true, "D1")]
    [InlineData(Leaderboard.Platform.Windows, false, "A0")]
    public void EncodeFlags(Leaderboard.Platform platform, bool golden, string expected)
    {
        Assert.Equal(expected, LeaderboardsController.EncodeFlags(platform, golden));
    }

    [Theory]
    [InlineData("D1", Leaderboard.Platform.Android, true)]
    [InlineData("B", Leaderboard.Platform.Mac, false)]     // no golden font flag
    [InlineData("Cx", Leaderboard.Platform.IOS, false)]    // unreadable golden font flag
    [InlineData(null, Leaderboard.Platform.Windows, false)]
    public void DecodeFlags(string flags, Leaderboard.Platform platform, bool golden)
    {
        UserFlags f = LeaderboardsController.DecodeFlags(flags);
        Assert.Equal(platform, f.platform);
        Assert.Equal(golden, f.goldenFont);
    }

    [Theory]
    [InlineData("{\"ok\":1}<!-- counter --><img>", "{\"ok\":1}")]
    [InlineData("{\"ok\":1}", "{\"ok\":1}")]
    public void RemoveAnalytics(string response, string expected)
    {
        Assert.Equal(expected, LeaderboardsController.RemoveAnalytics(response));
    }

    // ----- Placement of the player's own row (player id 7) -----

    // rows: "id:score" for server positions firstPos, firstPos+1, ...; expected: ids in list order,
    // "_" for a row not downloaded yet.
    [Theory]
    [InlineData(5, 55, 1, "1:80 7:55 2:40", "_ 1 7 2 _")]   // own row downloaded: kept at its rank
    [InlineData(3, 55, 0, "1:90 2:55 3:30", "1 2 7 3")]     // not downloaded: below equal, above lower
    [InlineData(5, 99, 3, "4:50 5:40", "_ _ _ 7 4 5")]      // never moved past rows not downloaded
    public void OwnRowPlacement(int count, int myBest, int firstPos, string rows, string expected)
    {
        PlayerPrefs.SetInt("PlayerId", 7);
        PlayerPrefs.SetString("Nick", "me");
        PlayerPrefs.SetInt("GoldenFont", 0);
        PlayerPrefs.SetString("WeekStart", Week(ThisMonday()));
        PlayerPrefs.SetInt("MaxSpeedThisWeek", myBest);
        LeaderboardsController.instance = new LeaderboardsController();

        string data = string.Join(",", rows.Split(' ').Select((r, i) => string.Format(
            "{{\"player_id\":\"{0}\",\"player_name\":\"p{0}\",\"player_score\":\"{1}\",\"position\":\"{2}\"}}",
            r.Split(':')[0], r.Split(':')[1], firstPos + i)));
        Leaderboard board = new Leaderboard();
        board.SetRemoteLeaderboardsSize(count);
        board.AddScores(new JSONObject("{\"ok\":1,\"count\":" + count + ",\"data\":[" + data + "]}"), true, true);

        string[] ids = board.GetScores().Cast<Score>().Select(s => s.playerId < 0 ? "_" : s.playerId.ToString()).ToArray();
        Assert.Equal(expected, string.Join(" ", ids));
        Assert.Equal(Array.IndexOf(ids, "7"), board.MyScoreIndex);
    }

    // ----- Collision triangles -----

    // A unit square of two triangles, turned 90° about z and scaled 2: it covers x -2..0, y 0..2.
    [Theory]
    [InlineData(-0.5f, 1.5f, true)]   // in the first triangle
    [InlineData(-1.5f, 0.5f, true)]   // in the second triangle only
    [InlineData(1.5f, 0.5f, false)]   // where the square would be unturned
    public void CollisionTriangles(float x, float y, bool hit)
    {
        GameObject obstacle = new GameObject("Obstacle");
        Mesh mesh = new Mesh();
        mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0) };
        mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        obstacle.AddComponent<MeshFilter>().mesh = mesh;
        obstacle.transform.rotation = Quaternion.Euler(0, 0, 90);
        obstacle.transform.localScale = new Vector3(2, 2, 2);

        CollisionDetector detector = new GameObject("Ship").AddComponent<CollisionDetector>();
        detector.transform.position = new Vector3(x, y, 5);

        MethodInfo check = typeof(CollisionDetector).GetMethod("CollisionCheck", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Equal(hit, (bool)check.Invoke(detector, new object[] { obstacle.transform }));
    }

    // ----- The leaderboard's loading circle (job 10): it turns from each showing on, once -----

    [Fact]
    public void LoadingCircleTurnsEachShowing()
    {
        EngineHost.LoadScene();
        GameObject loading = new GameObject("Loading");
        loading.SetActive(false);
        loading.AddComponent<LoadingCircle>();
        foreach (float angle in new[] { 330f, 300f })
        {
            loading.SetActive(true);
            Assert.Equal(angle, loading.transform.eulerAngles.z, 1);
            loading.SetActive(false);
        }
    }

    // ----- The editor's cross-hair gizmo (job 22): three magenta lines through the object -----

    [Fact]
    public void CrossHairGizmo()
    {
        CrossHair crossHair = new GameObject("CrossHair").AddComponent<CrossHair>();
        crossHair.transform.position = new Vector3(1, 2, 3);
        Gizmos.Lines.Clear();
        typeof(CrossHair).GetMethod("OnDrawGizmos", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(crossHair, null);
        Assert.Equal(3, Gizmos.Lines.Count);
        Assert.All(Gizmos.Lines, l => Assert.Equal(Color.magenta, l.color));
        Assert.All(Gizmos.Lines, l => Assert.Equal(0.2f, (l.to - l.from).magnitude, 4));
        Assert.All(Gizmos.Lines, l => Assert.True(((l.to + l.from) / 2 - new Vector3(1, 2, 3)).magnitude < 1e-5f));
    }

    // ----- Ship recovery (3 ships by default, one back every 600 s) -----

    static void SetLives(int lives, double clockSecondsFromNow, bool disabled = false)
    {
        UserProfile.SetDefaultLivesAmount(3);
        UserProfile.SetLifeRecoveryTime(600);
        PlayerPrefs.SetInt("LivesDisabled", disabled ? 1 : 0);
        PlayerPrefs.SetInt("Lives", lives);
        PlayerPrefs.SetString("NextLifeTime", double.IsNaN(clockSecondsFromNow) ? ""
            : DateTime.Now.AddSeconds(clockSecondsFromNow).ToString(TimeFormat, CultureInfo.InvariantCulture));
    }

    [Theory]
    [InlineData(300, 0, 300)]    // next ship not due yet
    [InlineData(-100, 1, 500)]   // one due: the clock moves on from when it was due, not from now
    [InlineData(-1250, 3, 0)]    // several due while closed: filled up to the default, clock stopped
    public void ShipRecovery(double clockSecondsFromNow, int lives, double secondsToNext)
    {
        SetLives(0, clockSecondsFromNow);
        Assert.Equal(lives, UserProfile.GetLives());
        Assert.InRange(UserProfile.GetTimeToNextLife().TotalSeconds, secondsToNext - 2, secondsToNext);
    }

    [Theory]
    [InlineData(false, 3, double.NaN, true, 2, 600)]   // dropping below the default starts the clock
    [InlineData(false, 2, 100, true, 1, 100)]          // a running clock is not restarted
    [InlineData(false, 0, 100, false, 0, 100)]         // none left: refused
    [InlineData(true, 0, double.NaN, true, 0, 0)]      // lives disabled: nothing spent
    public void SpendShip(bool disabled, int before, double clock, bool spent, int after, double secondsToNext)
    {
        SetLives(before, clock, disabled);
        Assert.Equal(spent, UserProfile.SpendLife());
        Assert.Equal(after, PlayerPrefs.GetInt("Lives", 0));
        Assert.InRange(UserProfile.GetTimeToNextLife().TotalSeconds, secondsToNext - 2, secondsToNext);
    }

    // ----- The week change (weeks start on Monday 00:00 local time) -----

    [Theory]
    [InlineData(false, 50, 0)]   // first start: the week is only saved
    [InlineData(true, 0, 1)]     // a saved earlier week: weekly records restart, once
    public void WeekChange(bool earlierWeekSaved, int bestAfter, int changes)
    {
        if (earlierWeekSaved)
            PlayerPrefs.SetString("WeekStart", Week(ThisMonday().AddDays(-7)));
        else
            PlayerPrefs.SetString("WeekStart", "");
        PlayerPrefs.SetInt("MaxSpeedThisWeek", 50);
        PlayerPrefs.SetInt("MaxUnsentSpeedThisWeek", 50);
        int changed = 0;
        UserProfile.WeekChangedHandler count = () => changed++;
        UserProfile.OnWeekChanged += count;
        try
        {
            Assert.Equal(bestAfter, UserProfile.MaxSpeedThisWeekDisplayValue());
            Assert.Equal(bestAfter, UserProfile.MaxUnsentSpeedThisWeekDisplayValue());
            Assert.Equal(changes, changed);
            Assert.Equal(Week(ThisMonday()), PlayerPrefs.GetString("WeekStart", ""));

            Match left = Regex.Match(UserProfile.StringToEndOfWeek(), @"^H:(\d+) M:(\d\d) s:(\d\d)$");
            Assert.True(left.Success);
            double seconds = int.Parse(left.Groups[1].Value) * 3600 + int.Parse(left.Groups[2].Value) * 60 + int.Parse(left.Groups[3].Value);
            Assert.InRange(seconds, (ThisMonday().AddDays(7) - DateTime.Now).TotalSeconds - 2, (ThisMonday().AddDays(7) - DateTime.Now).TotalSeconds + 1);
        }
        finally
        {
            UserProfile.OnWeekChanged -= count;
        }
    }
}
