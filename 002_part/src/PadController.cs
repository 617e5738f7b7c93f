using UnityEngine;

/// <summary>
/// Each frame fills the gamepad's ControllerPacket from the input axes LeftX, LeftY, RightX and
/// RightY and answers from it. There is one pad, index 0.
/// </summary>
public class PadController : MonoBehaviour {
	private ControllerPacket[] pads = { new ControllerPacket() };

	void Update () {
		ControllerPacket packet = pads[0];
		packet.leftStickX = Input.GetAxis("LeftX");
		packet.leftStickY = Input.GetAxis("LeftY");
		packet.rightStickX = Input.GetAxis("RightX");
		packet.rightStickY = Input.GetAxis("RightY");
	}

	public float getAnalog (int pad, ControllerAnalogs axis) {
		ControllerPacket packet = pads[pad];
		switch (axis) {
		case ControllerAnalogs.LEFTX:
			return packet.leftStickX;
		case ControllerAnalogs.LEFTY:
			return packet.leftStickY;
		case ControllerAnalogs.RIGHTX:
			return packet.rightStickX;
		default:
			return packet.rightStickY;
		}
	}
}
