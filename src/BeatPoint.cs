using UnityEngine;

[System.Serializable]
public class BeatPoint
{
	public int index;
	public int sample;
	public Profile profile;
	public Shape shape;
	public int angleIndex;
	
	public BeatPoint()
	{
		
	}
	
	/// <summary>
	/// a fresh recording: index -1 until a sort numbers it, Single profile, Circle shape, angle
	/// index 0
	/// </summary>
	public BeatPoint(int _sample)
	{
		this.index = -1;
		this.sample = _sample;
		this.profile = Profile.Single;
		this.shape = Shape.Circle;
		this.angleIndex = 0;
	}
	
	public BeatPoint(int _index, int _sample, Profile _profile, Shape _shape, int _angleIndex)
	{
		this.index = _index;
		this.sample = _sample;
		this.profile = _profile;
		this.shape = _shape;
		this.angleIndex = _angleIndex;
	}
	
	/// <summary>
	/// copies all five fields, so changing the copy leaves the source point unchanged
	/// </summary>
	public BeatPoint(BeatPoint _bp)
	{
		this.index = _bp.index;
		this.sample = _bp.sample;
		this.profile = _bp.profile;
		this.shape = _bp.shape;
		this.angleIndex = _bp.angleIndex;
	}
}
