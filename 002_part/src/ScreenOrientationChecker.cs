/*
 * Polls Screen.orientation every frame and raises OnScreenOrientationChange once per change; the
 * orientation read at Start is the baseline, so startup raises nothing.
 */
using System;
using UnityEngine;

public class ScreenOrientationChecker : MonoBehaviour {
	public static event Action OnScreenOrientationChange;

	private ScreenOrientation orientation;

	void Start () {
		orientation = Screen.orientation;
	}

	void Update () {
		if (Screen.orientation != orientation) {
			orientation = Screen.orientation;
			if (OnScreenOrientationChange != null)
				OnScreenOrientationChange();
		}
	}
}
