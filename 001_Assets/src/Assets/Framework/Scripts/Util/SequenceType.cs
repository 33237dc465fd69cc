// How a sequence's waits count time: Normal in game time, the others in real time.
public enum SequenceType
{
	Normal,
	RealTime,
	LongtimeNet,
}

public enum TimeCategory
{
	Game,
	Real,
}
