/*
 * Every frame moves this object to x 0, y 0, z tube.height.
 */
using UnityEngine;
 
public class PositionAtEndOfTube : MonoBehaviour {
	public TubeGenerator tube;
	
	private void Update() {
		transform.position = new Vector3(0, 0, tube.height);	
	}
}
