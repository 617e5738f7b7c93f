/*
 * Shows a sliding window of leaderboard rows in a scroll list, with firstDisplayed..lastDisplayed
 * holding the range of score indices currently present as list items. RefreshLeaderboard rebuilds
 * that window of up to pageSize rows, either around the player's index or from the kept start.
 * Update grows the window when the list is dragged past either end and trims hidden rows that have
 * scrolled far away. When rows are added or removed at the top, it rescales the normalized scroll
 * position so the view does not jump. Once the list has been still for downloadDelay seconds, it
 * queues shown entries with a negative playerId for download. Leaderboard and game events call
 * back into the refresh logic between Start and OnDestroy.
 */
using UnityEngine;

public class LeaderboardGUI : MonoBehaviour
{
    public GameObject leaderboardItem;

    public int pageSize = 20;
    public float downloadDelay = 0.5f;

    private UIScrollList list;    
    private Transform loading;

    /// <summary>
    /// Both stay -1 until the first non-empty refresh, and OnScoresChanged treats -1 as no window
    /// built yet.
    /// </summary>
    private int firstDisplayed = -1;
    private int lastDisplayed = -1;
    private float downloadDelayTimer = 0;

    /// <summary>
    /// The player's index from the previous OnScoresChanged call; any change from it forces
    /// recentering.
    /// </summary>
    private int myCachedIndex = -1;

    /// <summary>
    /// Starts at -1 so the first frame never counts as standing still.
    /// </summary>
    private float lastListScrollPosition = -1;

    private void Awake()
    {
        list = GetComponentInChildren<UIScrollList>();
        loading = transform.Find("Loading");
    }

    private void Start()
    {
        RefreshLeaderboard();

        Leaderboard.OnScoresChanged += OnScoresChanged;
        Leaderboard.OnMyScoreChanged += RefreshLeaderboard;

        GameController.OnGameOver += OnGameOver;
        GameController.OnGameExited += OnGameOver;
    }

    private void OnDestroy()
    {
        Leaderboard.OnScoresChanged -= OnScoresChanged;
        Leaderboard.OnMyScoreChanged -= RefreshLeaderboard;

        GameController.OnGameOver -= OnGameOver;
        GameController.OnGameExited -= OnGameOver;
    }

    public void OnGameOver()
    {
        RefreshLeaderboard();
    }

