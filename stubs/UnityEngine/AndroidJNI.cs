// Stand-in for the Android device's Java side (UnityEngine.AndroidJNI): the banner ad plugin that AdMobBanner.cs calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Only the float and object members of Unity's jvalue are here, as separate fields, where in
    /// Unity all members share one memory slot.
    /// </summary>
    public struct jvalue
    {
        public float f;
        public IntPtr l;
    }

    /// <summary>
    /// Empty, unlike Unity's AndroidJavaClass, which has constructors and methods for calling Java.
    /// </summary>
    public class AndroidJavaClass
    {
    }

    public static class AndroidJNI
    {
        // The banner plugin's class, known by its name after the package path.
        const string BannerClassName = "AdMobBanner";
        static readonly IntPtr BannerClass = new IntPtr(1);

        // The banner class's static methods by name and signature.
        static readonly string[] BannerMethods =
        {
            "_ANDRDAdMobSetBannerCallback(Ljava/lang/String;)V",
            "_ANDRDAdMobConfigureBanner(Ljava/lang/String;Ljava/lang/String;FFFF)V",
            "_ANDRDAdMobRequestBanner(Ljava/lang/String;)V",
            "_ANDRDAdMobHideBanner(Ljava/lang/String;)V",
            "_ANDRDAdMobShowBanner(Ljava/lang/String;)V",
        };

        static readonly Dictionary<IntPtr, string> methodNames = new Dictionary<IntPtr, string>();
        static readonly Dictionary<IntPtr, string> strings = new Dictionary<IntPtr, string>();
        static long nextHandle = 2;

        // The Java plugin's state.
        static string callbackName;
        static bool configured;
        static bool shown;

        public static IntPtr FindClass(string name)
        {
            // Compares only the text after the last '/', so any package path finds the banner
            // class, where JNI's FindClass needs the class's full path.
            return name.Substring(name.LastIndexOf('/') + 1) == BannerClassName ? BannerClass : IntPtr.Zero;
        }

        public static IntPtr NewGlobalRef(IntPtr obj)
        {
            // Returns the same handle instead of a new global reference, and both Delete calls
            // below do nothing.
            return obj;
        }

        public static void DeleteGlobalRef(IntPtr obj)
        {
        }

        public static void DeleteLocalRef(IntPtr obj)
        {
        }

        public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig)
        {
            if (clazz != BannerClass || Array.IndexOf(BannerMethods, name + sig) < 0)
                return IntPtr.Zero;
            IntPtr id = new IntPtr(nextHandle++);
            methodNames[id] = name;
            return id;
        }

        public static IntPtr NewStringUTF(string bytes)
        {
            IntPtr handle = new IntPtr(nextHandle++);
            strings[handle] = bytes;
            return handle;
        }

        public static void CallStaticVoidMethod(IntPtr clazz, IntPtr methodID, jvalue[] args)
        {
            if (clazz != BannerClass || !methodNames.TryGetValue(methodID, out string method))
                return;
            switch (method)
            {
                case "_ANDRDAdMobSetBannerCallback":
                    strings.TryGetValue(args[0].l, out callbackName);
                    break;
                case "_ANDRDAdMobConfigureBanner":
                    configured = true;
                    break;
                case "_ANDRDAdMobRequestBanner":
                    if (configured)
                        RequestBanner();
                    break;
                case "_ANDRDAdMobShowBanner":
                    SetShown(true);
                    break;
                case "_ANDRDAdMobHideBanner":
                    SetShown(false);
                    break;
            }
        }

        static void SetShown(bool show)
        {
            if (shown == show)
                return;
            shown = show;
            Console.WriteLine(show ? "[banner] shown" : "[banner] hidden");
        }

        // The ad arrives later, as on a device: the callback object hears of it in the next frame.
        static void RequestBanner()
        {
            GameObject target = callbackName == null ? null : GameObject.Find(callbackName);
            if (target == null)
                return;
            target.GetComponent<MonoBehaviour>().StartCoroutine(AnswerRequest());
        }

        static IEnumerator AnswerRequest()
        {
            yield return null;
            GameObject target = GameObject.Find(callbackName);
            if (target == null)
                yield break;
            // A banner of 320x50 dp, as fractions of the screen.
            float width = 320f * Screen.dpi / 160f / Screen.width;
            float height = 50f * Screen.dpi / 160f / Screen.height;
            target.SendMessage("AdViewDidReceiveAd", width.ToString(CultureInfo.InvariantCulture) + "|" + height.ToString(CultureInfo.InvariantCulture));
        }
    }
}
