using System;
using System.Globalization;

using UnityEngine;

public class AdMobBanner : MonoBehaviour {

    /// <summary>
    /// These strings are passed to the Java side as they are, so their text must match what the
    /// plugin expects.
    /// </summary>
    public const string LANDSCAPE_BANNER = "AD_BANNER_LANDSCAPE";
    public const string PORTRAIT_BANNER = "AD_BANNER_PORTRAIT";
    public const string FULL_BANNER = "AD_BANNER_FULL";
    public const string RECTANGLE_BANNER = "AD_BANNER_RECTANGLE";
    public const string LEADERBOARD_BANNER = "AD_BANNER_LEADERBOARD";
    public const string SKYSCRAPER_BANNER = "AD_BANNER_SKYSCRAPER";

    public delegate void OnDidRecieveAd(float width, float height);
    public delegate void OnDidFailToDidRecieveAd(string error);
    public delegate void OnWillPresentScreen();
    public delegate void OnWillDismissScreen();
    public delegate void OnDidDismissScreen();
    public delegate void OnWillLeaveApplication();

    public static event OnDidRecieveAd DidRecieveAd;
    public static event OnDidFailToDidRecieveAd DidFailToRecieveAd;
    public static event OnWillPresentScreen WillPresentScreen;
    public static event OnWillDismissScreen WillDismissScreen;
    public static event OnDidDismissScreen DidDismissScreen;
    public static event OnWillLeaveApplication WillLeaveApplication;

    static bool initialized = false;

    private static AdMobBanner m_instance;

    static AndroidJavaClass class_UnityPlayer;

    
    //Reference to our AdMobBanner class
    static IntPtr class_AdMobBanner = IntPtr.Zero;

    //Method id used to register our callback object
    static IntPtr _ANDRDAdMobSetBannerCallback = IntPtr.Zero;

    //Method ids of the static Java methods
    static IntPtr _ANDRDAdMobConfigureBanner = IntPtr.Zero;
    static IntPtr _ANDRDAdMobRequestBanner = IntPtr.Zero;
    static IntPtr _ANDRDAdMobHideBanner = IntPtr.Zero;
    static IntPtr _ANDRDAdMobShowBanner = IntPtr.Zero;


    public void Awake()
    {
        // The plugin sends callbacks to a GameObject by name, and ConfigureBanner registers
        // "AdMobBanner", so renaming this object or that string stops every callback from
        // arriving.
        gameObject.name = "AdMobBanner";
        // Keeps the callback target alive across scene loads so events still arrive after a level
        // change.
        DontDestroyOnLoad(gameObject.transform.gameObject);
    }

    /// <summary>
    /// Returns early in the Windows and Mac editors, where there is no Java class to find; other
    /// non-Android platforms still go on to the JNI lookup.
    /// </summary>
    static void instance() {
        if (Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.OSXEditor) {
            return;
        }
        ConfigureAndroid();
        // Reuses an AdMobBanner already in the scene before creating one, so only one object
        // receives the callbacks.
        if (m_instance == null) {
            m_instance = FindObjectOfType(typeof(AdMobBanner)) as AdMobBanner;
            if (m_instance == null) {
                m_instance = new GameObject("AdMobBanner").AddComponent<AdMobBanner>();
            }
        }
    }

