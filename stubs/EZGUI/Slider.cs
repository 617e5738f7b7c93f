// Stand-in for the EZ GUI library: the slider and its knob. Slide (the host's `slide`) sets the value and
// reports the knob's RELEASE to the slider's input delegates.
using UnityEngine;

public class UISlider : AutoSpriteControlBase
{
	private float value;
	private UIScrollKnob knob;

	public float Value
	{
		get { return value; }
		set { this.value = Mathf.Clamp01(value); }
	}

	public void Slide(float value)
	{
		Value = value;
		SendInput(POINTER_INFO.INPUT_EVENT.RELEASE, GetKnob());
	}

	private UIScrollKnob GetKnob()
	{
		if (knob == null)
		{
			GameObject go = new GameObject(name + " - Knob");
			go.transform.parent = transform;
			go.transform.localPosition = Vector3.zero;
			knob = go.AddComponent<UIScrollKnob>();
		}
		return knob;
	}
}

public class UIScrollKnob : AutoSpriteControlBase
{
	public UISlider GetSlider()
	{
		return transform.parent.GetComponent<UISlider>();
	}
}
