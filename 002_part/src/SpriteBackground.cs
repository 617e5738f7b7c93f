/*
 * Builds a rounded-corner background as a nine-slice mesh with a 4×4 vertex grid in the XZ plane
 * and one vertex color throughout; it also runs in edit mode. CreateMesh rebuilds the whole mesh
 * on each call, and SetColor stores a color and rebuilds. When parentButton is set, a press
 * switches to activeColor and a release or tap switches back to normalColor.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent (typeof(MeshRenderer))]
public class SpriteBackground : MonoBehaviour{

	
	/// <summary>
	/// The width of the border rows and columns in local units; at more than half of spriteSize on
	/// an axis, the inner vertices cross.
	/// </summary>
	public float cornerRadius = 1.5f;
	public Vector2 spriteSize = new Vector2(10, 10);

	private Mesh mesh;

	public UIButton parentButton;
	private POINTER_INFO pi;

	public Color normalColor = Color.white;
	public Color activeColor = Color.blue;

	public Color color = Color.white;
	public void CreateMesh(){
		// The mesh is reused, so repeated SetColor calls do not allocate new meshes.
		if (mesh == null)
			mesh = new Mesh();
		
		//Create the vertices
		Vector3[] verts = new Vector3[16];
		
		// Sets column x by vertex index modulo 4; with a size of 10 and a radius of 1.5, the
		// columns sit at -5, -3.5, 3.5 and 5.
		verts = SetVerts(true, -spriteSize.x/2, new int[]{0, 4, 8, 12}, verts);
		verts = SetVerts(true, -spriteSize.x/2 + cornerRadius, new int[]{1, 5, 9, 13}, verts);
		verts = SetVerts(true, spriteSize.x/2 - cornerRadius, new int[]{2, 6, 10, 14}, verts);
		verts = SetVerts(true, spriteSize.x/2, new int[]{3, 7, 11, 15}, verts);
		
		// Rows go into z, not y: for a height of 10 they run 5, 3.5, -3.5 and -5 from the top.
		verts = SetVerts(false, spriteSize.y / 2, new int[]{0, 1, 2, 3}, verts);
		verts = SetVerts(false, spriteSize.y / 2 - cornerRadius, new int[]{4, 5, 6, 7}, verts);
		verts = SetVerts(false, -spriteSize.y / 2 + cornerRadius, new int[]{8, 9, 10, 11}, verts);
		verts = SetVerts(false, -spriteSize.y /2 , new int[]{12, 13, 14, 15}, verts);
		
		//Creating the triangles
		int[] tris = new int[]{
			0, 1, 5,
			1, 2, 6, 
			2, 3, 7,
			
			4, 5, 9,
			5, 6, 10, 
			6, 7, 11,
			
			8, 9, 13,
			9, 10, 14,
			10, 11, 15,
			
			5, 4, 0,
			6, 5, 1,
			7, 6, 2,
			
			9, 8, 4,
			10, 9, 5,
			11, 10, 6,
			
			13, 12, 8,
			14, 13, 9,
			15, 14, 10 
		};
		
		//Create the uvs
		Vector2[] uvws = new Vector2[16];
		
		// The UV columns 0, 0.45, 0.55 and 1 give each border 45% of the texture, so only the
		// central tenth stretches as the mesh grows; v runs from 0 on the top row to 1 on the
		// bottom.
		uvws = SetUvs(true, 0f, new int[]{0, 4, 8, 12}, uvws);
		uvws = SetUvs(true, 0.45f, new int[]{1, 5, 9, 13}, uvws);
		uvws = SetUvs(true, 0.55f, new int[]{2, 6, 10, 14}, uvws);
		uvws = SetUvs(true, 1f, new int[]{3, 7, 11, 15}, uvws);
		
		uvws = SetUvs(false, 0f, new int[]{0, 1, 2, 3}, uvws);
		uvws = SetUvs(false, 0.45f, new int[]{4, 5, 6, 7}, uvws);
		uvws = SetUvs(false, 0.55f, new int[]{8, 9, 10, 11}, uvws);
		uvws = SetUvs(false, 1f, new int[]{12, 13, 14, 15}, uvws);
		
		mesh.vertices = verts;
		// Each of the nine grid cells becomes two triangles; for example, cell 0-1-5-4 becomes
		// (0,1,5) and (5,4,0).
		mesh.triangles = tris;
		mesh.uv = uvws;
		
		mesh.colors = SetVertexColors();
		
		// Throws if the object has no MeshFilter, because the attribute only requires a
		// MeshRenderer.
		this.GetComponent<MeshFilter>().mesh = mesh;
	}
	
	private Vector2[] SetUvs(bool isX, float val, int[] indexes, Vector2[] uvws){
		for(int i = 0; i < indexes.Length; i++){
			if(isX){
				uvws[indexes[i]] = new Vector2(val, uvws[indexes[i]].y);
			}
			else{
				uvws[indexes[i]] = new Vector2(uvws[indexes[i]].x, val);
			}
		}
		
		return uvws;
	}
	
	private Vector3[] SetVerts(bool isX, float val, int[] indexes, Vector3[] vertices){
		for(int i = 0; i < indexes.Length; i++){
			if(isX){
				vertices[indexes[i]] = new Vector3(val, vertices[indexes[i]].y, vertices[indexes[i]].z);
			}
			else{
				// When isX is false the value goes into z and y is kept.
				vertices[indexes[i]] = new Vector3(vertices[indexes[i]].x, vertices[indexes[i]].y, val);
				
			}
		}
		
		return vertices;
	}
	
	private Color[] SetVertexColors(){
		Color[] colors = new Color[16];
		
		for(int i = 0; i < 16; i++){
			colors[i] = color;
		}
		
		return colors;
	}
	
	void Start(){
		CreateMesh();
		
		if(parentButton != null){
			parentButton.AddInputDelegate(InputDelegate);
		}
	}

	
	public void SetColor(Color col){
		color = col;
		CreateMesh();
	}

	private void InputDelegate(ref POINTER_INFO info){
		// A press shows activeColor, and release, release-off or tap restores normalColor.
		if(info.evt == POINTER_INFO.INPUT_EVENT.PRESS){
			SetColor(activeColor);
		}
		else if(info.evt == POINTER_INFO.INPUT_EVENT.RELEASE
			|| info.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF
			|| info.evt == POINTER_INFO.INPUT_EVENT.TAP
			){
			SetColor(normalColor);
		}
	}
}
