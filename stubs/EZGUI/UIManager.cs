// Stand-in for the EZ GUI library: the UI manager on the GUI camera. It stands for the touch screen:
// the host taps controls, types into the focused text field and drags outside the UI through it.
using UnityEngine;

public class UIManager : MonoBehaviour
{
	public delegate void PointerInfoDelegate(POINTER_INFO ptr);

	public static UIManager instance;

	public bool blockInput;

	private PointerInfoDelegate nonUIHitDelegate;
	private UITextField focused;

	private void Awake()
	{
		instance = this;
	}

	// The keyboard's Done key (the host's `key Return`) commits the focused text field.
	private void Update()
	{
		if (focused != null && Input.GetKeyDown(KeyCode.Return))
		{
			UITextField field = focused;
			focused = null;
			field.Commit();
		}
	}

	public void SetNonUIHitDelegate(PointerInfoDelegate del)
	{
		nonUIHitDelegate = del;
	}

	// Host: a tap on the control on target; false when it is ignored (input blocked, no control,
	// control disabled). A touch elsewhere takes the focus from the focused text field.
	public bool Tap(GameObject target)
	{
		if (blockInput)
			return false;

		AutoSpriteControlBase control = target.GetComponent<AutoSpriteControlBase>();
		if (focused != null && focused != control)
		{
			UITextField field = focused;
			focused = null;
			field.LoseFocus();
		}
		if (control == null || !control.Tap())
			return false;

		UITextField textField = control as UITextField;
		if (textField != null && focused != textField)
		{
			focused = textField;
			textField.GainFocus();
		}
		return true;
	}

	// Host: text typed on the keyboard goes to the focused text field.
	public void Type(string text)
	{
		if (blockInput || focused == null)
			return;
		int insertionPoint = focused.Content.Length + text.Length;
		focused.SetInputText(focused.Content + text, ref insertionPoint);
	}

	// Host: a drag outside the UI, delta in screen pixels.
	public void Drag(Vector2 delta)
	{
		if (blockInput || nonUIHitDelegate == null)
			return;
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.evt = POINTER_INFO.INPUT_EVENT.DRAG;
		ptr.inputDelta = new Vector3(delta.x, delta.y, 0f);
		nonUIHitDelegate(ptr);
	}
}
