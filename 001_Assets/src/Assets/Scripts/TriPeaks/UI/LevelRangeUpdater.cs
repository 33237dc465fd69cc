/*
 * Labels a level range capped at the first bonus track's available levels: min 11, max 20 and 15
 * available show 11 - 15, while 11 available draws nothing.
 */
using UnityEngine;
using Ixviro.V1_0;

public class LevelRangeUpdater : MonoBehaviour
{
	public int minLevel;
	public int maxLevel;
	public TextField levelText;

	public void UpdateLevelRange(Dispatcher sender)
	{
		var numAvailableLevels = TripeaksGlobals.Inst.playfieldDataDB.bonusTracks[0].NumAvailableLevels;
		var actualMaxLevel = Mathf.Min(maxLevel, numAvailableLevels);
		if (actualMaxLevel > minLevel)
		{
			levelText.DrawLocalizedText(string.Format("{0} - {1}", minLevel, actualMaxLevel));
		}
	}
}
