using UnityEngine;

public class AtlasPlane : MonoBehaviour
{
	private const int GridSize = 8;	// cells on a side of the square atlas
	
	public int spriteIndex;
	
	//! Applies the current cell to the mesh's uv: each vertex takes the corner on its side of the quad
	public void Process()
	{
		// .mesh gives this object its own mesh instance, so objects sharing the asset are not
		// changed
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		Vector3[] vertices = mesh.vertices;
		Vector2[] uv = new Vector2[vertices.Length];
		
		Vector3 center = Vector3.zero;
		// center is the vertex average; a vertex below or left of it takes the cell's low edge,
		// otherwise the high edge
		foreach (Vector3 v in vertices) center += v / vertices.Length;
		
		float cell = 1f / GridSize;
		// rows count from the top; e.g. index 10: column 2, row 1, corner (0.25, 0.75)
		Vector2 corner = new Vector2(spriteIndex % GridSize * cell, 1f - (spriteIndex / GridSize + 1) * cell);
		
		for (int i = 0; i < vertices.Length; i++)
			uv[i] = corner + new Vector2(vertices[i].x < center.x ? 0 : cell, vertices[i].y < center.y ? 0 : cell);
		
		mesh.uv = uv;
	}
	
	public void Process(int _index)
	{
		spriteIndex = _index;
		Process();
	}
	
	public void Process(int _index, Color _color)
	{
		Process(_index);
		Process(_color);
	}
	
	public void Process(Color _color)
	{
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		Color[] colors = new Color[mesh.vertexCount];
		for (int i = 0; i < colors.Length; i++) colors[i] = _color;
		mesh.colors = colors;
	}
}
