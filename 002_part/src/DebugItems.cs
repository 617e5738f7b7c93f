using UnityEngine;

public class DebugItems : MonoBehaviour {
	public bool ignoreZeroLives;
	public bool useDownloadedFiles;

	/// <summary>
	/// A debug-only object joins the debug items by becoming a child of the DebugItems object.
	/// </summary>
	public static void AddMe (GameObject item) {
		item.transform.parent = GameObject.Find("DebugItems").transform;
	}
}
