using UnityEngine;

[RequireComponent(typeof(SpriteText))]
public class FpsCounter : MonoBehaviour
{
    public float updateInterval = 0.5F;
    private float accum;  // FPS accumulated over the interval
    private int frames;   // Frames drawn over the interval
    private float timeleft;// Left time for current interval

    private SpriteText st;


    void Awake()
    {
        DebugItems.AddMe(gameObject);
    }

    void Start()
    {
        st = GetComponent<SpriteText>();
        timeleft = updateInterval;
    }

    void Update()
    {
        timeleft -= Time.deltaTime;
        // Summing per-frame rates weighted by timeScale gives an average of instantaneous fps, not
        // frames over elapsed time.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        // Interval ended - update GUI text and start new interval
        if (timeleft <= 0.0)
        {
            // display two fractional digits (f2 format)
            float fps = accum / frames;
            // Under 10 fps is red, 10 to 30 yellow, 30 and above green.
            if (fps < 10)
                st.color = Color.red;
            else
                if (fps < 30)
                    st.color = Color.yellow;
                else
                    st.color = Color.green;
            string format = System.String.Format("{0:F2} FPS", fps);
            st.Text = format;
            // Leftover overshoot is discarded, so intervals can run slightly longer than
            // updateInterval.
            timeleft = updateInterval;
            accum = 0.0F;
            frames = 0;
        }
    }
}
