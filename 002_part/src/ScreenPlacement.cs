/*
 * Snaps this object's x and/or y to the left, center or right, and the top, center or bottom, of
 * the screen as seen by renderCamera. It does so when the screen orientation changes or a game
 * starts. It acts only when alwaysAlign is set or the current game state's entry in
 * alignInGameStatesOnly is true. An axis set to None keeps the position stored in Awake.
 */
using UnityEngine;

public class ScreenPlacement : MonoBehaviour {
	public ScreenAlignHorizontal screenAlignHorizontal = ScreenAlignHorizontal.None;
	public ScreenAlignVertical screenAlignVertical = ScreenAlignVertical.None;
	public bool alwaysAlign = false;
	
	public bool[] alignInGameStatesOnly;
	public Camera renderCamera;
	
	private struct ScreenCorners{
		public Vector2 topLeft;
		public Vector2 downRight;
		public Vector2 center;
	}
	
	public enum ScreenAlignHorizontal
    {
        None,
        Left,
        Center,
        Right
    }
    public enum ScreenAlignVertical
    {
        None,
        Top,
        Center,
        Down
    }
	
	ScreenCorners screenCorners;
	Vector3 pos;
	
	// Use this for initialization
	void Awake () {
	    ScreenOrientationChecker.OnScreenOrientationChange += ScreenOrientationChanged;
		GameController.OnGameStarted += ScreenOrientationChanged;
		pos = transform.position;
		// Replaces any inspector value; indexed by the int value of GameState, so only states 2
		// and 3 align unless alwaysAlign is set.
		alignInGameStatesOnly = new bool[5]{false, false, true, true, false};
	}
	
	void OnDestroy () {
	    ScreenOrientationChecker.OnScreenOrientationChange -= ScreenOrientationChanged;
		GameController.OnGameStarted -= ScreenOrientationChanged;
	}
	
	void ScreenOrientationChanged(){
		// Adapter for the parameterless orientation event; the int overload matches OnGameStarted,
		// and its argument is unused.
		ScreenOrientationChanged(1);
	}
	
	void ScreenOrientationChanged(int justIgnoreMe){
		if(alignInGameStatesOnly[(int)GameController.instance.gameState] || alwaysAlign){
			screenCorners = CountCorners();
			switch(screenAlignHorizontal){
				case ScreenAlignHorizontal.Left:
					pos.x = screenCorners.topLeft.x;
				break;
				case ScreenAlignHorizontal.Center:
					pos.x = screenCorners.center.x;
				break;
				case ScreenAlignHorizontal.Right:
					pos.x = screenCorners.downRight.x;
				break;
			}
			switch(screenAlignVertical){
				case ScreenAlignVertical.Top:
					pos.y = screenCorners.topLeft.y;
				break;
				case ScreenAlignVertical.Center:
					pos.y = screenCorners.center.y;
				break;
				case ScreenAlignVertical.Down:
					pos.y = screenCorners.downRight.y;
				break;
			}
			transform.position = pos;
		}
	}
	
	ScreenCorners CountCorners(){
		ScreenCorners screenCorners;
		
		// Screen y grows upward, so (0, pixelHeight) is the top-left corner; the Vector2 cast
		// drops z.
		screenCorners.topLeft = (Vector2)renderCamera.ScreenToWorldPoint(new Vector3(0, renderCamera.pixelHeight, 0));
		screenCorners.downRight = (Vector2)renderCamera.ScreenToWorldPoint(new Vector3(renderCamera.pixelWidth, 0, 0));
		screenCorners.center = (Vector2)renderCamera.ScreenToWorldPoint(new Vector3(renderCamera.pixelWidth * 0.5f, renderCamera.pixelHeight * 0.5f, 0));
		
		return screenCorners;
	}
}
