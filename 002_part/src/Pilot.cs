/*
 * Moves the player's ship inside a circle in the x-y plane from touch drags and either analog
 * stick, and maps joystick buttons and Escape to menu, pause and save-me actions. Both input paths
 * only change a target position through MovementConstraint, which scales the delta and clamps the
 * target. Update then eases the transform toward that target.
 */
using UnityEngine;

[RequireComponent(typeof(PadController))]
public class Pilot : MonoBehaviour {

	/// <summary>
	/// Pixels per movement unit: the screen's dpi, or the shorter screen side when dpi is reported
	/// as 0.
	/// </summary>
	private float controlsDivideFactor;
	
	public static float sensitivity = 0.0075f;
	public static float defaultSensitivity = 0.25f;
	public static float intertia = 2.0f;
	public static Vector2 sensitivityRange = Vector2.zero;
	
	private PadController controller;
	private Vector3 intendedPos = Vector3.zero;
	public float shipMovementConstraint = 0.95f;
    // Use this for initialization
    void Start()
    {
        controller = GetComponent<PadController>();
        controlsDivideFactor = Screen.dpi;

        if (controlsDivideFactor == 0)
        {
            controlsDivideFactor = Mathf.Min(Screen.height, Screen.width);
        }
        intendedPos = transform.position;

        // Squared once here so MovementConstraint can compare it with x²+y² without a square root.
        shipMovementConstraint *= shipMovementConstraint;

        // Registers a handler that receives pointer events which hit no UI element.
        GameObject.Find("GUICamera").GetComponent<UIManager>().SetNonUIHitDelegate(StartNonUITouch);
    }

    void StartNonUITouch(POINTER_INFO pi)
    {
        if (GameController.IsGameRunning() && pi.evt == POINTER_INFO.INPUT_EVENT.DRAG)
        {
            intendedPos += MovementConstraint(pi.inputDelta * sensitivity);
        }
    }

    Vector3 MovementConstraint(Vector3 trans)
    {
        //avoid the pend to go in the Z position
        trans.z = 0.0f;
        // Dividing by dpi makes a drag of the same physical length move the ship equally on any
        // screen density.
        trans /= controlsDivideFactor;
        float xVariation = Mathf.Pow(intendedPos.x + trans.x, 2);
        float yVariation = Mathf.Pow(intendedPos.y + trans.y, 2);
        // With the squared limit 0.9025, a target of (0.9, 0.3) gives 0.90 and is kept, while
        // (0.9, 0.4) gives 0.97 and is clamped.
        if ((xVariation + yVariation) > shipMovementConstraint)
        {
            // Returns the delta that puts the target on the limit along the direction of the
            // unclamped target, with z unchanged.
            Vector3 trans2 = intendedPos + trans;
            trans2.z = 0.0f;
            trans2.Normalize();
            trans2 *= shipMovementConstraint;
            trans2.z = intendedPos.z;
            trans2 -= intendedPos;
            return trans2;
        }
        return trans;
    }

    // Update is called once per frame
    void Update()
    {
        //keypad

        float inputX = controller.getAnalog(0, ControllerAnalogs.LEFTX);
        float inputX2 = controller.getAnalog(0, ControllerAnalogs.RIGHTX);
        // On each axis the stick with the larger deflection wins; ties go to the right stick.
        inputX = Mathf.Abs(inputX) > Mathf.Abs(inputX2) ? inputX : inputX2;
        float inputY = controller.getAnalog(0, ControllerAnalogs.LEFTY);
        float inputY2 = controller.getAnalog(0, ControllerAnalogs.RIGHTY);
        inputY = Mathf.Abs(inputY) > Mathf.Abs(inputY2) ? inputY : inputY2;
        if (inputX != 0.0f || inputY != 0.0f)
        {
            if (GameController.IsGameRunning())
            {
                Vector3 var = new Vector3(inputX, inputY, 0) * 2.0f;
                intendedPos += MovementConstraint(var * sensitivity);
            }
        }

        //the 1/x function will have little decrements when intertia grows up
        float intertiaFinal = 1 / (intertia);

        //update position
        transform.position = Vector3.Lerp(transform.position, intendedPos, intertiaFinal * Time.deltaTime);

        // Because of the else-if chain, at most one of these inputs is handled per frame, in this
        // order.
        if (Input.GetKeyDown(KeyCode.JoystickButton0))
        {
            switch (GUIController.currentSubmenuState)
            {
                case SubMenuState.Main:
                case SubMenuState.Summary:
                    GUIController.instance.Play();
                    break;
                case SubMenuState.SaveMe:
                    GUIController.instance.SaveMe();
                    break;
            }
            // Checked after the submenu switch, so in the pause menu this button quits.
            if (GameController.instance.gameState == GameState.PauseMenu)
            {
                GUIController.instance.Quit();
            }
        }
        else if (Input.GetKeyDown(KeyCode.JoystickButton1))
        {
            switch (GameController.instance.gameState)
            {
                case GameState.PauseMenu:
                    GUIController.instance.Pause();
                    break;
                case GameState.SaveMe:
                    GUIController.instance.DismissSaveMe();
                    break;
            }
            switch (GUIController.currentSubmenuState)
            {
                case SubMenuState.Summary:
                    GUIController.instance.MainMenu();
                    break;
            }
        }
        else if (Input.GetKeyDown(KeyCode.JoystickButton7))
        {
            if (GameController.instance.gameState == GameState.InGame)
            {
                GUIController.instance.Pause();
            }
        }
        else if (Input.GetKeyUp(KeyCode.Escape))
        {
            Debug.Log("Pilot.Update(), current submenu state is: " + GUIController.currentSubmenuState + ", current game state is: " + GameController.instance.gameState);
            switch (GameController.instance.gameState)
            {
                case GameState.InGame:
                case GameState.PauseMenu:
                    GUIController.instance.Pause();
                    break;
                case GameState.MainMenu:
                    // In the main submenu Escape quits the app unless the on-screen keyboard is
                    // open.
                    if (GUIController.currentSubmenuState == SubMenuState.Main && !TouchScreenKeyboard.visible)
                    {
                        GUIController.instance.QuitApplication();
                    }
                    else if (GUIController.currentSubmenuState == SubMenuState.ToFastForYou)
                    {
                        GUIController.instance.GoBackToMaxUnlockedTreshold();
                    }
                    else
                    {
                        GUIController.instance.MainMenu();
                    }
                    break;
                case GameState.SaveMe:
                    GUIController.instance.DismissSaveMe();
                    break;
            }
        }
    }

    public void ResetControls()
    {
        // Setting both keeps the lerp in Update from gliding the ship back from its old spot.
        transform.position = Vector3.forward;
        intendedPos = Vector3.forward;
    }
}
