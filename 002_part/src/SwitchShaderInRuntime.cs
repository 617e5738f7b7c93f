/*
 * Replaces this renderer's material with runtimeMaterial when the object wakes.
 */
using UnityEngine;

public class SwitchShaderInRuntime : MonoBehaviour {

	public Material runtimeMaterial;

	void Awake(){
		this.renderer.material = runtimeMaterial;
	}
}
