/*
 * Keeps a local copy of a remote leaderboard as a list indexed by rank, with the player's own row
 * held inside it. Slots not yet downloaded hold the shared emptyScore placeholder, and ScoreAt or
 * QueuePositionForDownload record such positions so they can be fetched. AddScores then writes
 * each downloaded row into its slot. The player's row has two indexes: myLocalPosition, where it
 * sits in the list, and myRemotePosition, the rank the server gave it. Where they differ,
 * AddScores shifts other rows by one. RepositionMyScoreFrom moves the player's row by comparing
 * scores, and OnScoresChanged reports each changed index range.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Class stores remote scores, can add new ones and proper marks local score
/// </summary>
public class Leaderboard
{
    public enum Platform
    {
        Windows,
        Mac,
        IOS,
        Android
    }

    // note that leaderboard doesn't notify new my score if my score is falling back
    public delegate void LeaderboardScoresChangedHandler(int first_index, int last_index);
    public delegate void LeaderboardMyScoreChangedHandler();

    /// <summary>
    /// The two indexes are not always in ascending order: the upward move in RepositionMyScoreFrom
    /// passes them as new, old.
    /// </summary>
    public static event LeaderboardScoresChangedHandler OnScoresChanged;
    public static event LeaderboardMyScoreChangedHandler OnMyScoreChanged;

    /// <summary>
    /// Every padded slot refers to this one object. A negative playerId is how the code recognises
    /// a slot that is not yet downloaded.
    /// </summary>
    public static Score emptyScore = new Score(-2, "Downloading...", 0);

    /// <summary>
    /// Total size reported by the server. Until SetRemoteLeaderboardsSize is called it is 0, and
    /// QueuePositionForDownload ignores every position.
    /// </summary>
    private int remoteLeaderboardsSize = 0;
    private ArrayList scores = new ArrayList();
    /// <summary>
    /// -1 in both fields means the player's row is not in the list.
    /// </summary>
    private int myRemotePosition = -1;
    private int myLocalPosition = -1;
    /// <summary>
    /// Boxed ints. Contains and Remove compare them by value, so a position matches whichever boxed
    /// copy is used.
    /// </summary>
    public ArrayList positionsQueuedForDownload = new ArrayList();

    /// <summary>
    /// Subscribes to static events for download failures, golden-font purchases and new highscores;
    /// these drive CheckMyScore and the golden-font update.
    /// </summary>
    public Leaderboard()
    {
        LeaderboardsController.OnScoreDownloadFailed += OnScoreDownloadFailed;
        ShopController.OnGoldenFontBought += OnGoldenFontBought;
        UserProfile.OnHighscoreReached += OnHighscoreReached;
    }

    /// <summary>
    /// After clearing, the player's row is the only entry, at index 0.
    /// </summary>
    public void ClearScores()
    {
        scores.Clear();
        myLocalPosition = -1;
        myRemotePosition = -1;

        AddMyScore();
    }

    /// <summary>
    /// Reads the rows under the data key, each carrying a position field. With overwrite_old false,
    /// rows replace only placeholders and keep already loaded rows. look_for_my_score asks for the
    /// player's row to be added when the batch lacks it.
    /// </summary>
    public void AddScores(JSONObject json_data, bool overwrite_old=true, bool look_for_my_score=false)
    {
        int min_pos = int.MaxValue;
        int max_pos = int.MinValue;
        int max_score = int.MinValue;
        int min_score = int.MaxValue;
        int my_id = UserProfile.GetPlayerId();
        bool my_score_found = false;
        bool my_score_updated = false;

        JSONObject data = json_data["data"];

        if(LeaderboardsController.LEADERBOARD_DEBUG)
            Debug.Log("Parsing " + data.list.Count + " downloaded scores");
        foreach (JSONObject jobj in data.list)
        {
            Score score = new Score(jobj);
            int position = int.Parse(jobj["position"].str);

            positionsQueuedForDownload.Remove(position);
            // Padding with placeholders up to this position guarantees the slot exists, so the
            // Insert below can only append at the end.
            ExpandTo(position + 1);

            if (score.playerId != my_id)
            {
                int local_position = position;
                // While the player's row sits above its server rank, rows from there down to that
                // rank shift down one place. E.g. with myLocalPosition 7 and myRemotePosition 10,
                // the server's row 8 is stored at index 9.
                if (myLocalPosition != -1 && position >= myLocalPosition && position < myRemotePosition)
                {
                    local_position++;
                }
                // While it sits below its server rank (after equal scores), they shift up one place.
                else if (myLocalPosition != -1 && position > myRemotePosition && position <= myLocalPosition)
                {
                    local_position--;
                }

                if (local_position < scores.Count)
                {
                    Score oldScore = (Score)scores[local_position];

                    // (-2) is downland status
                    // When urgently filling the top, overwrite (-2) scores
                    if (overwrite_old || oldScore.playerId < 0)
                        scores[local_position] = score;

                    // it may have happened that there was my score on my position

                    if (local_position == myLocalPosition && scores[local_position] == score)
                    {
                        // A server row landing on the slot that held the player's row pushes that
                        // row out, so both positions reset to "not placed" and it is added again.
                        myLocalPosition = -1;
                        myRemotePosition = -1;
                        my_score_updated = true;
                    }
                }
                else
                {
                    scores.Insert(local_position, score);
                }
            }
            else
            {
                // own score, skip
                my_score_found = true;

                // Only a better (smaller) rank than the one already held moves the row, so a
                // later, worse report of the player's own position is ignored.
                if (position < myRemotePosition || myRemotePosition == -1)
                {
                    myRemotePosition = position;

                    if (myLocalPosition == -1 || myLocalPosition > myRemotePosition)
                    {
                        // The row moves up to its server rank, out of its old slot (the rows between
                        // move down one place), or over that slot if it has none.
                        scores.RemoveAt(myLocalPosition != -1 ? myLocalPosition : Mathf.Min(scores.Count - 1, position));
                        myLocalPosition = Mathf.Min(scores.Count, position);
                        scores.Insert(myLocalPosition, score);
                    }
                }
            }


            // The bounds cover every row in the batch, the player's included, and feed the range
            // check and the start index below.
            min_pos = Mathf.Min(min_pos, position);
            max_pos = Mathf.Max(max_pos, position);
            max_score = Mathf.Max(max_score, score.score);
            min_score = Mathf.Min(min_score, score.score);
        }

        // The search starts at the midpoint of the batch; e.g. positions 20 to 39 start it at 29.
        if (my_score_updated || (look_for_my_score && !my_score_found))
        {
            AddMyScore();
            RepositionMyScoreFrom((min_pos + max_pos) / 2);
        }

        // Only when the batch spans fewer than twice scoreSegmentLength positions is the player's
        // row checked and repositioned, and OnScoresChanged raised for the batch.
        if (max_pos - min_pos < LeaderboardsController.instance.scoreSegmentLength*2)
        {
            // check my own score
            CheckMyScore();

            // reposition own score
            int myScoreDisplayValue = UserProfile.MaxSpeedThisWeekDisplayValue();
            // When the player's weekly best lies within the batch's score range, the search starts
            // at the batch midpoint; otherwise it starts from the row's current slot.
            if(max_score >= myScoreDisplayValue && min_score <= myScoreDisplayValue)
            {
                RepositionMyScoreFrom((min_pos + max_pos) / 2);
            }
            else
            {
                RepositionMyScore();
            }

            if (OnScoresChanged != null)
                OnScoresChanged(min_pos, max_pos);
        }
    }

    /// <summary>
    /// Syncs the player's row with UserProfile. The score is raised, never lowered, to the weekly
    /// best, which is also submitted. The golden-font flag is set and submitted once bought. One
    /// OnScoresChanged covers both changes.
    /// </summary>
    private void CheckMyScore()
    {
        if (myLocalPosition < 0) 
            AddMyScore();
        
        Score my_score = (Score)scores[myLocalPosition];
        if (my_score != null)
        {
            int currentHighscore = UserProfile.MaxSpeedThisWeekDisplayValue();
            bool somethingChanged = false;
            if (my_score.score < currentHighscore)
            {
                my_score.score = currentHighscore;

                LeaderboardsController.instance.SubmitScore(currentHighscore);

                somethingChanged = true;

                RepositionMyScore();
            }

            if (!my_score.goldenFont && UserProfile.GetGoldenFontBought())
            {
                my_score.goldenFont = true;
                LeaderboardsController.instance.SubmitUserFlags();
                somethingChanged = true;
            }

            if(somethingChanged && OnScoresChanged != null)
                OnScoresChanged(myLocalPosition, myLocalPosition);
        }
    }

    /// <summary>
    /// Does nothing while the row is placed. Otherwise it appends a new row and sets both indexes
    /// to the last slot, and RepositionMyScore then moves it up past lower scores. Until AddScores
    /// finds the real rank, the remote index is only this local guess.
    /// </summary>
    public void AddMyScore()
    {
        if (myLocalPosition == -1)
        {
            int my_id = UserProfile.GetPlayerId();
            Score my_score = new Score(my_id, UserProfile.GetNick(), UserProfile.MaxSpeedThisWeekDisplayValue());

            scores.Add(my_score);

            myLocalPosition = scores.Count - 1;
            myRemotePosition = myLocalPosition;

            if (OnScoresChanged != null)
                OnScoresChanged(myLocalPosition, myLocalPosition);

            RepositionMyScore();
        }
    }

    private void RepositionMyScore()
    {
        RepositionMyScoreFrom(myLocalPosition);
    }

    /// <summary>
    /// Works in two passes around start_index. Going up, it finds the highest slot whose row is the
    /// player's own or scores lower, stopping at a placeholder or at an equal or higher score, so
    /// ties stay above. E.g. with 90, 80, 50 and the player's 70 at index 3, index 2 qualifies, 80
    /// stops the pass, and the row moves to index 2. Going down, it finds the last slot still
    /// scoring at least as much and places the row right after it.
    /// </summary>
    private void RepositionMyScoreFrom(int start_index)
    {
        if (myLocalPosition < 0)
        {
            // no real my score...
            return;
        }

        // Clamping keeps the indexes inside the list when it has shrunk since they were set.
        myLocalPosition = Mathf.Clamp(myLocalPosition, 0, scores.Count - 1);
        Score my_score = (Score)scores[myLocalPosition];
        int my_score_val = my_score.score;

        start_index = Mathf.Clamp(start_index, 0, scores.Count - 1);

        int new_position = myLocalPosition;

        // check up the ladder
        for (int i = start_index; i >= 0; --i)
        {
            Score testing_score = (Score)scores[i];

            if (testing_score.playerId < 0)
            {
                // a fake score, yet to be downloaded from the server

                break;
            }

            // skip emptyScores
            if (testing_score.playerId >= 0)
            {

                if (testing_score.score < my_score_val || testing_score.IsMe)
                {
                    // in case i am already on that position, mark it as me
                    new_position = i;
                }
                else
                {
                    // no need to check further
                    break;
                }
            }
        }

        Score new_score_above = new_position > 0 ? (Score)scores[new_position - 1] : null;

        // Moves the row when the search landed above it, or when it landed below it while the row
        // just above the target scores at least as much as the player.
        if (new_position < myLocalPosition || (new_position != myLocalPosition && new_score_above != null && new_score_above.playerId >= 0 && new_score_above.score >= my_score_val))
        {
            scores.RemoveAt(myLocalPosition);
            // Removing the row first shifts every later index up by one, so a target below it
            // drops by one.
            if (myLocalPosition < new_position)
                new_position--;

            scores.Insert(new_position, my_score);
            int old_position = myLocalPosition;
            myLocalPosition = new_position;
            if (OnScoresChanged != null)
                OnScoresChanged(new_position, old_position);
        }

        start_index = Mathf.Clamp(start_index, 0, scores.Count - 1);

        new_position = myLocalPosition;

        // check down the ladder
        for (int i = start_index; i < scores.Count; i++)
        {
            Score testing_score = (Score)scores[i];

            if (testing_score.playerId < 0)
            {
                // fake score, yet to be downloaded from the server
                break;
            }

            // skip emptyScores
            if (testing_score.playerId >= 0)
            {
                if (testing_score.score >= my_score_val)
                {
                    new_position = i;
                }
                else
                {
                    // no need to check further
                    break;
                }
            }
        }

        // E.g. the player's 60 at index 0, with 80, 70 and 50 below, and start 0: the pass stops
        // at 50 with new_position 2. After removing index 0 this becomes 1, and the row is
        // inserted at 2, giving 80, 70, 60, 50.
        Score new_score_below = new_position < scores.Count - 1 ? (Score)scores[new_position + 1] : null;

        if (new_position > myLocalPosition || (new_position != myLocalPosition && new_score_below != null && new_score_below.playerId >= 0 && new_score_below.score < my_score_val))
        {
            scores.RemoveAt(myLocalPosition);

            int old_position = myLocalPosition;

            if (myLocalPosition < new_position + 1)
                new_position--;

            myLocalPosition = Mathf.Min(new_position + 1, scores.Count);

            scores.Insert(myLocalPosition, my_score);

            // The remote position stays the server rank: AddScores shifts the rows between the two.
            if (OnScoresChanged != null)
                OnScoresChanged(old_position, myLocalPosition);
        }
    }

    /// <summary>
    /// Raised by UserProfile. OnMyScoreChanged listeners run after the row is updated.
    /// </summary>
    private void OnHighscoreReached()
    {
        CheckMyScore();
        if (OnMyScoreChanged != null)
            OnMyScoreChanged();
    }

    /// <summary>
    /// Does nothing when the player's row is not placed.
    /// </summary>
    private void OnGoldenFontBought()
    {
        if (myLocalPosition >= 0)
        {
            Score my_score = (Score)scores[myLocalPosition];
            my_score.goldenFont = true;

            if (OnScoresChanged != null)
                OnScoresChanged(myLocalPosition, myLocalPosition);
        }
    }

    /// <summary>
    /// Ignores duplicates and positions beyond the server's size.
    /// </summary>
    public void QueuePositionForDownload(int position)
    {
        if (position >= remoteLeaderboardsSize)
            return;

        if (!positionsQueuedForDownload.Contains(position))
        {
            positionsQueuedForDownload.Add(position);
        }
    }

    public void ClearDownloadQueue()
    {
        positionsQueuedForDownload.Clear();
    }

    public int MyScoreIndex
    {
        get { return myLocalPosition; }
    }

    /// <summary>
    /// Counts from the end past rows scoring strictly less; placeholders score 0 and so count as
    /// lower. E.g. 90, 70, 50, 50 with a score of 60 gives 2, the slot right after 70.
    /// </summary>
    public int PositionForMyScore(int score)
    {
        int position = scores.Count;

        for (int i = scores.Count - 1; i >= 0; --i)
        {
            Score testing_score = (Score)scores[i];

            if (testing_score.score < score)
                position--;
            else
                break;
        }

        return position;
    }

    // This actually erases any current local scores
    public void SetRemoteLeaderboardsSize(int size)
    {
        remoteLeaderboardsSize = size;

        if (size > scores.Count)
            ExpandTo(size);
        else if (size < scores.Count)
            ShrinkTo(size);
    }

    /// <summary>
    /// Pads with the shared placeholder; a count not above the current size changes nothing.
    /// </summary>
    public void ExpandTo(int count)
    {
        if (count <= scores.Count)
            return;

        while (scores.Count < count)
            scores.Add(emptyScore);

        // check if the last record, caused by expanding, belongs to me, in a case of non-query-able top 10, it must be updated
        if (myLocalPosition >= 0)
        {
            Score lastScore = (Score)scores[myLocalPosition];
            // A player row still at score 0 is turned back into a placeholder and re-added at the
            // end, where AddMyScore moves it up.
            if (lastScore.score == 0 && myLocalPosition < count)
            {
                scores[myLocalPosition] = emptyScore;
                myLocalPosition = -1;
                myRemotePosition = -1;

                AddMyScore();
            }
        }
    }

    private void ShrinkTo(int count)
    {
        if (count >= scores.Count)
            return;

        count = Mathf.Max(0, count);
        scores.RemoveRange(count, scores.Count - count);
        // If the player's row was cut off, it is added again at the new end and moved up.
        if (myLocalPosition >= count)
        {
            myLocalPosition = -1;
            myRemotePosition = -1;

            AddMyScore();
        }
    }

    /// <summary>
    /// Even without a download, the list ends up holding the player's row with the current weekly
    /// best.
    /// </summary>
    public void OnScoreDownloadFailed()
    {
        if (scores.Count == 0)
            AddMyScore();

        CheckMyScore();
    }

    /// <summary>
    /// Returns the list itself, so the caller's changes apply to this leaderboard.
    /// </summary>
    public ArrayList GetScores()
    {
        return scores;
    }

    /// <summary>
    /// Returns null for an index outside the list. With queue_download, such indexes and
    /// placeholder slots are queued, as long as they are within the remote size.
    /// </summary>
    public Score ScoreAt(int i, bool queue_download = false)
    {
        Score score = null;

        if (0 <= i && i < scores.Count)
            score = (Score)scores[i];

        if (queue_download)
        {
            if (score == null || score.playerId < 0)
            {
                // list not expanded enough, download later on
                QueuePositionForDownload(i);
            }
        }

        return score;
    }

    public Score this[int i]
    {
        get { return ScoreAt(i, false); }
    }

    public int Count
    {
        get
        {
            return scores.Count;
        }
    }
}
