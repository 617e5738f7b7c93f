// Stand-in for the game's leaderboard server: the calls that LeaderboardsController.cs sends, over
// players and their best score of each week, held in memory while the program runs. A week ends on
// Monday 00:00 local time. Signatures ("hash") are not checked: the game's signing key is a placeholder.
using System.Text.Json.Nodes;

class LeaderboardService
{
    class Player
    {
        public int id;
        public string name;
        public string addData;
    }

    private readonly Dictionary<int, Player> players = new Dictionary<int, Player>();
    // week start -> player id -> the player's best score that week
    private readonly Dictionary<DateTime, Dictionary<int, int>> bests = new Dictionary<DateTime, Dictionary<int, int>>();
    private int nextId = 1;

    // Answers one POSTed package: {"player_id":..,"apk":..,"data":{..},"hash":..,"call":..}
    public string Handle(string body)
    {
        lock (this)
        {
            JsonNode package = JsonNode.Parse(body);
            string call = (string)package["call"];
            JsonNode data = package["data"];
            int playerId = Number(package["player_id"]);
            DateTime week = WeekStart(DateTime.Now);
            List<KeyValuePair<int, int>> ranking = Ranking(week);
            Player player;
            players.TryGetValue(playerId, out player);

            switch (call)
            {
                case "newUser":
                    player = new Player { id = nextId++, name = (string)data["player_name"], addData = (string)data["add_data"] ?? "" };
                    players[player.id] = player;
                    return Answer(ranking.Count, new JsonObject { ["player_id"] = player.id.ToString() });

                case "newScore":
                    if (player == null) break;
                    Dictionary<int, int> weekBests = WeekBests(week);
                    int score = Number(data["player_score"]);
                    if (!weekBests.ContainsKey(player.id) || weekBests[player.id] < score)
                        weekBests[player.id] = score;
                    return Answer(Ranking(week).Count, new JsonObject());

                case "setAddData":
                    if (player == null) break;
                    player.addData = (string)data["add_data"];
                    return Answer(ranking.Count, new JsonObject());

                case "getTopScore":
                    {
                        int limit = Number(data["limit"]);
                        return Answer(ranking.Count, Rows(ranking, Number(data["page"]) * limit, limit));
                    }

                case "getUserScore":
                    {
                        // rows around the place that player_score takes: after every higher score
                        int limit = Number(data["limit"]);
                        int place = ranking.Count(r => r.Value > Number(data["player_score"]));
                        return Answer(ranking.Count, Rows(ranking, Math.Max(0, place - limit / 2), limit));
                    }

                case "getScoresToPass":
                    return Answer(ranking.Count, Rows(ranking, 0, Number(data["limit"])));

                case "getTop10":
                    // the tournament results: the top ten of the week that ended last
                    return Answer(ranking.Count, Rows(Ranking(week.AddDays(-7)), 0, 10));

                case "endWeek":
                    // Test-only, the game never calls it: ends the week now, so this week's bests
                    // become last week's (the tournament results).
                    bests[week.AddDays(-7)] = WeekBests(week);
                    bests.Remove(week);
                    return Answer(0, new JsonObject());
            }
            return "{\"ok\":0}";
        }
    }

    private static DateTime WeekStart(DateTime time)
    {
        return time.Date.AddDays(-(((int)time.DayOfWeek + 6) % 7));
    }

    private Dictionary<int, int> WeekBests(DateTime week)
    {
        if (!bests.ContainsKey(week))
            bests[week] = new Dictionary<int, int>();
        return bests[week];
    }

    // player id -> score, best first; equal scores by player id
    private List<KeyValuePair<int, int>> Ranking(DateTime week)
    {
        return WeekBests(week).OrderByDescending(r => r.Value).ThenBy(r => r.Key).ToList();
    }

    private JsonArray Rows(List<KeyValuePair<int, int>> ranking, int first, int count)
    {
        JsonArray rows = new JsonArray();
        for (int position = first; position < ranking.Count && position < first + count; position++)
        {
            Player player = players[ranking[position].Key];
            rows.Add(new JsonObject
            {
                ["player_id"] = player.id.ToString(),
                ["player_name"] = player.name,
                ["player_score"] = ranking[position].Value.ToString(),
                ["position"] = position.ToString(),
                ["add_data"] = player.addData
            });
        }
        return rows;
    }

    private static string Answer(int count, JsonNode data)
    {
        return new JsonObject { ["ok"] = 1, ["count"] = count, ["data"] = data }.ToJsonString();
    }

    private static int Number(JsonNode node)
    {
        return node == null ? 0 : (int)node.GetValue<double>();
    }
}
