using System.Collections.Generic;

[System.Serializable]
public class EventData
{
	public List<EventPoint> eventPoints;
}
