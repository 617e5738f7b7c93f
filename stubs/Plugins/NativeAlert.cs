// Stand-in for the native alert plugin (NativeAlert, the device's alert dialog): Show prints the alert
// on standard output; the host answers it with Answer.
using System;

public static class NativeAlert
{
    public enum ButtonClicked { ButtonCancel, ButtonOK }

    public static event Action<ButtonClicked> OnAlertViewDidDismissWithButtonIndex;

    // Whether an alert is open (shown and not yet answered).
    public static bool IsShowing { get; private set; }

    public static void Configure()
    {
    }

    public static void Show(string title, string message, string cancel)
    {
        Console.WriteLine("[alert] " + title + ": " + message + " [" + cancel + "]");
        IsShowing = true;
    }

    public static void Show(string title, string message, string cancel, string ok)
    {
        Console.WriteLine("[alert] " + title + ": " + message + " [" + cancel + "] [" + ok + "]");
        IsShowing = true;
    }

    // Host: the player taps OK (ok) or Cancel. The subscribers are cleared first, then those it had
    // are called once, so a handler may subscribe anew and show the next alert.
    public static void Answer(bool ok)
    {
        IsShowing = false;
        Action<ButtonClicked> handlers = OnAlertViewDidDismissWithButtonIndex;
        OnAlertViewDidDismissWithButtonIndex = null;
        if (handlers != null)
            handlers(ok ? ButtonClicked.ButtonOK : ButtonClicked.ButtonCancel);
    }
}
