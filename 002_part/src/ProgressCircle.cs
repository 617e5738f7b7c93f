using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MeshRenderer))]
public class ProgressCircle : MonoBehaviour {

	Mesh mesh;
	List<Vector3> vertices = new List<Vector3>();
	List<int> triangles = new List<int>();
	List<Vector2> uvs = new List<Vector2>();
	
	public float _progress = 1.0f;
	public float progress{
		get { return _progress; }
		set {
			_progress = value;
			CreateMesh();
		}
	}
	
	void Start () {
		CreateMesh();
	}
	
	/// <summary>
	/// Builds a triangle fan from the centre; points every quarter turn up to the progress, plus a
	/// final point exactly at the progress so partial arcs end cleanly.
	/// </summary>
	void CreateMesh(){
		if (mesh) Destroy(mesh);
		mesh = new Mesh();
		
		vertices.Clear();
		vertices.Add(Vector3.zero);
		
		for(float i=0; i<=_progress; i+=0.25f){
			vertices.Add(CalcVertex(i));
		}
		vertices.Add(CalcVertex(_progress));
		
		// Each fan triangle uses the centre and two consecutive rim points, so it begins at the
		// second rim vertex.
		int v = 2; //where the second triangle starts
		triangles.Clear();
		
		for(; v < vertices.Count; v++){
			triangles.Add(0);
			triangles.Add(v-1);
			triangles.Add(v);
		}
		
		PlanarMapping();
		
		mesh.vertices = vertices.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.uv = uvs.ToArray();
		GetComponent<MeshFilter>().mesh = mesh;
	}
	
	//this function converts the progress into an angle, converts the angle into a point on the meridian of the circle
	//the coordinates of the circle are i,j as the z one is ignored due to the subsequent trigonometry
	Vector3 CalcVertex(float angleFactor){
		float sin = Mathf.Sin(angleFactor * 360.0f * Mathf.Deg2Rad);
		float cos = Mathf.Cos(angleFactor * 360.0f * Mathf.Deg2Rad);
		
		return new Vector3(sin, cos, 0);
	}
	
	void PlanarMapping(){
		uvs.Clear();
		
		foreach(Vector3 v in vertices){
			// Maps the unit circle from [-1,1] into texture space [0,1].
			uvs.Add(new Vector2(v.x * 0.5f + 0.5f, v.y * 0.5f + 0.5f));
		}
	}
}
