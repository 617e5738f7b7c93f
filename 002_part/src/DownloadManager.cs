/*
 * On Start, downloads each listed file in a coroutine from the Android base URL and writes it
 * under persistentDataPath. After the completion count reaches the number of files, it invokes the
 * registered callbacks. GetXml loads a downloaded XML file from disk when that file exists and the
 * DebugItems flag allows it; otherwise it falls back to the Resources "Balance" folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public class DownloadManager : MonoBehaviour
{
    public string[] files;

    public string ftpAndroid = "http://builds.example/builds/ColliderAndroid/";
    public string ftpIphone = "http://builds.example/builds/ColliderRelease/";

    private static DownloadCallback callbacks;
    private static bool download;

    private string ftpAdress;
    private int i;

    private void Start()
    {
        ftpAdress = ftpAndroid;

        // Reads a static flag from the DebugItems component on the GameObject named "DebugItems".
        // GetXml uses this flag to decide whether downloaded files may be used.
        download = GameObject.Find("DebugItems").GetComponent<DebugItems>().useDownloadedFiles;

        foreach (string file in files)
        {
            StartCoroutine(DownloadFile(ftpAdress + file));
        }
    }

    private IEnumerator DownloadFile(string url)
    {
        WWW www = new WWW(url);
        yield return www;

        if (www.error == null)
        {
            string path = Application.persistentDataPath + "/" + url.Substring(url.LastIndexOf('/'));
            StreamWriter writer = new StreamWriter(path);
            writer.Write(www.text);
            writer.Close();
            Debug.Log("DownloadManager.DownloadPath(); file saved at: " + path);
        }

        // The count rises on failed downloads too, so the callbacks run once every attempt has
        // finished, whether or not the files were saved.
        i++;
        if(callbacks != null && i == files.Length)
        {
            callbacks.Invoke();
        }
    }

    public delegate void DownloadCallback();

    public static void AddDownloadCallback(DownloadCallback callback)
    {
        callbacks += callback;
    }

    /// <summary>
    /// xmlName has no extension: ".xml" is added for the disk path, but the Resources lookup uses
    /// the bare name. Returns null only when the Resources fallback is also missing.
    /// </summary>
    public static XmlDocument GetXml(string xmlName)
    {
        string path = Application.persistentDataPath + "/" + xmlName;
        FileInfo fInf = new FileInfo(path + ".xml");
        string xmlText;
        XmlDocument xmlDoc = new XmlDocument();
        // With no resolver, LoadXml does not fetch external DTDs or entities.
        xmlDoc.XmlResolver = null;

        if (fInf == null || (!fInf.Exists) || !download)
        {
            Debug.Log(string.Format("DownloadManager.GetXml(); cannot download {0}.xml file at {1}, loading file from Resources folder", xmlName, path));
            TextAsset textAsset = Resources.Load("Balance/" + xmlName) as TextAsset;
            if(textAsset == null)
            {
                Debug.LogError(string.Format("File {0}.xml doesn't exist in Resources folder!!", xmlName));
                return null;
            }
            else
            {
                xmlDoc.LoadXml(textAsset.text);
            }
        }
        else
        {
            Debug.Log(string.Format("DownloadManager.GetXml(); using downloaded {0}.xml file", xmlName));
            TextReader fRead = new StreamReader(path + ".xml");
            xmlText = fRead.ReadToEnd();
            fRead.Close();
            xmlDoc.LoadXml(xmlText);
        }

        return xmlDoc;
    }
}
