// Stand-in for the EZ GUI library: the text field. It takes the focus when tapped, receives typed text
// (UIManager.Type) through its validation delegate, is committed by the Done key (UIManager) and has
// a child caret "<name> - caret" with a renderer.
using UnityEngine;

public interface IKeyFocusable
{
}

public delegate void EZKeyboardCommitDelegate(IKeyFocusable control);

public class UITextField : AutoSpriteControlBase, IKeyFocusable
{
	public delegate string ValidationDelegate(UITextField field, string text, ref int insertionPoint);
	public delegate void FocusDelegate(UITextField field);
	public delegate void FocusLostHandler(IKeyFocusable field);

	public event FocusLostHandler OnFocusLost;

	private string content = "";
	private ValidationDelegate validationDelegate;
	private FocusDelegate focusDelegate;
	private EZKeyboardCommitDelegate commitDelegate;

	public string Content
	{
		get { return content; }
	}

	private void Awake()
	{
		GameObject caret = new GameObject(name + " - caret");
		caret.transform.parent = transform;
		caret.transform.localPosition = Vector3.zero;
		caret.AddComponent<MeshRenderer>().enabled = false;
	}

	public void AddValidationDelegate(ValidationDelegate del)
	{
		validationDelegate += del;
	}

	public void AddFocusDelegate(FocusDelegate del)
	{
		focusDelegate += del;
	}

	public void AddCommitDelegate(EZKeyboardCommitDelegate del)
	{
		commitDelegate += del;
	}

	public void SetInputText(string text, ref int insertionPoint)
	{
		if (validationDelegate != null)
			text = validationDelegate(this, text, ref insertionPoint);
		content = text;
	}

	// The device's keyboard is up while the field has the focus.
	internal void GainFocus()
	{
		TouchScreenKeyboard.visible = true;
		if (focusDelegate != null)
			focusDelegate(this);
	}

	internal void Commit()
	{
		TouchScreenKeyboard.visible = false;
		if (commitDelegate != null)
			commitDelegate(this);
	}

	internal void LoseFocus()
	{
		TouchScreenKeyboard.visible = false;
		if (OnFocusLost != null)
			OnFocusLost(this);
	}
}
