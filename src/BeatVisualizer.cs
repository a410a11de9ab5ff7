/*
 * Runs short colour-and-scale effects on a fixed pool of 32 sprite objects. Init has to be called
 * before CreateFx or Update touch the pool: it loads the prefab, places a root at the child
 * _circleForSprites, fills the pool and registers the effect recipes. CreateFx claims one free
 * sprite for each SpriteRender in the requested family and marks it Active. Each frame, Update
 * moves every sprite through Active, In, Wait and Out back to Free, fading and scaling its mesh,
 * then puts it back under the root and hides it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class BeatVisualizer : MonoBehaviour
{
	private const int SpritesCount = 32;
	
	[System.NonSerialized]
	public Transform visPoint;

	Transform spritesRoot;
	Sprite[] sprites;
	
	public Dictionary<EffectFamily, Effect> spriteEffects;
	
	Transform spritePrefab;
	Transform tempt;
	
	Sprite GetFreeSprite()
	{
		// Scans the pool in order for a Free sprite and returns null once all 32 are busy.
		return sprites.FirstOrDefault(_s => _s.status == Status.Free);
	}
	
	/// <summary>
	/// Rewrites every vertex colour. Additive and Modulate combine with the colour already there,
	/// and Alpha changes only alpha and keeps RGB. A mesh with no vertex colours is logged and left
	/// as it is.
	/// </summary>
	void MeshColor(Mesh _mesh, Color32 _color, BlendType _blend)
	{		
		Color[] colors = _mesh.colors;
		
		if ( colors.Length == 0 ) { Debug.Log(_mesh.name + " has not vertex colors"); return; }
		
		for ( int i = 0; i < colors.Length; i++)
		{
			switch(_blend)
			{
			case BlendType.Replace:
				colors[i] = _color;
				break;
			case BlendType.Additive:
				colors[i] = colors[i] + _color;
				break;
			case BlendType.Modulate:
				colors[i] = colors[i] * _color;
				break;
			case BlendType.Alpha:
				colors[i].a = _color.a;
				break;
			}
		}
		_mesh.colors = colors;
	}
	
	void EffectProcessor()
	{
		// In each phase the counter runs from 0 to 1 at a rate of 1/duration. With time.x = 0.2,
		// In lasts about 0.2 s. A zero duration, such as the y value in every recipe here, makes
		// the rate infinite, so that phase ends on its first frame with a nonzero deltaTime.
		foreach (Sprite spr in sprites)
		{		
			switch(spr.status)
			{
			case Status.Active:
				// Sets the colour to black and the scale to its start value before the renderer is
				// switched on.
				MeshColor(spr.mesh, Color.black, BlendType.Replace);
				spr.counter = 0f;
				spr.t.localScale = new Vector3(spr.spriteRender.scale.x, spr.spriteRender.scale.x, 1f);
				spr.status = Status.In;
				spr.r.enabled = true;
				break;
				
			case Status.In:
				spr.counter += Time.deltaTime * (1f/spr.spriteRender.time.x);
				// Lerp clamps the counter to 1, so overshooting on the last frame does not push
				// colour or scale past their targets.
				MeshColor(spr.mesh, Color.Lerp(Color.black, spr.spriteRender.color, spr.counter), BlendType.Replace);
				spr.t.localScale = Vector3.Lerp(new Vector3(spr.spriteRender.scale.x, spr.spriteRender.scale.x, 1f), new Vector3(spr.spriteRender.scale.y, spr.spriteRender.scale.y, 1f), spr.counter);
				if (spr.counter > 1f)
				{
					spr.counter = 0f;
					spr.status = Status.Wait;
				}
				break;
				
			case Status.Wait:
				spr.counter += Time.deltaTime * (1f/spr.spriteRender.time.y);
				if (spr.counter > 1f)
				{
					spr.counter = 0f;
					spr.status = Status.Out;
				}
				break;
				
			case Status.Out:
				spr.counter += Time.deltaTime * (1f/spr.spriteRender.time.z);
				MeshColor(spr.mesh, Color.Lerp(spr.spriteRender.color, Color.black, spr.counter), BlendType.Replace);
				spr.t.localScale = Vector3.Lerp(new Vector3(spr.spriteRender.scale.y, spr.spriteRender.scale.y, 1f), new Vector3(spr.spriteRender.scale.z, spr.spriteRender.scale.z, 1f), spr.counter);
				if (spr.counter > 1f)
				{
					spr.counter = 0f;
					spr.status = Status.Free;
					// Puts the sprite back in the pool under the root at zero offset.
					spr.t.parent = spritesRoot;
					spr.t.localPosition = Vector3.zero;
					spr.r.enabled = false;
				}
				break;
			}
		}
	}

	public void CreateFx(Vector3 _pos, Quaternion _rot, EffectFamily _family)
	{
		CreateFx (_pos, _rot, _family, 0);
	}
	
	/// <summary>
	/// _indexOffset moves the atlas frame chosen for every sprite in the family. A family with no
	/// registered recipe throws on the dictionary lookup. If the pool runs out partway through, the
	/// sprites already claimed keep playing.
	/// </summary>
	public void CreateFx(Vector3 _pos, Quaternion _rot, EffectFamily _family, int _indexOffset)
	{
		foreach (SpriteRender spriteRender in spriteEffects[_family].spriteRenders)
		{
			Sprite sprite = GetFreeSprite();
			
			if (sprite == null) { Debug.Log("No more free spite hase founded"); return; }
			// This is local to the sprite's current parent, which is spritesRoot for a freed
			// sprite.
			sprite.t.localPosition = _pos;
			sprite.t.localRotation = _rot;
			sprite.spriteRender = spriteRender;
			sprite.atlas.Process(spriteRender.index + _indexOffset);
			sprite.status = Status.Active;
		}
	}
	
	void EffectsInit()
	{
		spriteEffects = new Dictionary<EffectFamily, Effect>();
		
		// OrbIn
		Effect effect;
		effect = new Effect();
		// The arguments are the atlas frame, colour, start/peak/end scales, offset and in/wait/out
		// durations in seconds.
		effect.spriteRenders.Add(new SpriteRender(57, Color.white, new Vector3(2.5f, 1.5f, 0.5f), Vector3.zero, new Vector3(0.2f, 0f, 0.4f)));
		effect.spriteRenders.Add(new SpriteRender(58, Color.white, new Vector3(0.4f, 0.4f, 0f), Vector3.zero, new Vector3(0.1f, 0f, 0.3f)));
		spriteEffects.Add(EffectFamily.OrbIn, effect);
		
		// OrbOut
		effect = new Effect();
		effect.spriteRenders.Add(new SpriteRender(40, Color.white, new Vector3(0.5f, 1f, 2f), Vector3.zero, new Vector3(0.2f, 0f, 0.7f)));
		spriteEffects.Add(EffectFamily.OrbOut, effect);
		
		// MissedGlow
		effect = new Effect();
		effect.spriteRenders.Add(new SpriteRender(58, Color.white, new Vector3(0.7f, 0.7f, 0.7f), Vector3.zero, new Vector3(0.2f, 0f, 0.4f)));
		spriteEffects.Add(EffectFamily.MissedGlow, effect);
	}
	
	void SpritesInit()
	{
		sprites = new Sprite[SpritesCount];
		
		for ( int i = 0; i < SpritesCount; i++ )
		{
			tempt = Instantiate(spritePrefab, Vector3.zero, Quaternion.identity) as Transform;
			sprites[i] = new Sprite(tempt);
			sprites[i].t.parent = spritesRoot;
			sprites[i].r.enabled = false;
			// Every pooled sprite is put on layer 9.
			sprites[i].go.layer = 9;
		}
	}
	
	public void Init()
	{
		spritePrefab = Resources.Load("objects/sprite", typeof(Transform)) as Transform;
		spritesRoot = new GameObject("_sprites").transform;
		// Needs a child named _circleForSprites, since Find returns null without one.
		spritesRoot.position = transform.Find("_circleForSprites").position;
		visPoint = new GameObject("_visPoint").transform;
		
		SpritesInit();
		EffectsInit();
	}

	void Update ()
	{
		EffectProcessor();
	}
}
