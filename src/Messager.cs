/*
 * Keeps one text slot per MessageType under the HUD and moves it between a rest pose and out of
 * sight. CreateTextObject must run for a type first; UpdateText for a type with no slot does
 * nothing. The coroutine UpdateText plays the old text out with an effect, swaps text and scale,
 * then plays the new one in, with Place turning a 0..1 shown amount into alpha, scale, rotation or
 * offset from the rest values. Global.hud, Global.use.config and Global.tool must be set before
 * these run.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Message {
	public Transform t;
	public string text;
	public Color color;
	public float alpha;
	public Vector3 position;
	public Vector3 scale;
	public TextAnchor anchor;
}

public class Messager : MonoBehaviour {
	private const float SlideDistance = 0.1F;
	private const float TwistAngle = 90.0F;

	[NonSerialized] public Dictionary<MessageType, Message> messages = new Dictionary<MessageType, Message>();

	public void CreateTextObject (MessageType _type, Vector3 _position, TextAnchor _anchor) {
		CreateTextObject(_type, _position, 1.0F, _anchor);
	}

	/// <summary>
	/// Text object in front of the HUD camera
	/// </summary>
	public void CreateTextObject (MessageType _type, Vector3 _position, float _scale, TextAnchor _anchor) {
		Message message = new Message();
		message.t = new GameObject("_text" + _type).transform;
		message.t.parent = Global.hud.t;
		message.position = _position;
		message.scale = Vector3.one * _scale;
		message.anchor = _anchor;
		message.text = string.Empty;
		message.color = FlyingText.defaultColor;
		Place(message, TextEffect.Fade, 1.0F, 0.0F);

		messages[_type] = message;
	}

	public void UpdateText (MessageType _type, string _text) {
		Message message;
		if(messages.TryGetValue(_type, out message)) message.text = _text;
	}

	public void UpdateText (MessageType _type, string _text, Color _color) {
		Message message;
		if(!messages.TryGetValue(_type, out message)) return;
		message.text = _text;
		message.color = _color;
	}

	public IEnumerator UpdateText (MessageType _type, string _text, TextEffect _effect, float _delay, float _timeOut, float _timeIn) {
		return UpdateText(_type, _text, _effect, _delay, _timeOut, _timeIn, -1.0F);
	}

	/// <summary>
	/// Takes the old text out and brings the new one in; a negative scale keeps the scale
	/// </summary>
	public IEnumerator UpdateText (MessageType _type, string _text, TextEffect _effect, float _delay, float _timeOut, float _timeIn, float _scale) {
		Message message;
		if(!messages.TryGetValue(_type, out message)) yield break;

		// With skipFlyingText no delay or animation plays; only the final set below runs.
		if(!Global.use.config.skipFlyingText) {
			yield return new WaitForSeconds(_delay);

			// The out phase turns by +angle and the in phase by -angle: with 90, TwistLeft leaves
			// toward 90° and comes back from -90°, while Move leaves to the left and enters from
			// the right.
			float angle = Global.use.config.randomTwistAngle ? UnityEngine.Random.Range(0.0F, 360.0F) : TwistAngle;

			// t gains deltaTime over the phase time each frame, so 0.5 s at 60 fps takes 30
			// frames; a time of 0 gives infinity or NaN, ending the phase after one pass.
			for (float t = 0.0F; t < 1.0F; ) {
				t += Time.deltaTime / _timeOut;
				Place(message, _effect, 1.0F - Mathf.Clamp01(t), angle);
				yield return 0;
			}

			message.text = _text;
			if(_scale >= 0) message.scale = Vector3.one * _scale;

			for (float t = 0.0F; t < 1.0F; ) {
				t += Time.deltaTime / _timeIn;
				Place(message, _effect, Mathf.Clamp01(t), -angle);
				yield return 0;
			}
		}

		message.text = _text;
		if(_scale >= 0) message.scale = Vector3.one * _scale;
		Place(message, _effect, 1.0F, 0.0F);
	}

	// _shown: 1 at rest, 0 out of sight; _side: which way the effect goes
	private void Place (Message _message, TextEffect _effect, float _shown, float _side) {
		float away = 1.0F - Global.tool.FadeEase(_shown, EaseType.InOut);

		// Every property is reset to rest first, so each effect changes only its own.
		_message.alpha = 1.0F;
		_message.t.localPosition = _message.position;
		_message.t.localRotation = Quaternion.identity;
		_message.t.localScale = _message.scale;

		switch (_effect) {
			case TextEffect.Fade: _message.alpha = 1.0F - away; break;
			case TextEffect.Zoom: _message.t.localScale = _message.scale * (1.0F - away); break;
			case TextEffect.TwistLeft: _message.t.localRotation = Quaternion.Euler(0, 0, _side * away); break;
			case TextEffect.TwistRight: _message.t.localRotation = Quaternion.Euler(0, 0, -_side * away); break;
			case TextEffect.Move: _message.t.localPosition = _message.position - Vector3.right * Mathf.Sign(_side) * SlideDistance * away; break;
			case TextEffect.Bounce: _message.t.localPosition = _message.position + Vector3.right * Mathf.Sign(_side) * SlideDistance * away; break;
		}
	}
}
