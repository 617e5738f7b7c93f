/*
 * Holds one leaderboard row: a player id, name, score, golden-font flag and platform. It is built
 * either from a downloaded JSON row or from plain values.
 */
using UnityEngine;

/// <summary>
/// Just an ordinary score object
/// </summary>
public class Score
{
    /// <summary>
    /// -2 marks a placeholder row; Leaderboard treats any negative id as not yet downloaded.
    /// </summary>
    public int playerId = -2;
    public string name;
    public int score;
    public bool goldenFont;
    public Leaderboard.Platform platform = Leaderboard.Platform.IOS;

    public Score(JSONObject json)
    {
        playerId = int.Parse(json["player_id"].str);
        name = json["player_name"].str;
        score = int.Parse(json["player_score"].str);
        UserFlags f = new UserFlags();

        // add_data is optional; without it the flags keep their UserFlags defaults.
        JSONObject flags = json["add_data"];

        if (flags != null)
        {
            string flags_str = flags.str;
            if (flags_str != null) {
                f = LeaderboardsController.DecodeFlags(flags_str);
            }
        }

        goldenFont = f.goldenFont;
        platform = f.platform;
    }

    public Score(int player_id, string player_name, int player_score)
    {
        playerId = player_id;
        name = player_name;
        score = player_score;
    }

    public bool IsMe
    {
        get
        {
            // An id of 0 never counts as the player, even when UserProfile reports 0.
            return playerId != 0 && playerId == UserProfile.GetPlayerId();
        }
    }
}
