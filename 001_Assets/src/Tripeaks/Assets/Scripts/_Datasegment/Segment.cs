using System;

[Serializable]
public class Segment : IComparable
{
	public string segmentType;
	public string segmentValue;
	public string segmentAggregationId;
	public int priority;

	// segments are queried in DESC order of priority
	public int CompareTo(object obj)
	{
		return ((Segment)obj).priority - priority;
	}
}
