/*
 * Plays pooled sprite effects on game time: a pool of 32 sprites is claimed by CreateFx, placed at
 * a target transform with a chosen orientation, and stepped each Update through the In, Wait and
 * Out fade. Both the fade and a per-recipe drift are scaled by Global.use.gameTimeScale. Recipe
 * colours are read from Global.tunnel.config during Init, so that config has to be loaded first.
 * Fading goes through Global.tool.MeshColor.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Effector : MonoBehaviour
{
	private const int SpritesCount = 32;
	/// <summary>
	/// Used as a drift velocity for the orb effects, because offset is multiplied by deltaTime:
	/// -1.6 units per second along world z at time scale 1.
	/// </summary>
	private const float FxZoffset = -1.6f;
	
	Transform spritesRoot;
	Sprite[] sprites;
	
	public Dictionary<EffectFamily, Effect> spriteEffects;
	
	Transform spritePrefab;
	Transform tempt;
	
	Sprite GetFreeSprite()
	{
		return sprites.FirstOrDefault(_s => _s.status == Status.Free);
	}
	
	void EffectProcessor()
	{
		// gameTimeScale multiplies both the counter and the drift. At 0 every effect freezes, and
		// at 2 it plays twice as fast.
		foreach (Sprite spr in sprites)
		{		
			switch(spr.status)
			{
			case Status.Active:
				Global.tool.MeshColor(spr.mesh, Color.black);
				spr.counter = 0f;
				spr.t.localScale = new Vector3(spr.spriteRender.scale.x, spr.spriteRender.scale.x, 1f);
				spr.status = Status.In;
				spr.r.enabled = true;
				break;
				
			case Status.In:
				spr.counter += Time.deltaTime * (1f/spr.spriteRender.time.x) * Global.use.gameTimeScale;
				// Drift is added in world space, so it applies even to sprites parented to a
				// moving target.
				spr.t.position += spr.spriteRender.offset * Time.deltaTime * Global.use.gameTimeScale;
				Global.tool.MeshColor(spr.mesh, Color.Lerp(Color.black, spr.spriteRender.color, spr.counter));
				spr.t.localScale = Vector3.Lerp(new Vector3(spr.spriteRender.scale.x, spr.spriteRender.scale.x, 1f), new Vector3(spr.spriteRender.scale.y, spr.spriteRender.scale.y, 1f), spr.counter);
				if (spr.counter > 1f)
				{
					spr.counter = 0f;
					spr.status = Status.Wait;
				}
				break;
				
			case Status.Wait:
				spr.counter += Time.deltaTime * (1f/spr.spriteRender.time.y) * Global.use.gameTimeScale;
				spr.t.position += spr.spriteRender.offset * Time.deltaTime * Global.use.gameTimeScale;
				if (spr.counter > 1f)
				{
					spr.counter = 0f;
					spr.status = Status.Out;
				}
				break;
				
			case Status.Out:
				spr.counter += Time.deltaTime * (1f/spr.spriteRender.time.z) * Global.use.gameTimeScale;
				spr.t.position += spr.spriteRender.offset * Time.deltaTime * Global.use.gameTimeScale;
				Global.tool.MeshColor(spr.mesh, Color.Lerp(spr.spriteRender.color, Color.black, spr.counter));
				spr.t.localScale = Vector3.Lerp(new Vector3(spr.spriteRender.scale.y, spr.spriteRender.scale.y, 1f), new Vector3(spr.spriteRender.scale.z, spr.spriteRender.scale.z, 1f), spr.counter);
				if (spr.counter > 1f)
				{
					spr.counter = 0f;
					spr.status = Status.Free;
					// This also detaches sprites that were parented to a target under the Parent
					// orientation.
					spr.t.parent = spritesRoot;
					spr.t.localPosition = Vector3.zero;
					spr.r.enabled = false;
				}
				break;
			}
		}
	}
	
	public void CreateFx(Transform _t, SpriteOrienation _o, EffectFamily _family)
	{
		CreateFx (_t, _o, _family, 0);
	}
	
	/// <summary>
	/// The sprite is placed at the target's world position before any reparenting. Setting parent
	/// keeps that world position, so a Parent sprite starts on the target and then follows it.
	/// </summary>
	public void CreateFx(Transform _t, SpriteOrienation _o, EffectFamily _family, int _indexOffset)
	{
		foreach (SpriteRender spriteRender in spriteEffects[_family].spriteRenders)
		{
			Sprite sprite = GetFreeSprite();
			
			if (sprite == null) { Debug.Log("No more free spite hase founded"); return; }
			sprite.t.position = _t.position;
			// The layer comes from each recipe, because pooled sprites are created without one.
			sprite.go.layer = spriteRender.renderLayer;
			
			switch (_o)
			{
			case SpriteOrienation.None:
				sprite.t.rotation = Quaternion.identity;
				break;
				
			case SpriteOrienation.Rotate:
				// The target's local rotation is copied as the sprite's world rotation.
				sprite.t.rotation = _t.localRotation;
				break;
				
			case SpriteOrienation.Parent:
				// The sprite's rotation is not changed here.
				sprite.t.parent = _t;
				break;
			}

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
		// Orb recipes drift along FxZoffset, while the glow and flash recipes use a zero offset
		// and stay where they were placed.
		effect.spriteRenders.Add(new SpriteRender(57, Global.tunnel.config.colorPlayer, new Vector3(2.5f, 1.5f, 0.5f), FxZoffset * Vector3.forward, new Vector3(0.2f, 0f, 0.4f)));
		effect.spriteRenders.Add(new SpriteRender(58, Color.white, new Vector3(0.4f, 0.4f, 0f), FxZoffset * Vector3.forward, new Vector3(0.1f, 0f, 0.3f)));
		spriteEffects.Add(EffectFamily.OrbIn, effect);
		
		// OrbOut
		effect = new Effect();
		effect.spriteRenders.Add(new SpriteRender(40, Global.tunnel.config.colorPlayer, new Vector3(0.5f, 0.75f, 1.5f), FxZoffset * Vector3.forward, new Vector3(0.2f, 0f, 0.7f)));
		spriteEffects.Add(EffectFamily.OrbOut, effect);
		
		// MissedGlow
		effect = new Effect();
		effect.spriteRenders.Add(new SpriteRender(58, Global.tunnel.config.colorMissed, new Vector3(0.7f, 0.7f, 0.7f), Vector3.zero, new Vector3(0.2f, 0f, 0.4f)));
		spriteEffects.Add(EffectFamily.MissedGlow, effect);
		
		// ComboFlash In
		effect = new Effect();
		// Multiplying by 0.75 dims all four channels, alpha included. Both flash families draw on
		// the HUD layer.
		effect.spriteRenders.Add(new SpriteRender(60, 0.75f * Global.tunnel.config.colorPlayer, new Vector3(0.06f, 0.1f, 0.08f), Vector3.zero, new Vector3(0.05f, 0f, 0.4f), SpriteRenderLayer.HUD));
		effect.spriteRenders.Add(new SpriteRender(58, 0.75f * Global.tunnel.config.colorPlayer, new Vector3(0.4f, 0.5f, 0.4f), Vector3.zero, new Vector3(0.2f, 0f, 0.4f), SpriteRenderLayer.HUD));
		spriteEffects.Add(EffectFamily.ComboFlashUp, effect);
		
		// ComboFlash Out
		effect = new Effect();
		effect.spriteRenders.Add(new SpriteRender(60, 0.75f * Global.tunnel.config.colorMissed, new Vector3(0.06f, 0.1f, 0.08f), Vector3.zero, new Vector3(0.05f, 0f, 0.4f), SpriteRenderLayer.HUD));
		effect.spriteRenders.Add(new SpriteRender(58, 0.75f * Global.tunnel.config.colorMissed, new Vector3(0.4f, 0.5f, 0.4f), Vector3.zero, new Vector3(0.2f, 0f, 0.4f), SpriteRenderLayer.HUD));
		spriteEffects.Add(EffectFamily.ComboFlashDown, effect);
	}
	
	void SpritesInit()
	{
		sprites = new Sprite[SpritesCount];
		
		for ( int i = 0; i < SpritesCount; i++ )
		{
			// No layer is set here; CreateFx takes it from the recipe.
			tempt = (Transform)Instantiate(spritePrefab, Vector3.zero, Quaternion.identity);
			sprites[i] = new Sprite(tempt);
			sprites[i].t.parent = spritesRoot;
			sprites[i].r.enabled = false;
		}
	}
	
	public void Init()
	{
		spritePrefab = Resources.Load("objects/sprite", typeof(Transform)) as Transform;
		// The pool root is made at the world origin.
		spritesRoot = new GameObject("_sprites").transform;
		
		SpritesInit();
		EffectsInit();
	}
	
	void Update ()
	{
		EffectProcessor();
	}
}
