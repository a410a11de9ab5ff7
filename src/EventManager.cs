/*
 * Fires timed track events as audio playback passes their sample positions. Init starts a
 * coroutine that reads timeSamples from Global.snd.src[0] every frame and hands it to
 * ProcessEvents. ProcessEvents moves a cursor through the track's event list. ResetEvents moves
 * the cursor after a jump in playback. The cursor assumes the list is ordered by sample.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EventManager : MonoBehaviour
{
	[System.NonSerialized] public int currentEventPointAdress = 0;
	[System.NonSerialized] public int previousSample = 0;
	[System.NonSerialized] public bool isEnabled = false;
	public bool debug = false;
	
	string GetMessageText(MessageType _type, float _key)
	{
		switch(_type)
		{
		case MessageType.TrackAuthor:
			// A positive second key shows the text. Anything else gives an empty string.
			return _key > 0f ? Global.snd.track.data.alias : string.Empty;
			
		case MessageType.TrackName:
			return _key > 0f ? Global.snd.track.data.name : string.Empty;
			
		default:
			return "undefined message";
		}
	}
	
	void FireEvent(EventPoint _e)
	{
		if (debug)
		{
			Debug.Log ("FireEvent " + _e.type + " key#1: " + _e.keyFirst + " key#2: " + _e.keySecond);
		}
		
		switch (_e.type)
		{
		case GameEventType.None:
			break;
			
		case GameEventType.FinishTrack:
			StartCoroutine(Game.my.FinishTrack());
			break;
			
		case GameEventType.Text:
			StartCoroutine(Global.msg.UpdateText((MessageType) _e.keyFirst, GetMessageText((MessageType) _e.keyFirst, _e.keySecond), TextEffect.Fade, 0f, 0.3f, 0.3f, Global.snd.track.nameScale));
			break;
			
		case GameEventType.Note:
			// The first key is truncated to an int and used as an index into Global.dat.notes.
			StartCoroutine(Global.msg.UpdateText(MessageType.Note, Global.dat.notes[(int) _e.keyFirst], TextEffect.Fade, 0f, 0.3f, 0.3f, 1f));
			break;
		}
	}
	
	/// <summary>
	/// Points the cursor at the first event strictly after _sample, so an event at exactly _sample
	/// counts as already passed. With events at 0, 100 and 200 and _sample 100, the cursor becomes
	/// 2. If no event is later, the cursor equals Count and nothing fires.
	/// </summary>
	public void ResetEvents(int _sample)
	{
		currentEventPointAdress = Global.snd.track.eventData.eventPoints.Count;
		previousSample = _sample;
		
		for ( int i = 0; i < Global.snd.track.eventData.eventPoints.Count; i++ )
		{
			if (Global.snd.track.eventData.eventPoints[i].sample > _sample)
			{
				currentEventPointAdress = i;
				break;
			}
		}
	}
	
	void ProcessEvents(int _sample)
	{
		// Fires at most one event per frame, so several events that fall due together go out on
		// following frames.
		if ( currentEventPointAdress < Global.snd.track.eventData.eventPoints.Count &&
			_sample >= Global.snd.track.eventData.eventPoints[currentEventPointAdress].sample)
		{
			FireEvent(Global.snd.track.eventData.eventPoints[currentEventPointAdress]);
			currentEventPointAdress++;
		}
		
		// Playback moving backwards, such as a loop, sends the cursor back to 0, so events fire
		// again as playback passes them. This check runs after the firing check.
		if (previousSample > _sample)
		{
			currentEventPointAdress = 0;
		}
		
		previousSample = _sample;
	}
	
	public void Init()
	{
		StartCoroutine(EventUpdate());
	}
	
	IEnumerator EventUpdate()
	{
		isEnabled = true;
		
		while (isEnabled)
		{
			ProcessEvents(Global.snd.src[0].timeSamples);
			// Resumes on the next frame. Setting isEnabled to false ends the loop.
			yield return 0;
		}
	}
}
