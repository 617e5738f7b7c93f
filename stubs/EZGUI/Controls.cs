// Stand-in for the EZ GUI library: pointer input, the control base, buttons, radio buttons and
// progress bars. A tap (UIManager.Tap) sends PRESS then TAP to the input delegates and then invokes
// methodToInvoke on scriptWithMethodToInvoke.
using System;
using System.Reflection;
using UnityEngine;

public struct POINTER_INFO
{
	public enum INPUT_EVENT
	{
		PRESS,
		RELEASE,
		TAP,
		DRAG,
		RELEASE_OFF
	}

	public INPUT_EVENT evt;
	public AutoSpriteControlBase targetObj;
	public Vector3 inputDelta;
}

public delegate void EZInputDelegate(ref POINTER_INFO ptr);

public abstract class AutoSpriteControlBase : SpriteRoot
{
	public bool controlIsEnabled = true;
	public AudioSource soundOnClick;
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";

	private EZInputDelegate inputDelegate;

	public void SetInputDelegate(EZInputDelegate del)
	{
		inputDelegate = del;
	}

	public void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate += del;
	}

	protected virtual bool IsDisabled
	{
		get { return !controlIsEnabled; }
	}

	protected virtual void OnTapped()
	{
	}

	protected void SendInput(POINTER_INFO.INPUT_EVENT evt, AutoSpriteControlBase target)
	{
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.evt = evt;
		ptr.targetObj = target;
		if (inputDelegate != null)
			inputDelegate(ref ptr);
	}

	// False when the control cannot be touched: disabled, inactive or its collider turned off.
	internal bool Tap()
	{
		if (IsDisabled || !gameObject.activeInHierarchy || (collider != null && !collider.enabled))
			return false;

		OnTapped();
		SendInput(POINTER_INFO.INPUT_EVENT.PRESS, this);
		SendInput(POINTER_INFO.INPUT_EVENT.TAP, this);
		if (soundOnClick != null)
			soundOnClick.Play();
		if (scriptWithMethodToInvoke != null && !string.IsNullOrEmpty(methodToInvoke))
			InvokeMethod();
		return true;
	}

	// The parameterless method of that name, private ones and those of base classes included.
	private void InvokeMethod()
	{
		BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		for (Type type = scriptWithMethodToInvoke.GetType(); type != null; type = type.BaseType)
		{
			MethodInfo method = type.GetMethod(methodToInvoke, flags, null, Type.EmptyTypes, null);
			if (method != null)
			{
				method.Invoke(scriptWithMethodToInvoke, null);
				return;
			}
		}
		Debug.LogError("Trying to Invoke method: " + scriptWithMethodToInvoke.GetType().Name + "." + methodToInvoke + " couldn't be called.");
	}
}

public class UIButton : AutoSpriteControlBase
{
	public enum CONTROL_STATE
	{
		NORMAL,
		DISABLED
	}

	private CONTROL_STATE state = CONTROL_STATE.NORMAL;

	public CONTROL_STATE controlState
	{
		get { return state; }
	}

	public void SetControlState(CONTROL_STATE s)
	{
		state = s;
	}

	protected override bool IsDisabled
	{
		get { return base.IsDisabled || state == CONTROL_STATE.DISABLED; }
	}
}

// One radio button of a group is on: the UIRadioBtn siblings under the same parent.
public class UIRadioBtn : AutoSpriteControlBase
{
	private bool value;

	public bool Value
	{
		get { return value; }
		set
		{
			this.value = value;
			if (!value || transform.parent == null)
				return;
			foreach (Transform child in transform.parent)
			{
				UIRadioBtn other = child.GetComponent<UIRadioBtn>();
				if (other != null && other != this)
					other.value = false;
			}
		}
	}

	protected override void OnTapped()
	{
		Value = true;
	}
}

public class UIProgressBar : SpriteRoot
{
	private float value;

	public float Value
	{
		get { return value; }
		set { this.value = Mathf.Clamp01(value); }
	}
}