    private void Update()
    {
        LeaderboardsController leaderboards_controller = LeaderboardsController.instance;
        Leaderboard leaderboard = leaderboards_controller.Leaderboard;

        list.positionItemsImmediately = true;

        // adding items from top
        while (list.ScrollPosition < 0 && firstDisplayed > 0)
        {
            firstDisplayed--;

            Score score = leaderboard.ScoreAt(firstDisplayed, false);

            if (score != null)
            {
                float old_content_extents = list.ContentExtents;
                // ScrollPosition is normalized over content extents minus viewable height. For
                // example, extents 1000 and view 200 give a range of 800, so -0.05 is -40 units;
                // adding a 50-unit row gives 10, and 10 over the new range of 850 is about 0.012.
                float old_max_scroll_position = old_content_extents - list.viewableArea.y;

                float absolute_scroll_position = list.ScrollPosition * old_max_scroll_position;

                IUIListObject item = list.CreateItem(leaderboardItem, 0);
                LeaderboardItemGUI item_gui = item.gameObject.GetComponent<LeaderboardItemGUI>();
                item_gui.SetContents(firstDisplayed, score.name, score.score, score.platform, score.IsMe, score.goldenFont);

                float item_extents = item.TopLeftEdge.y - item.BottomRightEdge.y + list.itemSpacing;

                absolute_scroll_position += item_extents;

                float new_content_extents = list.ContentExtents;
                float new_max_scroll_position = new_content_extents - list.viewableArea.y;

                float new_scroll_position = absolute_scroll_position / new_max_scroll_position;

                list.ScrollListTo_Internal(new_scroll_position);
            }
        }

        // adding items from bottom
        while (list.ScrollPosition > 1 && lastDisplayed < leaderboard.Count - 1)
        {
            lastDisplayed++;

            Score score = leaderboard.ScoreAt(lastDisplayed, false);

            if (score != null)
            {
                IUIListObject item = list.CreateItem(leaderboardItem);
                LeaderboardItemGUI item_gui = item.gameObject.GetComponent<LeaderboardItemGUI>();
                item_gui.SetContents(lastDisplayed, score.name, score.score, score.platform, score.IsMe, score.goldenFont);
            }
        }

        list.positionItemsImmediately = true;

        // removing items from top
        if (list.ScrollPosition < 1)
        {
            IUIListObject item = list.GetItem(0);

            // Only inactive items are removed, and only while the first one sits more than half
            // the view plus five spacings above the list centre. Each removal shifts the absolute
            // position back by the row height before renormalizing.
            while (item != null && !item.gameObject.activeSelf)
            {
                if (item.transform.localPosition.y + item.transform.parent.localPosition.y >  // at least for all active ones
                    list.viewableArea.y * 0.5 + list.itemSpacing * 5)                   // considering spacing and some more items not to catch bugs
                {
                    firstDisplayed++;
                    float old_content_extents = list.ContentExtents;
                    float old_max_scroll_position = old_content_extents - list.viewableArea.y;

                    float absolute_scroll_position = list.ScrollPosition * old_max_scroll_position;

                    float item_extents = item.TopLeftEdge.y - item.BottomRightEdge.y + list.itemSpacing;

                    absolute_scroll_position -= item_extents;

                    list.RemoveItem(0, true);

                    float new_content_extents = list.ContentExtents;
                    float new_max_scroll_position = new_content_extents - list.viewableArea.y;

                    float new_scroll_position = absolute_scroll_position / new_max_scroll_position;

                    list.ScrollListTo_Internal(new_scroll_position);

                    item = list.GetItem(0);
                }
                else
                {
                    break;
                }
            }
        }

        // removing items from bottom
        if (list.ScrollPosition > 0)
        {
            IUIListObject item = list.GetItem(list.Count - 1);

            // The same trim at the bottom uses the mirrored threshold below centre; removing
            // trailing rows leaves the rows above in place, so no rescale is done.
            while (item != null && !item.gameObject.activeSelf)
            {
                if (item.transform.localPosition.y + item.transform.parent.localPosition.y <  // at least for all active ones
                    -(list.viewableArea.y * 0.5 + list.itemSpacing * 5))                        // considering spacing and some more items not to catch bugs
                {
                    lastDisplayed--;

                    list.RemoveItem(list.Count - 1, true);

                    item = list.GetItem(list.Count - 1);
                }
                else
                {
                    break;
                }
            }
        }


        // downloading callsigns on pause
        float list_pos = list.ScrollPosition;
        // The timer builds only while the scroll position is unchanged between frames. On the
        // frame it reaches downloadDelay, every row in the window is checked; after it passes the
        // delay the block is skipped until a scroll change resets it.
        if (list_pos == lastListScrollPosition)
        {
            if (downloadDelayTimer <= downloadDelay)
            {
                downloadDelayTimer += Time.deltaTime;

                if (downloadDelayTimer >= downloadDelay)
                {
                    for (int i = firstDisplayed; i <= lastDisplayed; i++)
                    {
                        Score score = leaderboard.ScoreAt(i, false);

                        if (score != null && score.playerId < 0)
                        {
                            leaderboard.QueuePositionForDownload(i);
                        }
                    }
                }
            }
        }
        else
        {
            downloadDelayTimer = 0;
        }

        lastListScrollPosition = list_pos;
    }

    public void ShowTopScores()
    {
        // Turning centering off also makes OnScoresChanged stop recentering later.
        LeaderboardsController.centeringOnMeEnabled = false;
        firstDisplayed = 0;
        // Without centering the refresh keeps firstDisplayed at 0, clamped, and then restores the
        // old scroll, so the scroll to 0 must come after it.
        RefreshLeaderboard(false);
        list.ScrollPosition = 0;
    }

    public void ShowMyScore()
    {
        LeaderboardsController.centeringOnMeEnabled = true;
        // From the top of the page, so that the refresh's scroll to the player's row stands.
        list.ScrollPosition = 0;
        RefreshLeaderboard();
    }

    public void RefreshLeaderboard()
    {
        RefreshLeaderboard(true);
    }