    static void ConfigureAndroid() {

        Debug.Log("Configure android");
        //obtain reference to our AdMobBanner class	

        IntPtr class_Local = AndroidJNI.FindClass("com/pritenia/androidadmob/AdMobBanner");
        Debug.Log("AdMobBanner JNI class found?: " + (class_Local != IntPtr.Zero));

        // If the class is not found, every handle stays IntPtr.Zero and later calls go to JNI with
        // null ids.
        if (class_Local != IntPtr.Zero) {
            // note, keeping the local reference here can cause errors in Unity.
            // need to keep a global ref instead.
            // The global reference of an earlier configure is released before it is replaced.
            if (class_AdMobBanner != IntPtr.Zero) {
                AndroidJNI.DeleteGlobalRef(class_AdMobBanner);
            }
            class_AdMobBanner = AndroidJNI.NewGlobalRef(class_Local);
            // The local reference is dropped once the global one exists.
            AndroidJNI.DeleteLocalRef(class_Local);

            //obtain method id for our static callback method
            Debug.Log("Searching for _ANDRDAdMobSetBannerCallback");
            // These JNI signatures must match the Java methods exactly: one String for the
            // callback, show, hide and request, and two Strings plus four floats for configure.
            _ANDRDAdMobSetBannerCallback = AndroidJNI.GetStaticMethodID(class_AdMobBanner, "_ANDRDAdMobSetBannerCallback", "(Ljava/lang/String;)V");
            Debug.Log("_ANDRDAdMobSetBannerCallback found? " + (_ANDRDAdMobSetBannerCallback == IntPtr.Zero ? "NOPE, but I'll keep trying " : "YUP...onward!"));

            //obtain method ids for Java static methods we will call to initialize an ad and to show our ad
            Debug.Log("Searching for _ANDRDAdMobConfigureBanner");
            _ANDRDAdMobConfigureBanner = AndroidJNI.GetStaticMethodID(class_AdMobBanner, "_ANDRDAdMobConfigureBanner", "(Ljava/lang/String;Ljava/lang/String;FFFF)V");
            Debug.Log("_ANDRDAdMobConfigureBanner found? " + (_ANDRDAdMobConfigureBanner == IntPtr.Zero ? "NOPE, but I'll keep trying " : "YUP...onward!"));

            Debug.Log("Searching for _ANDRDAdMobRequestBanner");
            _ANDRDAdMobRequestBanner = AndroidJNI.GetStaticMethodID(class_AdMobBanner, "_ANDRDAdMobRequestBanner", "(Ljava/lang/String;)V");
            Debug.Log("_ANDRDAdMobRequestBanner found? " + (_ANDRDAdMobRequestBanner == IntPtr.Zero ? "NOPE, but I'll keep trying " : "YUP...onward!"));

            Debug.Log("Searching for _ANDRDAdMobHideBanner");
            _ANDRDAdMobHideBanner = AndroidJNI.GetStaticMethodID(class_AdMobBanner, "_ANDRDAdMobHideBanner", "(Ljava/lang/String;)V");
            Debug.Log("_ANDRDAdMobHideBanner found? " + (_ANDRDAdMobHideBanner == IntPtr.Zero ? "NOPE, but I'll keep trying " : "YUP...onward!"));

            Debug.Log("Searching for _ANDRDAdMobShowBanner");
            _ANDRDAdMobShowBanner = AndroidJNI.GetStaticMethodID(class_AdMobBanner, "_ANDRDAdMobShowBanner", "(Ljava/lang/String;)V");
            Debug.Log("_ANDRDAdMobShowBanner found? " + (_ANDRDAdMobShowBanner == IntPtr.Zero ? "NOPE, but I'll keep trying " : "YUP...onward!"));
        }
    }


    //Callbacks from the plugin
    public void AdViewDidReceiveAd(string args) {
        Debug.Log("AdMob Unity: AdViewDidReceiveAd");
        Debug.Log(args);

        // Expects "width|height" from the plugin, e.g. "320|50" gives 320 and 50; a missing '|'
        // makes size[1] throw. Java writes decimals with a point, so they are read that way in any
        // culture.
        string[] size = args.Split('|');
        float width = float.Parse(size[0], CultureInfo.InvariantCulture);
        float height = float.Parse(size[1], CultureInfo.InvariantCulture);

        Debug.Log("(Width, Height) : (" + width + ", " + height + ")");

        // Events are static and checked for null, so a callback with no subscribers is ignored.
        if (DidRecieveAd != null)
            DidRecieveAd(width, height);
    }
    /// <summary>
    /// The error text is passed on as it arrives; the other callbacks ignore their argument.
    /// </summary>
    public void AdViewDidFailToReceiveAd(string args) {
        Debug.Log("AdMob Unity: AdViewDidFailToReceiveAd");
        if (DidFailToRecieveAd != null)
            DidFailToRecieveAd(args);
    }
    public void AdViewWillPresentScreen(string args) {
        Debug.Log("AdMob Unity: AdViewWillPresentScreen");
        if (WillPresentScreen != null)
            WillPresentScreen();
    }
    public void AdViewWillDismissScreen(string args) {
        Debug.Log("AdMob Unity: AdViewWillDismissScreen");
        if (WillDismissScreen != null)
            WillDismissScreen();
    }
    public void AdViewDidDismissScreen(string args) {
        Debug.Log("AdMob Unity: AdViewDidDismissScreen");
        if (DidDismissScreen != null)
            DidDismissScreen();
    }
    public void AdViewWillLeaveApplication(string args) {
        Debug.Log("AdMob Unity: AdViewWillLeaveApplication");
        if (WillLeaveApplication != null)
            WillLeaveApplication();
    }

