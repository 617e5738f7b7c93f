// Stand-in for the EZ GUI library: sprites and sprite text. Nothing is drawn; colours and texts are
// kept, and a text's mesh is a quad as wide as its longest line, so its renderer's bounds grow with it.
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public abstract class SpriteRoot : MonoBehaviour
{
	public float width;

	private Color color = Color.white;

	public Color Color
	{
		set { SetColor(value); }
	}

	public void SetColor(Color c)
	{
		color = c;
	}
}

public class AutoSprite : SpriteRoot
{
}

public class PackedSprite : SpriteRoot
{
}

public class SpriteText : MonoBehaviour
{
	public float characterSize = 1f;
	public Color color = Color.white;

	private string text = "";

	public event Action OnTextChanged;

	public Color Color
	{
		get { return color; }
		set { color = value; }
	}

	public string Text
	{
		get { return text; }
		set
		{
			text = value;
			UpdateMesh();
			if (OnTextChanged != null)
				OnTextChanged();
		}
	}

	private void Awake()
	{
		UpdateMesh();
	}

	// One quad: characterSize per character of the longest line (colour tags such as
	// "RGBA(1,1,1,1)" are not shown) by characterSize per line.
	private void UpdateMesh()
	{
		MeshFilter filter = GetComponent<MeshFilter>();
		if (filter == null)
			filter = gameObject.AddComponent<MeshFilter>();
		if (GetComponent<MeshRenderer>() == null)
			gameObject.AddComponent<MeshRenderer>();

		string[] lines = Regex.Replace(text, @"RGBA\([^)]*\)", string.Empty).Split('\n');
		int longest = 0;
		foreach (string line in lines)
			longest = Math.Max(longest, line.Length);
		float w = characterSize * longest / 2f;
		float h = characterSize * lines.Length / 2f;

		Mesh mesh = new Mesh();
		mesh.vertices = new Vector3[] {
			new Vector3(-w, -h, 0f), new Vector3(w, -h, 0f), new Vector3(-w, h, 0f), new Vector3(w, h, 0f)
		};
		mesh.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
		filter.mesh = mesh;
	}
}
