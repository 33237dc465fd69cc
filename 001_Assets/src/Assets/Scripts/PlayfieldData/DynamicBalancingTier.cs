using System;

[Serializable]
public class DynamicBalancingTier
{
	// the tier is used once the level has been failed this many times
	public int fails;

	public int tikiRedMin;
	public int tikiRedMax;
	public int tikiRedChance;
	public int tikiBlackMin;
	public int tikiBlackMax;
	public int tikiBlackChance;
	public int tikiGoldenMin;
	public int tikiGoldenMax;
	public int tikiGoldenChance;
	public int tikiBlossomMin;
	public int tikiBlossomMax;
	public int tikiBlossomChance;
	public int tikiVolcanoMin;
	public int tikiVolcanoMax;
	public int tikiVolcanoChance;
}
