/*
 * Serializable record of one timeline event: its slot in the list, its sample position, its event
 * type and two float keys whose meaning depends on the type.
 */
using UnityEngine;

[System.Serializable]
public class EventPoint
{
	public int index;
	public int sample;
	public GameEventType type;
	public float keyFirst;
	public float keySecond;
	
	public EventPoint()
	{
		
	}
	
	public EventPoint(int _sample)
	{
		// -1 is outside every list slot.
		this.index = -1;
		this.sample = _sample;
		this.type = GameEventType.None;
		this.keyFirst = 0;
		this.keySecond = 0;
	}
	
	public EventPoint(int _index, int _sample, GameEventType _type, float _k1, float _k2)
	{
		this.index = _index;
		this.sample = _sample;
		this.type = _type;
		this.keyFirst = _k1;
		this.keySecond = _k2;
	}
	
	/// <summary>
	/// Copies field by field. Every field is a value, so the copy shares no state with _ep.
	/// </summary>
	public EventPoint(EventPoint _ep)
	{
		this.index = _ep.index;
		this.sample = _ep.sample;
		this.type = _ep.type;
		this.keyFirst = _ep.keyFirst;
		this.keySecond = _ep.keySecond;
	}
}
