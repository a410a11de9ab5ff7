using System.Collections.Generic;

[System.Serializable]
public class BeatData
{
	public List<BeatPoint> beatPoints;
}
