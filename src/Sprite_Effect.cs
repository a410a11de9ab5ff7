/*
 * Data types for pooled sprite effects. Sprite wraps one spawned sprite object with its cached
 * components and its animation state. Effect groups the SpriteRender recipes that play together.
 * SpriteRender holds one sprite's frame, colour, scale, drift, timing and layer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class Sprite
{
	public Status status;
		
	public GameObject go;
	public Transform t;
	public AtlasPlane atlas;
	public Renderer r;
	public Mesh mesh;
	public Color32 color;
	public SpriteRender spriteRender;
	public SpriteOrienation orientation;
	public float counter;
	
	/// <summary>
	/// Starts Free. The transform has to carry an AtlasPlane, a renderer and a MeshFilter.
	/// MeshFilter.mesh gives this instance its own mesh, so colour changes stay on this sprite.
	/// </summary>
	public Sprite(Transform _t)
	{
		status = Status.Free;
		t = _t;
		go = t.gameObject;
		atlas = t.GetComponent<AtlasPlane>();
		r = t.renderer;
		mesh = t.GetComponent<MeshFilter>().mesh;
	}
}

[System.Serializable]
public class Effect
{
	public int spriteIndexOffset;
	public List<SpriteRender> spriteRenders;
	
	public Effect()
	{
		spriteIndexOffset = 0;
		spriteRenders = new List<SpriteRender>();
	}
}

/// <summary>
/// scale x, y and z are the start, peak and end sizes, and time x, y and z are the in, wait and out
/// durations in seconds.
/// </summary>
[Serializable]
public class SpriteRender
{
	public int index;
	public Color32 color;
	public Vector3 scale;
	public Vector3 offset;
	public Vector3 time;
	public Vector3 counter;	
	/// <summary>
	/// The two constructors differ only in this field: the short one leaves it at 0, and the long
	/// one uses the layer enum's int value.
	/// </summary>
	public int renderLayer;
	
	public SpriteRender(int _i, Color32 _c, Vector3 _scale, Vector3 _offset, Vector3 _time)
	{
		index = _i;
		color = _c;
		scale = _scale;
		offset = _offset;
		time = _time;
		counter = Vector3.zero;
		renderLayer = 0;
	}
	
	public SpriteRender(int _i, Color32 _c, Vector3 _scale, Vector3 _offset, Vector3 _time, SpriteRenderLayer _layer)
	{
		index = _i;
		color = _c;
		scale = _scale;
		offset = _offset;
		time = _time;
		counter = Vector3.zero;
		renderLayer = (int) _layer;
	}
}
