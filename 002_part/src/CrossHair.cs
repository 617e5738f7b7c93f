/*
 * Draws a small magenta crosshair gizmo at this object's position.
 */
using UnityEngine;

public class CrossHair : MonoBehaviour
{
	private void OnDrawGizmos()
	{
		EditorHelpers.DrawCrossHair( transform.position, 0.1f, Color.magenta );
	}
}
