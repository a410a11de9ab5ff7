using System;
using UnityEngine;

public class CBoltNode
{
	public Vector3 point;
	public float radius;
	public Color color;

	/// <summary>
	/// only the point is set; radius stays 0 and color stays all zero until assigned
	/// </summary>
	public CBoltNode(Vector3 _point)
	{
		point = _point;
	}
}

public class CBolt
{
	public int index;
	public Transform t;
	public MeshFilter mf;
	public Mesh tempMesh;
	public Material material;

	public bool bActive;
	public bool builded;
	public bool selfRebuild;
	public float selfRebuildTime;

	public Vector3 from;
	public Vector3 to;
	public Transform p;
	public CBoltNode[] nodes;

	public bool trail;
	public int trailSegments;
	public bool prediction;
	public float dotFactor;
	public Vector3 windDirection;
	public bool windEnabled;

	public int endsColorIndex;
	public Color colorStart;
	public Color colorEnd;
	public float textureScale;

	public float step;
	public WidthType style;
	public float curvature;
	public float thickness;
	public float lifetime;
	public float pitch;
}
