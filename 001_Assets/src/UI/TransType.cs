namespace Src.Managers
{
	// The transition shown between two screens.
	public enum TransType
	{
		NONE,
		CLOUDS,
		IRIS,
	}
}
