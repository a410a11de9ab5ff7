/*
 * Ties a scene marker to one EventPoint. The marker's position is turned into a sample through
 * BeatManager.mgr and snapped to multiples of samplesInSubStep. The result is written into
 * BeatManager's event list at eventPoint.index, and the list is then sorted and saved.
 */
using UnityEngine;

public class EventMarker : MonoBehaviour
{
	Transform t;
	
	public EventPoint eventPoint;
	
	int min, max;
	int index;
	
	/// <summary>
	/// Nearest multiple of samplesInSubStep, with ties going up: with a step of 100, sample 150
	/// becomes 200.
	/// </summary>
	void SnapPoint()
	{
		min = eventPoint.sample / BeatManager.mgr.samplesInSubStep * BeatManager.mgr.samplesInSubStep;
		max = (eventPoint.sample + BeatManager.mgr.samplesInSubStep) / BeatManager.mgr.samplesInSubStep * BeatManager.mgr.samplesInSubStep;
		eventPoint.sample = (eventPoint.sample - min) < (max - eventPoint.sample) ? min : max;
	}
	
	/// <summary>
	/// Moves one sub-step in the direction of _i's sign after snapping. Stepping down from sample 0
	/// stays at 0, because -1 divided by the step truncates to 0.
	/// </summary>
	public void OffsetPoint(int _i)
	{
		eventPoint.sample = BeatManager.mgr.GetSampleFromPosition(t.position);
		SnapPoint();
		
		if (_i < 0)
		{
			min = (eventPoint.sample - 1) / BeatManager.mgr.samplesInSubStep * BeatManager.mgr.samplesInSubStep;
			eventPoint.sample = min;
			SnapPoint();
		}
		else if (_i > 0)
		{
			max = (eventPoint.sample + BeatManager.mgr.samplesInSubStep) / BeatManager.mgr.samplesInSubStep * BeatManager.mgr.samplesInSubStep;
			eventPoint.sample = max;
			SnapPoint();
		}
		
		t.position = BeatManager.mgr.GetPositionFromSample (eventPoint.sample);
	}
	
	public void UpdateEventPointData(EventPoint _ep)
	{
		eventPoint.sample = BeatManager.mgr.GetSampleFromPosition(t.position);
		// The unsnapped sample from the position is stored. The target keeps its own index.
		_ep.sample = eventPoint.sample;
		
		_ep.type = eventPoint.type;
		_ep.keyFirst = eventPoint.keyFirst;
		_ep.keySecond = eventPoint.keySecond;
	}
	
	public void UpdateEventPoint()
	{
		// eventPoint.index has to match the point's slot. Markers are refreshed only after the
		// sort and save.
		UpdateEventPointData (BeatManager.mgr.eventData.eventPoints[eventPoint.index]);
		BeatManager.mgr.SortEventData();
		BeatManager.mgr.SaveEventData();
		BeatManager.mgr.RefreshEventMarkers();
	}
	
	public void CloneEventPoint()
	{
		BeatManager.mgr.AddEventPoint(eventPoint, t.position);
		BeatManager.mgr.SortEventData();
		BeatManager.mgr.SaveEventData();
	}
	
	public void RemoveEventPoint()
	{
		// With no Equals override, Remove deletes this exact object from the list.
		BeatManager.mgr.eventData.eventPoints.Remove(BeatManager.mgr.eventData.eventPoints[eventPoint.index]);
		BeatManager.mgr.SortEventData();
		BeatManager.mgr.SaveEventData();
		Destroy(t.gameObject);
	}
	
	void Awake ()
	{
		t = transform;
	}
}
