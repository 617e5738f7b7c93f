/*
 * Fades a coin's texture color by its z position. It is transparent at nearDistance, opaque at
 * farDistance or beyond, and linear between.
 */
using UnityEngine;

public class CoinHider : MonoBehaviour
{
    public float farDistance= 3;
    public float nearDistance= 0.5f;

    void Update () {
        float distanceToCamera = transform.position.z;
        // With near 0.5 and far 3, z 1.75 gives (1.75−0.5)/2.5 = 0.5; values outside are clamped
        // to 0..1.
        float alpha = Mathf.Clamp01( (distanceToCamera-nearDistance) / (farDistance-nearDistance) );
        // At full opacity the material is left unchanged.
        if (alpha < 1)
        {
            Color startColor = renderer.material.GetColor("_TexColor");
            startColor.a = alpha;
            renderer.material.SetColor("_TexColor", startColor); 
        }
	}
}
