// The start (example host): the game's scene and prefabs, as the engine's scene file would hold them.
// Every object that the scripts look up, the components where they expect them and the public fields
// and button targets set as the scene would. Art is a blank placeholder: no textures, a mesh only
// where the code reads one; icons and frames are short texts so that `show` can print them.
using UnityEngine;

public static class Scene
{
    /// <summary>
    /// Set in BuildGui before Place runs there; Program.OnScreen measures every object against it.
    /// </summary>
    public static Camera GuiCamera;
    /// <summary>
    /// The main camera's transform; Program prints its position as the ship's.
    /// </summary>
    public static Transform Ship;
    /// <summary>
    /// Program's scroll command drives this list directly.
    /// </summary>
    public static UIScrollList LeaderboardList;

    /// <summary>
    /// Button targets used by BuildGui; the sign-in, achievements and leaderboards buttons call
    /// social, and most other buttons call gui.
    /// </summary>
    static GUIController gui;
    static SocialPlatformController social;
    /// <summary>
    /// These static initializers run before Build uses the materials. The GoldenFont name is what
    /// Program's show checks for, and coinMaterial is shared by the coin prefabs and
    /// CurveGenerator.
    /// </summary>
    static Material goldenFont = Mat("GoldenFont");
    static Material coinMaterial = Mat("Coin");

    // Builds the prefabs first (they leave the scene when registered), then the scene.
    public static void Build()
    {
        // BuildPrefabs must come before BuildGui, which hands the loadingCircle and
        // leaderboardItem it creates to the shop and the leaderboard; otherwise those fields would
        // be null.
        BuildPrefabs();
        BuildGui();
        BuildShip();
        BuildWorld();
    }

    // ---------- helpers ----------

    static Material Mat(string name)
    {
        return new Material { name = name };
    }

