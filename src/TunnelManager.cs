using System;
using UnityEngine;

public class TunnelManager : MonoBehaviour
{
	private const int SegmentsCount = 16;
	private const int CameraRingNumber = 1;
	private const float FlightSpeed = 10f;		// units a second at velocity 1, as Player counts its distance
	private const float NoiseScale = 0.05f;		// noise cells a unit of flight
	private const float BendAngle = 2f;			// degrees of bend a unit of amplitude

	public TunnelConfig config;
	public Transform tunnelPlanePrefab;

	[NonSerialized] public TunnelSegment[] seg;
	[NonSerialized] public float amplitude = 2f;
	[NonSerialized] public Material mat;
	[NonSerialized] public Vector3 cameraPosition;
	[NonSerialized] public float distance;

	bool inited;

	#region BUILD
	Mesh BuildSegmentMesh(int _index)
	{
		int n = config.sectorsCount;
		Vector3[] v = new Vector3[(n + 1) * 2];
		Vector2[] uv = new Vector2[v.Length];
		Color32[] c = new Color32[v.Length];
		int[] tris = new int[n * 6];

		float u = (float)(_index % config.segmentsPerU) / config.segmentsPerU;
		for (int i = 0; i <= n; i++)
		{
			float a = 2f * Mathf.PI * i / n;
			Vector3 ring = new Vector3(Mathf.Sin(a), Mathf.Cos(a), 0f) * config.radius;
			v[i * 2] = ring;
			v[i * 2 + 1] = ring + Vector3.forward * config.segmentWidth;
			uv[i * 2] = new Vector2(u, (float)i / n * config.tilesPerV);
			uv[i * 2 + 1] = new Vector2(u + 1f / config.segmentsPerU, (float)i / n * config.tilesPerV);
			c[i * 2] = Color.Lerp(config.colorStart, config.colorEnd, (float)_index / SegmentsCount);
			c[i * 2 + 1] = Color.Lerp(config.colorStart, config.colorEnd, (_index + 1f) / SegmentsCount);
		}

		// faces look inside
		for (int i = 0; i < n; i++)
		{
			tris[i * 6 + 0] = i * 2; tris[i * 6 + 1] = i * 2 + 2; tris[i * 6 + 2] = i * 2 + 1;
			tris[i * 6 + 3] = i * 2 + 1; tris[i * 6 + 4] = i * 2 + 2; tris[i * 6 + 5] = i * 2 + 3;
		}

		Mesh mesh = new Mesh();
		mesh.vertices = v;
		mesh.uv = uv;
		mesh.colors32 = c;
		mesh.triangles = tris;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	public void Init(SceneType _sceneType)
	{
		mat = new Material(Shader.Find("Tunnel"));
		mat.color = config.colorMain;

		Transform root = new GameObject("_tunnel").transform;
		seg = new TunnelSegment[SegmentsCount];
		for (int i = 0; i < SegmentsCount; i++)
		{
			GameObject go = new GameObject("_segment" + i);
			go.AddComponent<MeshFilter>().mesh = BuildSegmentMesh(i);
			go.AddComponent<MeshRenderer>().material = mat;
			seg[i] = new TunnelSegment(go.transform, Vector3.forward * config.segmentWidth * i, Quaternion.identity, root);
		}

		inited = true;
		Bend();
	}
	#endregion

	#region FLIGHT
	float Noise(float _along, float _lane)
	{
		return 2f * Mathf.PerlinNoise(_along, _lane) - 1f;
	}

	// each segment turns by the noise ahead of it; its far ring meets the next segment's near ring
	void Bend()
	{
		Vector3 pos = Vector3.zero;
		for (int i = 0; i < seg.Length; i++)
		{
			float along = (distance + config.segmentWidth * i) * NoiseScale + Global.use.random;
			float bend = amplitude * BendAngle;
			seg[i].noiseRotation = Quaternion.Euler(bend * Noise(along, 0f), bend * Noise(along, 10f), 0f);
			seg[i].t.position = pos;
			seg[i].t.rotation = seg[i].noiseRotation;
			pos += seg[i].noiseRotation * Vector3.forward * config.segmentWidth;
		}

		for (int i = 0; i < seg.Length - 1; i++)
		{
			Quaternion back = Quaternion.Inverse(seg[i].noiseRotation);
			for (int k = 0; k + 1 < seg[i].v.Length; k += 2)
				seg[i].v[k + 1] = back * (seg[i + 1].t.position + seg[i + 1].noiseRotation * seg[i].v[k] - seg[i].t.position);
			seg[i].mesh.vertices = seg[i].v;
		}

		cameraPosition = seg[CameraRingNumber].t.position;
	}

	void Update()
	{
		if (!inited) return;

		distance += FlightSpeed * Global.use.velocity * Global.use.gameTimeScale * Time.deltaTime;
		mat.mainTextureOffset = new Vector2(distance / (config.segmentWidth * config.segmentsPerU), 0f);
		Bend();
	}
	#endregion
}
