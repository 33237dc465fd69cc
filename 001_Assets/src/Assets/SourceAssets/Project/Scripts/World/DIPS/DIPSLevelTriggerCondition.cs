/*
 * One level range per track; maxLevel 0 leaves the range open above.
 */
using System;

[Serializable]
public class DIPSLevelTriggerCondition
{
    public int trackId;
    public int minLevel;
    public int maxLevel;
}
