/*
 * Static gizmo helper. DrawCrossHair draws three axis lines, each 2×size long and centred on
 * position.
 */
using UnityEngine;

public class EditorHelpers : MonoBehaviour
{
	/// <summary>
	/// Leaves Gizmos.color set to color for any gizmo calls made after it.
	/// </summary>
	public static void DrawCrossHair( Vector3 position, float size, Color color )
	{
		Gizmos.color = color;

		Gizmos.DrawLine( position + Vector3.left * size, position + Vector3.right * size );
		Gizmos.DrawLine( position + Vector3.down * size, position + Vector3.up * size );
		Gizmos.DrawLine( position + Vector3.forward * size, position + Vector3.back * size );
	}
}
