/*
 * Spins the object 30 degrees about the negative z axis every tenth of a second, about 300 degrees
 * per second, from each enable until StopAnimation.
 */
using UnityEngine;
using System.Collections;

public class LoadingCircle : MonoBehaviour {

	// Use this for initialization
	void OnEnable () {
        StartAnimation();
	}

    IEnumerator Animate() {
        while(true) {
            transform.Rotate(Vector3.back * 30);
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void StartAnimation() {
        StartCoroutine("Animate");
    }

    public void StopAnimation() {
        StopCoroutine("Animate");
    }
}