    static GameObject Node(Transform parent, string name, float x = 0, float y = 0)
    {
        GameObject go = new GameObject(name);
        // A null parent leaves the object at the root. The position is local, so x and y are
        // relative to the parent.
        if (parent != null) go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    static Transform Panel(Transform parent, string name, bool hidden = false)
    {
        // Hidden means only shifted to x = 100 and still active, which is off screen by
        // Program.OnScreen's test.
        return Node(parent, name, hidden ? 100 : 0).transform;
    }

    static SpriteText Text(Transform parent, string name, string text = "")
    {
        SpriteText st = Node(parent, name).AddComponent<SpriteText>();
        st.Text = text;
        return st;
    }

    // A control with its renderer and collider, tapped to call method on target.
    static T Control<T>(Transform parent, string name, MonoBehaviour target, string method) where T : AutoSpriteControlBase
    {
        GameObject go = Node(parent, name);
        go.AddComponent<MeshRenderer>();
        go.AddComponent<BoxCollider>();
        T control = go.AddComponent<T>();
        control.scriptWithMethodToInvoke = target;
        // A null method becomes an empty string, so sliders and text fields built through here
        // have no method to call.
        control.methodToInvoke = method ?? "";
        return control;
    }

    static UIButton Button(Transform parent, string name, MonoBehaviour target = null, string method = "")
    {
        return Control<UIButton>(parent, name, target, method);
    }

    static UIProgressBar Bar(Transform parent, string name)
    {
        UIProgressBar bar = Node(parent, name).AddComponent<UIProgressBar>();
        // Program.OnScreen treats a bar whose renderer is disabled as hidden.
        bar.gameObject.AddComponent<MeshRenderer>();
        return bar;
    }

    static PackedSprite Sprite(Transform parent, string name)
    {
        GameObject go = Node(parent, name);
        go.AddComponent<MeshRenderer>();
        return go.AddComponent<PackedSprite>();
    }

    static UISlider Slider(Transform parent)
    {
        // Every slider has the same name, so only its parent panel tells the sliders apart in a
        // path.
        return Control<UISlider>(parent, "Slider", null, null);
    }

    static AudioSource Sound(Transform parent, string name, float length)
    {
        AudioSource a = Node(parent, name).AddComponent<AudioSource>();
        // The clip gets the object's name, which is the name show prints for a playing sound.
        a.clip = new AudioClip(name, length);
        return a;
    }

    static Mesh MakeMesh(Vector3[] vertices, int[] triangles)
    {
        return new Mesh { vertices = vertices, triangles = triangles };
    }

    // ---------- prefabs ----------

    static GameObject leaderboardItem, loadingCircle;

    static void BuildPrefabs()
    {
        // Registered as a prefab here and also assigned to ShopController.loadingCircle in
        // BuildGui.
        loadingCircle = new GameObject("LoadingCircle");
        loadingCircle.AddComponent<MeshRenderer>();
        loadingCircle.AddComponent<LoadingCircle>();
        EngineHost.RegisterPrefab("LoadingCircle", loadingCircle);

        // A parentless frame from the same builder as the two free items in the Shop tab.
        EngineHost.RegisterPrefab("ShopFrame", MakeShopFrame(null));

        leaderboardItem = new GameObject("LeaderboardItem");
        UIListItemContainer container = leaderboardItem.AddComponent<UIListItemContainer>();
        // Row size for the leaderboard list, whose viewable height in BuildGui is sized from it.
        container.width = 8f;
        container.height = 0.4f;
        Text(leaderboardItem.transform, "Index");
        // Only the Name text gets a TextScaler; Index, Hiscore and the three fixed labels do not.
        Text(leaderboardItem.transform, "Name").gameObject.AddComponent<TextScaler>();
        Text(leaderboardItem.transform, "Hiscore");
        Text(leaderboardItem.transform, "And", "(Android)");
        Text(leaderboardItem.transform, "App", "(iOS)");
        Text(leaderboardItem.transform, "MeFrame", "(me)");
        leaderboardItem.AddComponent<LeaderboardItemGUI>();
        EngineHost.RegisterPrefab("LeaderboardItem", leaderboardItem);

        foreach (string coin in new[] { "Coin", "Coin_big", "Coin_mid" })
        {
            GameObject go = new GameObject(coin);
            // All three coin prefabs share coinMaterial and a trigger box 0.4 square and 1 deep.
            go.AddComponent<MeshRenderer>().sharedMaterial = coinMaterial;
            BoxCollider box = go.AddComponent<BoxCollider>();
            // Trigger boxes report overlaps without a physical collision response.
            box.isTrigger = true;
            box.size = new Vector3(0.4f, 0.4f, 1f);
            go.AddComponent<CoinHider>();
            EngineHost.RegisterPrefab(coin, go);
        }

        // The icons that ShopItems.xml and the special offers name.
        foreach (string icon in new[] { "Special_Ship", "Special_Coins", "Icon_Coins_S", "Icon_Coins_M",
            "Icon_Coins_L", "Icon_Coins_XL", "Icon_Ships_S", "Icon_Ships_M", "Icon_Ships_L", "Icon_RemoveShips",
            "Icon_RemoveAds", "Icon_DoubleCoins", "Icon_RemoveAdsShips", "Icon_GoldenFont", "Icon_UnlockSpeeds" })
            EngineHost.RegisterPrefab(icon, new GameObject(icon));

        BuildObstacles();
    }

    static GameObject MakeShopFrame(Transform parent)
    {
        GameObject go = Node(parent, "ShopFrame");
        Transform t = go.transform;
        ShopItem item = go.AddComponent<ShopItem>();
        // Each ShopItem field gets its own child object, so the prefab and the two free items in
        // the Shop tab have the same layout.
        item._button = Button(t, "Button");
        item._iconParent = Node(t, "IconParent").transform;
        item._name = Text(t, "Name");
        item._quantity = Text(t, "Quantity");
        item._price = Text(t, "Price");
        item._singleText = Text(t, "SingleText");
        // SingleText, BestDeal and SaleSticker start inactive, so show does not list them while
        // they stay that way.
        item._singleText.gameObject.SetActive(false);
        item._bestPriceSticker = Text(t, "BestDeal", "BEST DEAL").gameObject;
        item._bestPriceSticker.SetActive(false);
        item._saleSticker = Node(t, "SaleSticker");
        item._salesSticerText = Text(item._saleSticker.transform, "Text");
        item._saleSticker.SetActive(false);
        return go;
    }

    // Obstacles: a flat mesh of triangles (x, y) that blocks part of the tube's circle (the ship
    // stays within radius 0.95), three pickup slots in the free part, and a trigger box over the
    // whole tube section.
    static void BuildObstacles()
    {
        // The outer ring blocked, the centre free.
        Obstacle("Obstacle_Ring", 0, 360, 0.45f, new Vector2(0, 0), new Vector2(-0.15f, 0), new Vector2(0.15f, 0));
        // The upper half blocked (angles from 0 to 180 degrees, counter-clockwise from the right).
        Obstacle("Obstacle_Half", 0, 180, 0, Polar(225), Polar(270), Polar(315));
        // The upper right quarter blocked.
        Obstacle("Obstacle_Quarter", 0, 90, 0, Polar(150), Polar(225), Polar(300));
    }

    static Vector2 Polar(float degrees)
    {
        float a = degrees * Mathf.Deg2Rad;
        // Radius 0.6 keeps a slot inside the ship's 0.95 range; Polar(270) is (0, -0.6), straight
        // down.
        return new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 0.6f;
    }

    static void Obstacle(string name, float from, float to, float inner, params Vector2[] slots)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<MeshRenderer>();
        // One step per 15 degrees, and at least 2: the ring gets 24 steps, the half 12 and the
        // quarter 6.
        int steps = Mathf.Max(2, (int)((to - from) / 15));
        // Each angle step has two vertices, inner and outer, and each step between angles has two
        // triangles, 6 indices.
        var vertices = new Vector3[(steps + 1) * 2];
        var triangles = new int[steps * 6];
        for (int i = 0; i <= steps; i++)
        {
            // Example for Obstacle_Half: step 3 of 12 lies at 0 + 180 × 3 / 12 = 45 degrees.
            float a = (from + (to - from) * i / steps) * Mathf.Deg2Rad;
            var direction = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0);
            // An inner radius of 0 puts every inner vertex at the centre, making the half and
            // quarter solid wedges, while the ring's 0.45 leaves a free disc. The outer radius 1.2
            // reaches past the ship's 0.95.
            vertices[i * 2] = direction * inner;
            vertices[i * 2 + 1] = direction * 1.2f;
        }
        for (int i = 0; i < steps; i++)
        {
            // Two triangles join angle i to angle i+1; for step 0 they are 0,1,3 and 0,3,2.
            int[] quad = { i * 2, i * 2 + 1, i * 2 + 3, i * 2, i * 2 + 3, i * 2 + 2 };
            quad.CopyTo(triangles, i * 6);
        }
        go.AddComponent<MeshFilter>().mesh = MakeMesh(vertices, triangles);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        // 2.4 square covers the mesh's outer radius of 1.2 on both sides of the centre.
        box.size = new Vector3(2.4f, 2.4f, 1f);
        Obstacle o = go.AddComponent<Obstacle>();
        o.pickupSlots = new Transform[slots.Length];
        for (int i = 0; i < slots.Length; i++)
            o.pickupSlots[i] = Node(go.transform, "Slot" + i, slots[i].x, slots[i].y).transform;
        EngineHost.RegisterPrefab(name, go);
    }

    // ---------- GUI ----------

    static void BuildGui()
    {
        GameObject root = Node(null, "GUICamera");
        // OnScreen compares only x, so this depth does not affect what show lists.
        root.transform.position = new Vector3(0, 0, -50);
        Transform g = root.transform;
        // Every controller and the UIManager sit on this one root object, which is also the parent
        // of every panel.
        root.AddComponent<GameController>();
        gui = root.AddComponent<GUIController>();
        gui.goldenFontMaterial = goldenFont;
        root.AddComponent<LeaderboardsController>();
        ShopController shop = root.AddComponent<ShopController>();
        shop.loadingCircle = loadingCircle;
        social = root.AddComponent<SocialPlatformController>();
        LifeCountdown lifeCountdown = root.AddComponent<LifeCountdown>();
        root.AddComponent<UIManager>();
        GuiCamera = root.AddComponent<Camera>();
        GuiCamera.orthographic = true;
        // The view is 10 high, and its half width is 5 × aspect, so x = 100 is far outside it.
        GuiCamera.orthographicSize = 5f;

        // Loading screen, destroyed once the settings are read.
        Transform loading = Panel(g, "Shortbreak");
        Text(loading, "Text", "LOADING...");

        // Coin and ship counters above the menus.
        Transform counters = Panel(g, "Counters");
        // The node and its text share the name, so the text's path ends in
        // CoinsCounter/CoinsCounter.
        Transform coins = Node(counters, "CoinsCounter").transform;
        Text(coins, "CoinsCounter");
        // Both counters have a child named But_Add, so only the parent node tells them apart in a
        // path.
        Button(coins, "But_Add", gui, "AddCoins");
        Transform ships = Node(counters, "ShipsCounter").transform;
        Text(ships, "ShipsCounter");
        Button(ships, "But_Add", gui, "AddShips");
        // The first of three LifeCountdown texts that are collected into
        // lifeCountdown.lifecounters further down.
        SpriteText countdown1 = Text(ships, "LifeCountdown");

        // Main menu.
        Transform menu = Panel(g, "MainMenu");
        Text(menu, "ver");
        Text(menu, "settings_ver");
        Button(menu, "But_Settings", gui, "Settings");
        Transform center = Node(menu, "Center").transform;
        Text(center, "StartingSpeed");
        Button(center, "But_Slower", gui, "SetSlower");
        Button(center, "But_Faster", gui, "SetFaster").gameObject.AddComponent<Animation>();
        UIButton play = Button(center, "But_Play", gui, "Play");
        Text(play.transform, "Label", "PLAY");
        Transform lives = Node(play.transform, "Lives").transform;
        Text(lives, "LivesCounter");
        SpriteText countdown2 = Text(lives, "LifeCountdown");
        GameObject background = Node(play.transform, "Background");
        background.AddComponent<MeshFilter>();
        background.AddComponent<SpriteBackground>().parentButton = play;

        // At x = 100 relative to Center, the panel is off screen while Center stays at 0.
        Transform locked = Panel(center, "LockedPanel", true);
        Text(locked, "Locked");
        Transform goBack = Button(Node(locked, "LeftFrame").transform, "GoBack", gui, "GoBackToMaxUnlockedTreshold").transform;
        Text(goBack, "Text");
        Button(Node(locked, "RightFrame").transform, "But_UnlockAll", gui, "BuyUnlock");

        Transform board = Node(center, "Leaderboard").transform;
        // The list updates before the leaderboard's GUI: a scroll it was asked for lands first.
        LeaderboardList = Node(board, "List").AddComponent<UIScrollList>();
        LeaderboardGUI boardGui = board.gameObject.AddComponent<LeaderboardGUI>();
        boardGui.leaderboardItem = leaderboardItem;
        // Seven rows on screen.
        LeaderboardList.viewableArea = new Vector2(8f, 3.15f);
        LeaderboardList.itemSpacing = 0.05f;
        GameObject boardLoading = Node(board, "Loading");
        boardLoading.AddComponent<LoadingCircle>();
        // The board's own loading circle starts inactive, so show does not list it at first.
        boardLoading.SetActive(false);
        Transform topMe = Button(center, "But_MyAndTopScore", gui, "ToggleMyAndTopScore").transform;
        Text(topMe, "Info", "TOP");
        Transform weekly = Node(center, "WeeklyFrame").transform;
        Sprite(weekly, "Frame");
        Text(weekly, "Title", "WEEKLY TOURNAMENT");
        Text(weekly, "WeeklyTimeout");
        Text(weekly, "WeeklyBonus");
        Button(weekly, "But_Info", gui, "ShowLeaderboardInfoPanel");

        // In-game HUD.
        Transform hud = Panel(g, "HUD");
        Transform hudCenter = Node(hud, "Center").transform;
        SpriteText newSpeed = Text(hudCenter, "NewSpeedInfo");
        newSpeed.gameObject.AddComponent<Animation>();
        newSpeed.gameObject.AddComponent<EZGuiColorAnimationHelper>();
        Text(newSpeed.transform, "speed");
        Transform speedBackground = Node(Node(hudCenter, "BackgroundParent").transform, "Background").transform;
        Text(speedBackground, "SpeedCounter").gameObject.AddComponent<SpeedCounter>();
        Text(hudCenter, "FpsCounter").gameObject.AddComponent<FpsCounter>();
        Transform left = Node(hud, "Left").transform;
        // Place reads GuiCamera, which is already set above, as its render camera.
        Place(left, ScreenPlacement.ScreenAlignHorizontal.Left, ScreenPlacement.ScreenAlignVertical.Down);
        Text(left, "TheirsNickLabel").gameObject.AddComponent<TextScaler>();
        Transform down = Node(left, "Down").transform;
        Text(down, "MeNickLabel").gameObject.AddComponent<TextScaler>();
        Bar(down, "CompetitionProgressBar").width = 9f;
        left.gameObject.AddComponent<PlayerPassing>();
        Transform right = Node(hud, "Right").transform;
        Place(right, ScreenPlacement.ScreenAlignHorizontal.Right, ScreenPlacement.ScreenAlignVertical.Top);
        // The pause menu's But_Resume below calls the same Pause method.
        Button(right, "But_Pause", gui, "Pause");

        // Pause menu.
        Transform pause = Panel(g, "InGameMenu", true);
        Transform upper = Node(pause, "WindowUpper").transform;
        Button(upper, "But_Resume", gui, "Pause");
        Button(upper, "But_Quit", gui, "Quit");
        // The pause menu and the settings each have their own But_Sounds and But_Music; only the
        // panel in the path tells them apart.
        Text(Button(upper, "But_Sounds", gui, "SoundToggle").transform, "OffSign", "OFF");
        Text(Button(upper, "But_Music", gui, "MusicToggle").transform, "OffSign", "OFF");
        Slider(Node(pause, "WindowLower").transform);

        // Settings.
        Transform settings = Panel(g, "SettingsPopup", true);
        Text(Button(settings, "But_Sounds", gui, "SoundToggle").transform, "OffSign", "OFF");
        Text(Button(settings, "But_Music", gui, "MusicToggle").transform, "OffSign", "OFF");
        Slider(settings);
        // These three call the SocialPlatformController, not the GUIController.
        Button(settings, "But_SignIn", social, "SignIn");
        Button(settings, "But_Achievements", social, "ShowAchievements");
        Button(settings, "But_Leaderboards", social, "ShowLeaderboards");
        Button(settings, "But_Replays", gui, "ReplayHUB");
        Button(settings, "But_Restore", gui, "RestorePurchases");
        Button(settings, "But_Back", gui, "MainMenu");

        // Save me popup.
        Transform saveMe = Panel(g, "SaveMe", true);
        Text(saveMe, "Title", "SAVE ME?");
        Text(saveMe, "Coins");
        Transform frame = Node(saveMe, "Frame").transform;
        GameObject cake = Node(Node(frame, "ProgressCircle").transform, "VanishingCake");
        cake.AddComponent<MeshFilter>();
        cake.AddComponent<ProgressCircle>();
        // But_Repair holds both the ad label and the coins price label.
        Transform repair = Button(frame, "But_Repair", gui, "SaveMe").transform;
        Text(repair, "AdsVersion", "WATCH AD");
        Text(Node(repair, "CoinsVersion").transform, "price");
        Text(frame, "CurrentLabel");
        Text(frame, "MaxLabel");
        Bar(frame, "ProgressBar");
        Button(frame, "But_Dismiss", gui, "DismissSaveMe");

        // Summary (game over).
        Transform summary = Panel(g, "SummaryScreen", true);
        Transform window = Node(summary, "WindowUpper").transform;
        Text(Node(window, "Coins").transform, "CoinsCounter");
        Transform lower = Node(window, "LowerPart").transform;
        Text(lower, "SpeedValue");
        Text(lower, "UnlockInfo");
        Transform hiscore = Node(window, "HidePart_ifNoHiscore").transform;
        hiscore.gameObject.AddComponent<Animation>();
        Text(hiscore, "Text", "NEW HIGH SCORE! SHIPS REFILLED");
        Slider(Node(summary, "WindowLower").transform);
        // Calls the same Play method as the main menu's But_Play.
        Transform again = Button(summary, "But_PlayAgain", gui, "Play").transform;
        Transform againLives = Node(again, "Lives").transform;
        Text(againLives, "LivesCounter");
        SpriteText countdown3 = Text(againLives, "LifeCountdown");
        Button(summary, "But_Menu", gui, "MainMenu");
        Button(summary, "But_Replay", gui, "Replay");
        Sprite(summary, "ReplayButtonBackground");
        Sprite(summary, "Lives");
        // The three LifeCountdown texts: under the ship counter, the main menu's play button and
        // the summary's play-again button.
        lifeCountdown.lifecounters = new[] { countdown1, countdown2, countdown3 };

        // Shop.
        Transform shopPanel = Panel(g, "Shop", true);
        Transform radio = Node(shopPanel, "Radiobuttons").transform;
        // Each tab is a radio button that calls its panel's method; CoinsPanel starts at x = 0 and
        // the other two start hidden.
        Control<UIRadioBtn>(radio, "Coins", gui, "CoinsPanel");
        Control<UIRadioBtn>(radio, "Ships", gui, "ShipsPanel");
        Control<UIRadioBtn>(radio, "Shop", gui, "ShopPanel");
        Transform coinsTab = Panel(shopPanel, "CoinsPanel");
        Text(Button(coinsTab, "Button", gui, "FreeCoins").transform, "Text", "FREE COINS");
        Transform shipsTab = Panel(shopPanel, "ShipsPanel", true);
        Text(Button(shipsTab, "Button", gui, "FreeShips").transform, "Text", "FREE SHIPS");
        Transform shopTab = Panel(shopPanel, "ShopPanel", true);
        Text(Button(shopTab, "Button", gui, "GoldenFont").transform, "Text", "GOLDEN FONT");
        // Six Item slots per tab; only the first two in the Shop tab get a ShopItem here, and the
        // rest stay empty nodes.
        for (int i = 1; i <= 6; i++)
        {
            Node(coinsTab, "Item" + i);
            Node(shipsTab, "Item" + i);
            GameObject slot = Node(shopTab, "Item" + i);
            if (i <= 2)
            {
                // The free ships and free coins items, filled in the scene.
                ShopItem free = MakeShopFrame(slot.transform).GetComponent<ShopItem>();
                // Slot 1 holds Free Ships and slot 2 holds Free Coins.
                free.itemName = i == 1 ? "Free Ships" : "Free Coins";
                free.price = "Watch Ad";
            }
        }
        Button(shopPanel, "But_Restore", gui, "RestorePurchases");
        Button(shopPanel, "But_Back", gui, "MainMenu");

        // Nick login.
        Transform login = Panel(g, "Login", true);
        Text(login, "Title", "ENTER YOUR NICK");
        // A text field with no method to call.
        Control<UITextField>(login, "TextField", null, null);
        Button(Node(login, "Frame").transform, "But_OK", gui, "SetNick");

        // Weekly tournament info.
        Transform info = Panel(g, "LBInfoPanel", true);
        Text(Node(info, "WeeklyFrame").transform, "WeeklyTimeout");
        Transform infoFrame = Node(info, "frame").transform;
        for (int i = 1; i <= 4; i++)
            Text(infoFrame, "WeeklyBonus_0" + i);
        Button(info, "But_Back", gui, "MainMenu");

        // Last week's results.
        Transform rewards = Panel(g, "LBRewadsPanel", true);
        Text(rewards, "Title", "LAST WEEK'S TOP 10");
        for (int i = 1; i <= 10; i++)
        {
            // The "00" format gives Position_01 to Position_10.
            Transform row = Node(rewards, "Position_" + i.ToString("00")).transform;
            Text(row, "Index");
            Text(row, "Name");
            Text(row, "Score");
            Text(row, "Reward");
            // Shown by the game on the rows that it fills.
            Text(row, "And", "(Android)").gameObject.SetActive(false);
            Text(row, "App", "(iOS)").gameObject.SetActive(false);
            Text(row, "MeFrame", "(me)").gameObject.SetActive(false);
        }
        Button(rewards, "But_OK", gui, "MainMenu");

        // Special offer popup.
        Transform offer = Panel(g, "SpecialOffer", true);
        Text(offer, "PopupTitle");
        Transform glow = Node(offer, "Glow").transform;
        glow.gameObject.AddComponent<Animation>();
        Transform glowMid = Node(Node(glow, "RocketGlow").transform, "GlowMidParent").transform;
        Sprite(glowMid, "Glow1");
        Sprite(glowMid, "Glow2");
        Text(offer, "ItemGranted");
        Text(offer, "AmountGranted");
        Text(offer, "OldAmountGranted");
        Text(offer, "OldPrice");
        Node(offer, "IconParent");
        Text(Node(offer, "VioletSticker").transform, "Text1");
        // BuyButton and AdButton get no target method here.
        Text(Button(offer, "BuyButton").transform, "Price");
        Text(Button(offer, "AdButton").transform, "Text", "WATCH AD");
        Button(offer, "But_Close", gui, "MainMenu");
        // Added to the popup object itself, after all of its children exist.
        offer.gameObject.AddComponent<SpecialOfferController>();
    }

    static void Place(Transform t, ScreenPlacement.ScreenAlignHorizontal h, ScreenPlacement.ScreenAlignVertical v)
    {
        ScreenPlacement p = t.gameObject.AddComponent<ScreenPlacement>();
        p.screenAlignHorizontal = h;
        p.screenAlignVertical = v;
        p.renderCamera = GuiCamera;
    }

    // ---------- the ship (main camera) ----------

    static void BuildShip()
    {
        GameObject cam = Node(null, "Main Camera");
        // The MainCamera tag lets code reach this camera through Camera.main.
        cam.tag = "MainCamera";
        cam.transform.position = Vector3.forward;
        Ship = cam.transform;
        // A 120-degree field of view.
        cam.AddComponent<Camera>().fieldOfView = 120f;
        cam.AddComponent<AudioSource>();
        MusicPlayer music = cam.AddComponent<MusicPlayer>();
        music.menuMusic = new AudioClip("MenuMusic", 120f);
        music.ingameMusic = new AudioClip("IngameMusic", 120f);
        cam.AddComponent<Pilot>();
        cam.AddComponent<CollisionDetector>();
        // The ship's trigger box is 2 deep and an obstacle's (or a coin's) 1, so that at the top
        // speed (150 a second, 2.5 a frame) nothing passes the ship between two frames.
        BoxCollider box = cam.GetComponent<BoxCollider>();
        box.isTrigger = true;
        // At 0.1 square the ship acts as a thin probe at its x and y. An overlap window of 2 + 1 =
        // 3 along z is more than the 2.5 moved per frame.
        box.size = new Vector3(0.1f, 0.1f, 2f);
        Transform sounds = Node(cam.transform, "SoundParent").transform;
        // CollisionSoundManager sits on the parent of the five sounds below.
        sounds.gameObject.AddComponent<CollisionSoundManager>();
        // Each clip is named after its object, so show prints names such as CoinSound.
        Sound(sounds, "DeathSound", 1.5f);
        Sound(sounds, "CoinSound", 0.3f);
        Sound(sounds, "ObstacleSound", 1f);
        Sound(sounds, "ObstacleSound2", 1f);
        Sound(sounds, "MenuConfirm", 0.3f);
    }

    // ---------- tube, spawner, managers ----------

    static void BuildWorld()
    {
        GameObject tube = Node(null, "Tube");
        tube.AddComponent<MeshFilter>();
        tube.AddComponent<MeshRenderer>().sharedMaterial = Mat("Tube");
        TubeGenerator generator = tube.AddComponent<TubeGenerator>();
        // CurveGenerator shares coinMaterial with the coin prefabs.
        CurveGenerator curves = tube.AddComponent<CurveGenerator>();
        curves.obstacleMaterial = Mat("Obstacle");
        curves.obstacleOutlineMaterial = Mat("ObstacleOutline");
        curves.coinMaterial = coinMaterial;
        tube.AddComponent<SwitchShaderInRuntime>().runtimeMaterial = Mat("TubeRuntime");
        GameObject end = Node(tube.transform, "TubeEnd");
        // TubeEnd is given the TubeGenerator it follows directly, not found by search.
        end.AddComponent<PositionAtEndOfTube>().tube = generator;
        end.AddComponent<CrossHair>();

        Node(null, "ObstacleSpawner").AddComponent<ObstacleSpawner>();

        // DebugItems.AddMe finds this object by the name DebugItems.
        DebugItems debug = Node(null, "DebugItems").AddComponent<DebugItems>();
        debug.useDownloadedFiles = true;
        debug.ignoreZeroLives = false;

        GameObject managers = Node(null, "Managers");
        // The four XML files the download manager handles, including ShopItems.xml, whose icons
        // BuildPrefabs registers.
        managers.AddComponent<DownloadManager>().files =
            new[] { "Settings.xml", "ShopItems.xml", "CurveDefinitions.xml", "PatternDefinitions.xml" };
        managers.AddComponent<AdSettings>();
        managers.AddComponent<ScreenOrientationChecker>();
        managers.AddComponent<AdMobBannerController>();
        managers.AddComponent<AdMobInterstitialController>();
        managers.AddComponent<SpecialOffersManager>();
        managers.AddComponent<ColliderStats>();
        managers.AddComponent<ReplayController>();
    }
}