    public void RefreshLeaderboard(bool center_on_me)
    {
        // Saved before ClearList so the position can be restored after the rebuild.
        float last_scroll = list.ScrollPosition;
        list.ClearList(true);

        LeaderboardsController leaderboards_controller = LeaderboardsController.instance;
        Leaderboard leaderboard = leaderboards_controller.Leaderboard;

        // On an empty board the list stays cleared and firstDisplayed and lastDisplayed keep their
        // old values.
        if (leaderboard.Count == 0)
        {
            return;
        }

        if (center_on_me)
        {
            // Starts half a page above the player and stays inside the board. For example, index
            // 50, pageSize 20 and Count 100 give max(0, min(40, 80)) = 40, so rows 40..59 are
            // shown; index 5 gives 0; Count 10 also gives 0.
            firstDisplayed = Mathf.Max(0, Mathf.Min((int)(leaderboard.MyScoreIndex - pageSize * 0.5), leaderboard.Count - pageSize));
        }
        else
        {
            if (firstDisplayed < 0)
            {
                firstDisplayed = 0;
            }
            else
            {
                firstDisplayed = Mathf.Max(0, Mathf.Min(firstDisplayed, leaderboard.Count - pageSize));
            }
        }
        lastDisplayed = Mathf.Min(firstDisplayed + pageSize - 1, leaderboard.Count - 1);

        int my_displayed_index = -1;

        int my_id = UserProfile.GetPlayerId();

        for (int i = firstDisplayed; i <= lastDisplayed; i++)
        {
            Score score = leaderboard.ScoreAt(i, true);

            if (score != null)
            {
                IUIListObject item = list.CreateItem(leaderboardItem);
                LeaderboardItemGUI item_gui = item.gameObject.GetComponent<LeaderboardItemGUI>();
                item_gui.SetContents(i, score.name, score.score, score.platform, score.IsMe, score.goldenFont);

                // The player's row is found by matching playerId to the profile's id rather than
                // through IsMe.
                if (score.playerId == my_id)
                {
                    my_displayed_index = i;
                }
            }
        }

        list.ScrollPosition = last_scroll; //list.ClearList(true) sets ScrollPosition to 0
        if (center_on_me && my_displayed_index >= 0)
        {
            if (leaderboard.Count >= 7)
            {
                // Near either end of the board the target is pulled in by up to three rows. For
                // example, index 1 with firstDisplayed 0 scrolls to item 3. The bound uses the
                // whole board's count, not the window.
                my_displayed_index = Mathf.Clamp(my_displayed_index, 3, leaderboard.Count - 4);
            }

            list.ScrollToItem(my_displayed_index - firstDisplayed, 0);
        }
    }

    public void OnScoresChanged(int first_index, int last_index)
    {
        LeaderboardsController leaderboards_controller = LeaderboardsController.instance;
        Leaderboard leaderboard = leaderboards_controller.Leaderboard;

        // centering on me if I'm between passed scores:
        bool center_on_me = false;

        int my_index = leaderboard.MyScoreIndex;
        // Recentering happens when the changed range holds the player's index, or when the player
        // is last and the range ends just above them, or whenever the player's index differs from
        // the cached one.
        center_on_me = (first_index <= my_index && my_index <= last_index) ||
                       (last_index == my_index - 1 && leaderboard.Count == my_index + 1 && my_index > 0) ||   // maximum-score case: last loaded item became lesser than mine (my index is greater than last loaded)
                       !(myCachedIndex == my_index);                                                          // my score moved up (and we don't have to worry of index)

        center_on_me = center_on_me && LeaderboardsController.centeringOnMeEnabled;

        myCachedIndex = my_index;


        // Without recentering, a change wholly outside the window, such as 100..119 against rows
        // 0..19, needs no rebuild.
        if (!center_on_me && firstDisplayed != -1)
        {
            if (last_index < firstDisplayed 
                || first_index > lastDisplayed)
            {
                return; // not relevant are was displayed
            }
        }

        RefreshLeaderboard(center_on_me);
    }

    public void ShowLoading()
    {
        loading.gameObject.SetActive(true); 
    }

    public void HideLoading()
    {
        loading.gameObject.SetActive(false);
    }
}