    // configure the banner. the anchor (anchorX, anchorY) of the banner can be 
    // any number between 0-1 (inclusive). this is so you can anchor the banner
    // relative to the origin (its top-left corner) to easily center the banner.
    public static void ConfigureBanner(string appId, string adBannerSize, Vector2 origin, Vector2 anchor) {
        if (Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.OSXEditor) {
            return;
        }
        // Looks up the JNI class and method ids again on every call, and finds or creates the
        // single callback object once.
        instance();

        Debug.Log("Configuring AdBanner");

        jvalue[] args0 = new jvalue[1];
        // Must equal the name set in Awake and the one used when creating the object, since the
        // plugin looks up its callback target by this string.
        args0[0].l = AndroidJNI.NewStringUTF("AdMobBanner");

        //This sends the name of this Unity GameObject to the Java class that we use in this plugin.
        AndroidJNI.CallStaticVoidMethod(class_AdMobBanner, _ANDRDAdMobSetBannerCallback, args0);
        Debug.Log("_ANDRDAdMobSetBannerCallback called");

        // Order must follow the Java signature: app id, size, origin x, origin y, anchor x, anchor
        // y.
        jvalue[] args1 = new jvalue[6];
        args1[0].l = AndroidJNI.NewStringUTF(appId);
        // Expected to be one of the AD_BANNER_ constants declared above.
        args1[1].l = AndroidJNI.NewStringUTF(adBannerSize);
        // The origin is the banner's top-left position; the anchor, from 0 to 1, shifts the banner
        // against it, e.g. an anchor of 0.5 on x with the origin at mid-screen centres it.
        args1[2].f = origin.x;
        args1[3].f = origin.y;
        args1[4].f = anchor.x;
        args1[5].f = anchor.y;

        //this call configures our ad command to be used later when our show/hide/request functions are called
        Debug.Log("calling _ANDRDAdMobConfigureBanner");
        AndroidJNI.CallStaticVoidMethod(class_AdMobBanner, _ANDRDAdMobConfigureBanner, args1);
        Debug.Log("_ANDRDAdMobConfigureBanner called");
    }

    public static void RequestBanner() {
        if (Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.OSXEditor) {
            return;
        }
        // RequestBanner, HideBanner and ShowBanner do not call instance(), so ConfigureBanner must
        // run first or the class handle and method ids are still IntPtr.Zero when passed to JNI.
        Debug.Log("Requesting AdBanner");
        jvalue[] args0 = new jvalue[1];
        // The Java methods take one String, so one slot is still needed; it is passed as a null
        // reference.
        args0[0].l = IntPtr.Zero;
        AndroidJNI.CallStaticVoidMethod(class_AdMobBanner, _ANDRDAdMobRequestBanner, args0);
    }
    public static void HideBanner() {
        if (Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.OSXEditor) {
            return;
        }
        jvalue[] args0 = new jvalue[1];
        args0[0].l = IntPtr.Zero;
        AndroidJNI.CallStaticVoidMethod(class_AdMobBanner, _ANDRDAdMobHideBanner, args0);
    }
    public static void ShowBanner() {
        if (Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.OSXEditor) {
            return;
        }
        jvalue[] args0 = new jvalue[1];
        args0[0].l = IntPtr.Zero;
        AndroidJNI.CallStaticVoidMethod(class_AdMobBanner, _ANDRDAdMobShowBanner, args0);
    }
}
