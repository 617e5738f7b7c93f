// Stand-in for the Everyplay plugin (gameplay replay recording and sharing): keeps the recording state,
// hands out thumbnails while recording, and prints the screens it would open on standard output.
using System;
using System.IO;
using UnityEngine;

public class Everyplay
{
    public static readonly Everyplay SharedInstance = new Everyplay();

    public event Action<string> ThumbnailReadyAtFilePath;

    private bool recording;
    private bool paused;
    private int thumbnailWidth;
    private string thumbnailPath;

    public bool IsSingleCoreDevice()
    {
        return false;
    }

    public void SetDisableSingleCoreDevices(bool disable)
    {
    }

    public void StartRecording()
    {
        recording = true;
        paused = false;
    }

    public void StopRecording()
    {
        recording = false;
        paused = false;
    }

    public void PauseRecording()
    {
        paused = recording;
    }

    public void ResumeRecording()
    {
        paused = false;
    }

    public bool IsRecording()
    {
        return recording;
    }

    public bool IsPaused()
    {
        return paused;
    }

    public void SetThumbnailWidth(int width)
    {
        thumbnailWidth = width;
    }

    // A thumbnail of the current frame, only while recording; its file path is announced.
    public void TakeThumbnail()
    {
        if (!recording)
            return;
        thumbnailPath = Path.Combine(Path.GetTempPath(), "everyplay-thumbnail.png");
        if (ThumbnailReadyAtFilePath != null)
            ThumbnailReadyAtFilePath(thumbnailPath);
    }

    public void LoadThumbnailFromFilePath(string filePath, Action<Texture2D> onLoad, Action<string> onError)
    {
        if (filePath == null || filePath != thumbnailPath)
        {
            onError("no thumbnail at " + filePath);
            return;
        }
        onLoad(new Texture2D(thumbnailWidth, thumbnailWidth * Screen.height / Screen.width));
    }

    public void SetMetadata(string key, object value)
    {
    }

    public void Show()
    {
        Console.WriteLine("[replay] Everyplay hub opened");
    }

    public void ShowSharingModal()
    {
        Console.WriteLine("[replay] sharing");
    }
}
