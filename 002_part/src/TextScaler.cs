using UnityEngine;

[RequireComponent(typeof(SpriteText))]
public class TextScaler : MonoBehaviour {
	
	public float maxTextLength = 5.0f;
	
	private SpriteText st;
	private Vector3 scale;
	
	void Awake(){
		st = this.GetComponent<SpriteText>();
		st.OnTextChanged += ScaleText;
		scale = this.transform.localScale;
	}
	
	private void ScaleText(){
		// Restores the original scale before measuring so repeated shrinks don't compound.
		transform.localScale = scale;
		
		if(renderer.bounds.size.x > maxTextLength){
			
			float s = maxTextLength / renderer.bounds.size.x;
			
			// A width of 10 with a maximum of 5 halves the original scale on every axis.
			transform.localScale = scale * s;
		}
	}
	
}
