// Stand-in for the Flurry analytics plugin: every call is logged to standard error as "[flurry] ...".
using System;
using System.Collections.Generic;

public static class Flurry
{
    public static void SetAppVersion(string version)
    {
        Console.Error.WriteLine("[flurry] SetAppVersion " + version);
    }

    public static void SetCrashReporting(bool enabled)
    {
        Console.Error.WriteLine("[flurry] SetCrashReporting " + enabled);
    }

    public static void SetSessionTimeout(long seconds)
    {
        Console.Error.WriteLine("[flurry] SetSessionTimeout " + seconds);
    }

    /// <summary>
    /// Opens no session and sends nothing to Flurry's service, where the real plugin starts an
    /// analytics session with this key.
    /// </summary>
    public static void StartSession(string apiKey)
    {
        Console.Error.WriteLine("[flurry] StartSession " + apiKey);
    }

    public static void LogEvent(string eventName)
    {
        Console.Error.WriteLine("[flurry] LogEvent " + eventName);
    }

    public static void LogEventWithParams(string eventName, Dictionary<string, string> parameters)
    {
        List<string> pairs = new List<string>();
        foreach (KeyValuePair<string, string> pair in parameters)
            pairs.Add(pair.Key + "=" + pair.Value);
        Console.Error.WriteLine("[flurry] LogEventWithParams " + eventName + " " + string.Join(" ", pairs));
    }
}
