/*
 * Keeps one scene marker in step with one BeatPoint, turning the marker's position into a sample
 * index and back through BeatManager.mgr and rounding samples to multiples of samplesInSubStep.
 * The edit methods write the marker's data into BeatManager's beat list at beatPoint.index, then
 * sort and save that list. PlaceBeatBlocks hangs child blocks around the marker. Awake caches t
 * and the block spacing, so it has to run before any other method here.
 */
using UnityEngine;

public class BeatMarker : MonoBehaviour
{
	Transform t;
	
	[System.NonSerialized]
	public float time;
	
	public BeatPoint beatPoint;
	
	int min, max;
	float blockStep;
	float blockPosStart;
	int index;
	
	/// <summary>
	/// Rounds to the nearest multiple of samplesInSubStep, with ties going up. With a step of 100,
	/// sample 149 gives min 100 and max 200, and 49 &lt; 51 picks 100. Sample 150 picks 200. An
	/// exact multiple such as 200 stays 200, because max is always the next multiple up.
	/// </summary>
	void SnapPoint()
	{
		min = beatPoint.sample / BeatManager.mgr.samplesInSubStep * BeatManager.mgr.samplesInSubStep;
		max = (beatPoint.sample + BeatManager.mgr.samplesInSubStep) / BeatManager.mgr.samplesInSubStep * BeatManager.mgr.samplesInSubStep;
		beatPoint.sample = (beatPoint.sample - min) < (max - beatPoint.sample) ? min : max;
	}
	
	/// <summary>
	/// The sign of _i moves the point one sub-step down or up after snapping, and zero only snaps.
	/// With a step of 100, sample 200 goes to 199/100*100 = 100, or up to 300. At sample 0,
	/// stepping down stays at 0, because -1/100 truncates to 0.
	/// </summary>
	public void OffsetPoint(int _i)
	{
		beatPoint.sample = BeatManager.mgr.GetSampleFromPosition(t.position);
		SnapPoint();
		
		if (_i < 0)
		{
			min = (beatPoint.sample - 1) / BeatManager.mgr.samplesInSubStep * BeatManager.mgr.samplesInSubStep;
			beatPoint.sample = min;
			SnapPoint();
		}
		else if (_i > 0)
		{
			max = (beatPoint.sample + BeatManager.mgr.samplesInSubStep) / BeatManager.mgr.samplesInSubStep * BeatManager.mgr.samplesInSubStep;
			beatPoint.sample = max;
			SnapPoint();
		}
		
		t.position = BeatManager.mgr.GetPositionFromSample (beatPoint.sample);
	}
	
	public void UpdateBeatPointData(BeatPoint _bp)
	{
		// The sample is read again from the marker's position without snapping, so the transform
		// is what ends up in the stored point.
		beatPoint.sample = BeatManager.mgr.GetSampleFromPosition(t.position);
		_bp.sample = beatPoint.sample;
		_bp.angleIndex = beatPoint.angleIndex;
		_bp.shape = beatPoint.shape;
		_bp.profile = beatPoint.profile;
	}
	
	public void UpdateBeatPoint()
	{
		// beatPoint.index has to match this point's slot in the beat list. The marker refresh runs
		// last, after the list has been sorted and saved.
		UpdateBeatPointData (BeatManager.mgr.beatData.beatPoints[beatPoint.index]);
		BeatManager.mgr.SortBeatData();
		BeatManager.mgr.SaveBeatData();
		BeatManager.mgr.RefreshBeatMarkers();
	}
	
	public void CloneBeatPoint()
	{
		BeatManager.mgr.AddBeatPoint(beatPoint, t.position);
		BeatManager.mgr.SortBeatData();
		BeatManager.mgr.SaveBeatData();
	}
	
	public void RemoveBeatPoint()
	{
		// Looks up the object at the marker's slot and removes that object from the list.
		BeatManager.mgr.beatData.beatPoints.Remove(BeatManager.mgr.beatData.beatPoints[beatPoint.index]);
		BeatManager.mgr.SortBeatData();
		BeatManager.mgr.SaveBeatData();
		Destroy(t.gameObject);
	}
	
	public void PlaceBeatBlocks()
	{		
		// The profile, cast to int, is the number of blocks, spread evenly over 12 angle slots.
		// With angleIndex 3 and profile 4 the slots are 3, 6, 9 and 0.
		for ( int i = 0; i < (int) beatPoint.profile; i++ )
		{
			Transform thisPoint = Instantiate(BeatManager.mgr.beatBlockPrefab, Vector3.zero, Quaternion.identity) as Transform;
			thisPoint.parent = t;
			
			BeatManager.mgr.LockMeInScene(thisPoint);
			
			index = (beatPoint.angleIndex + i * 12 / (int) beatPoint.profile) % 12;
			thisPoint.localPosition = new Vector3(blockPosStart - index * blockStep, 0, 0);
			
			// Gives the same value on every pass. Sample time is rounded up to hundredths: 44101
			// at 44100 Hz is about 1.000023 s, which becomes 1.01.
			time = (float)beatPoint.sample / BeatManager.mgr.srcMain.clip.frequency;
			time = Mathf.Ceil(time * 100) * 0.01f;
		}
	}
	
	void Awake ()
	{
		t = transform;
		blockStep = 0.0625f;
		// Comes to 0.34375, so slot 0 sits at x = 0.34375 and slot 11 at -0.34375, which centres
		// the twelve slots on the marker.
		blockPosStart = 6 * blockStep - 0.5f * blockStep;
	}
}
