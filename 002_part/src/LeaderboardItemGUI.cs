/*
 * Fills one leaderboard row. Awake looks up child objects by name, and SetContents then sets the
 * platform icon, the score, the name, a one-based rank, the highlight frame for the player's own
 * row, and optionally the golden font. SetGoldenFont only applies the golden style; passing false
 * leaves the labels unchanged.
 */
using UnityEngine;

public class LeaderboardItemGUI : MonoBehaviour
{
    private Transform iconAndroid;
    private Transform iconApple;
    private SpriteText labelScore;
    private SpriteText labelName;
    private SpriteText labelPosition;

    private Transform meFrame;

    private void Awake()
    {
        iconAndroid = transform.Find("And");
        iconApple = transform.Find("App");
        labelScore = transform.Find("Hiscore").GetComponent<SpriteText>();
        labelName = transform.Find("Name").GetComponent<SpriteText>();
        labelPosition = transform.Find("Index").GetComponent<SpriteText>();

        meFrame = transform.Find("MeFrame");
    }

    public void SetContents(int position, string name, int score, Leaderboard.Platform platform, bool myself, bool golden_font)
    {
        // The player's own row shows the platform this game runs on, whatever the entry reports.
        if (myself)
        {
            iconApple.gameObject.SetActive(UserProfile.GetPlatform() == Leaderboard.Platform.IOS);
            iconAndroid.gameObject.SetActive(UserProfile.GetPlatform() == Leaderboard.Platform.Android);
        }
        else
        {
            iconAndroid.gameObject.SetActive(platform == Leaderboard.Platform.Android);
            iconApple.gameObject.SetActive(platform == Leaderboard.Platform.IOS);
        }

        labelScore.Text = string.Format("{0}", score);
        labelName.Text = name;
        // Positions are zero-based indices, so index 0 is shown as rank 1.
        labelPosition.Text = string.Format("{0}", position + 1);
        meFrame.gameObject.SetActive(myself);

        // in case when my score is not returned with others, but I bought golden font
        if (myself && UserProfile.GetGoldenFontBought())
        {
            golden_font = true;
        }
        
        SetGoldenFont(golden_font);
    }

    public void SetGoldenFont(bool golden_font)
    {
        // Each of the three labels is styled through the shared GUIController instance.
        if (golden_font)
        {
            // border for golden
            GUIController.Instance().GoldenFont(labelPosition);
            GUIController.Instance().GoldenFont(labelName);
            GUIController.Instance().GoldenFont(labelScore);
        }
    }
}
