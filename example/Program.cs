// The start (example host): builds the scene, loads it and runs frames; reads the player's actions
// from standard input, one a line, and prints what the screen shows.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Builds and loads the scene, runs frames until loading ends or 600 frames pass, then runs one
    /// more frame. After that, each input line is one command followed by at least one game frame.
    /// The loop ends on end of input, the quit command, or a quit request from the game.
    /// </summary>
    public static void Main()
    {
        Scene.Build();
        EngineHost.LoadScene();
        // The loading screen: at most 10 s of game time.
        for (int i = 0; i < 600 && GameController.instance.gameState == GameState.Loading && !EngineHost.QuitRequested; i++)
            Frame();
        // The first frame of the main menu: objects the loading woke (the obstacle spawner) start
        // before the player's first action, as on a device.
        Frame();
        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped without being echoed, so command
            // scripts can carry comments.
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            // Echoing each command with "> " pairs every action with the output that follows it.
            Console.WriteLine("> " + line);
            if (line == "quit")
                break;
            // Parse failures from Number or Enum.Parse, and a missing word (words[1] past the
            // end), are reported as a bad command and the loop goes on. Any other exception goes
            // to standard error, as its inner exception when there is one.
            try
            {
                Command(line);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("bad command: " + line);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[host] exception: " + (e.InnerException ?? e));
            }
        }
    }

    // One frame; a script's exception is reported (on standard error) and the game goes on.
    static void Frame()
    {
        try
        {
            EngineHost.RunFrame();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("[host] exception in a frame: " + (e.InnerException ?? e));
        }
    }

    static void Frames(int count)
    {
        // Stops early if the game asks to quit in the middle of a wait.
        for (int i = 0; i < count && !EngineHost.QuitRequested; i++)
            Frame();
    }

    static float Number(string s)
    {
        // The invariant culture makes "0.5" parse the same on every locale; "0,5" throws
        // FormatException, which is reported as a bad command.
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    static void Command(string line)
    {
        // Main has already trimmed the line and skipped empty ones, so words[0] exists. rest keeps
        // the inner spacing after the first word, which lets type send text containing spaces.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = line.Substring(words[0].Length).Trim();
        // The device's alert dialog is modal: nothing else takes input until it is answered.
        if (NativeAlert.IsShowing && Array.IndexOf(new[] { "tap", "type", "drag", "key", "slide", "scroll" }, words[0]) >= 0)
        {
            Console.WriteLine("an alert is open: answer it first");
            return;
        }
        // show, stick, wait, sleep, background, orientation and alert still run while an alert is
        // open. Every known command ends with the frame after the switch; key runs two frames, one
        // for the press and this one.
        switch (words[0])
        {
            case "show":
                Show();
                break;
            case "tap":
                Tap(rest);
                break;
            case "type":
                UIManager.instance.Type(rest);
                break;
            case "drag":
                UIManager.instance.Drag(new Vector2(Number(words[1]), Number(words[2])));
                break;
            case "key":
                // An unknown key name makes Enum.Parse throw ArgumentException, which is reported
                // as a bad command.
                EngineHost.PressKey(Enum.Parse<KeyCode>(words[1]));
                Frame();
                break;
            case "stick":
                // PadController reads the axes named LeftX, LeftY, RightX and RightY.
                EngineHost.SetAxis(words[1], Number(words[2]));
                break;
            case "slide":
                GameObject slider = Visible(words[1]);
                if (slider != null)
                    slider.GetComponent<UISlider>().Slide(Number(words[2]));
                break;
            case "scroll":
                Scene.LeaderboardList.ScrollListTo_Internal(Number(words[1]));
                break;
            case "alert":
                // Any word other than ok answers no; with no word at all, words[1] throws and the
                // line is reported as a bad command.
                if (!NativeAlert.IsShowing)
                    Console.WriteLine("no alert is open");
                else
                    NativeAlert.Answer(words[1] == "ok");
                break;
            case "wait":
                // Example: wait 0.5 runs 30 frames at 60 per second, plus the frame that follows
                // every command.
                Frames((int)Math.Round(Number(words[1]) * 60));
                break;
            case "sleep":
                // Wall-clock time with no frames running, so only code that reads the system
                // clock, such as ship recovery in UserProfile, notices it.
                Thread.Sleep((int)(Number(words[1]) * 1000));
                break;
            case "background":
                // One frame runs while paused; the frame after the switch runs resumed.
                EngineHost.SendApplicationPause(true);
                Frame();
                EngineHost.SendApplicationPause(false);
                break;
            case "orientation":
                // Turning the device swaps the screen's sides.
                ScreenOrientation orientation = Enum.Parse<ScreenOrientation>(words[1]);
                bool portrait = orientation == ScreenOrientation.Portrait || orientation == ScreenOrientation.PortraitUpsideDown;
                // Example: an 800×480 screen turned to Portrait becomes 480×800, and any landscape
                // orientation gives 800×480 whatever the previous one was.
                int small = Math.Min(Screen.width, Screen.height), large = Math.Max(Screen.width, Screen.height);
                EngineHost.SetScreen(portrait ? small : large, portrait ? large : small, Screen.dpi);
                EngineHost.SetOrientation(orientation);
                break;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                // Returning here skips the trailing frame, so an unknown command changes nothing.
                return;
        }
        Frame();
    }

    static void Tap(string path)
    {
        GameObject target = Visible(path);
        // A false result from UIManager.Tap is printed so a script can see the tap had no effect;
        // a missing or hidden target has already been reported by Visible.
        if (target != null && !UIManager.instance.Tap(target))
            Console.WriteLine("tap ignored: " + path);
    }

    // The object at the path, if it is on screen; otherwise says why not.
    static GameObject Visible(string path)
    {
        GameObject go = GameObject.Find(path);
        if (go == null)
            Console.WriteLine("not found: " + path);
        else if (!OnScreen(go))
            Console.WriteLine("not on screen: " + path);
        else
            return go;
        return null;
    }

    // Active, renderer (if any) enabled, and inside the GUI camera's view (hidden panels sit 100
    // units to the right).
    static bool OnScreen(GameObject go)
    {
        // Only the horizontal offset is tested below; y and depth are ignored, so a panel counts
        // as hidden only when it is moved sideways.
        if (!go.activeInHierarchy)
            return false;
        Renderer r = go.GetComponent<Renderer>();
        if (r != null && !r.enabled)
            return false;
        Camera cam = Scene.GuiCamera;
        float halfWidth = cam.orthographicSize * cam.aspect;
        float dx = go.transform.position.x - cam.transform.position.x;
        // Example: orthographicSize 5 and aspect 1.6 give a half width of 8, so x = 8.3 still
        // counts because of the 0.5 margin, while a panel at 100 does not.
        return Math.Abs(dx) <= halfWidth + 0.5f;
    }

    static string Path(Transform t)
    {
        // Built from the root down, for example GUICamera/MainMenu/Center/But_Play, the same form
        // that tap and slide pass to GameObject.Find.
        return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
    }

    static void Show()
    {
        // Lines follow the order of EngineHost.SceneObjects, and an object with several of the
        // components below prints one line for each.
        foreach (GameObject go in EngineHost.SceneObjects)
        {
            if (!OnScreen(go))
                continue;
            string path = Path(go.transform);
            SpriteText text = go.GetComponent<SpriteText>();
            if (text != null && !string.IsNullOrEmpty(text.Text))
            {
                // Golden means the material's name starts with GoldenFont, the name Scene gives
                // the golden font material.
                bool golden = text.renderer != null && text.renderer.sharedMaterial != null
                    && text.renderer.sharedMaterial.name.StartsWith("GoldenFont");
                // EZ GUI's colour tags colour what follows and are not drawn.
                string shown = Regex.Replace(text.Text, @"RGBA\([^)]*\) ?", "");
                // Newlines are printed as \n so each text stays on one output line.
                Console.WriteLine(path + ": " + shown.Replace("\n", "\\n") + (golden ? " (golden)" : ""));
            }
            UIButton button = go.GetComponent<UIButton>();
            // A button is listed as disabled when its control is switched off or its state is
            // DISABLED.
            if (button != null)
                Console.WriteLine("[button] " + path
                    + (button.controlIsEnabled && button.controlState != UIButton.CONTROL_STATE.DISABLED ? "" : " (disabled)"));
            UIRadioBtn radio = go.GetComponent<UIRadioBtn>();
            if (radio != null)
                Console.WriteLine("[tab] " + path + (radio.Value ? " (selected)" : ""));
            UISlider slider = go.GetComponent<UISlider>();
            if (slider != null)
                Console.WriteLine("[slider] " + path + " = " + slider.Value.ToString("0.00", CultureInfo.InvariantCulture));
            UIProgressBar bar = go.GetComponent<UIProgressBar>();
            if (bar != null)
                Console.WriteLine("[bar] " + path + " = " + bar.Value.ToString("0.00", CultureInfo.InvariantCulture));
            ProgressCircle ring = go.GetComponent<ProgressCircle>();
            if (ring != null)
                Console.WriteLine("[ring] " + path + " = " + ring.progress.ToString("0.00", CultureInfo.InvariantCulture));
            UITextField field = go.GetComponent<UITextField>();
            if (field != null)
                Console.WriteLine("[field] " + path + ": " + field.Content);
            if (go.GetComponent<LoadingCircle>() != null)
                Console.WriteLine("[loading] " + path);
        }
        // What the speaker plays.
        foreach (GameObject go in EngineHost.SceneObjects)
        {
            AudioSource audio = go.GetComponent<AudioSource>();
            // This second pass also lists sounds on off-screen objects, and it lists nothing while
            // AudioListener.pause is set.
            if (audio != null && audio.isPlaying && !AudioListener.pause)
                Console.WriteLine("[sound] " + Path(go.transform) + ": " + audio.clip.name);
        }
        Vector3 p = Scene.Ship.position;
        // Only x and y are printed; the ship's depth is left out.
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "ship: x={0:0.00} y={1:0.00}", p.x, p.y));
    }
}
