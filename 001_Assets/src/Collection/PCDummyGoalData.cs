/*
 * A placeholder goal definition whose progress record is PCDummyGoalSyncData.
 */
using System;

[Serializable]
public class PCDummyGoalData : CollectionGoalBaseData
{
    public PCDummyGoalData() { }
    public override Type GetSyncDataType() { return typeof(PCDummyGoalSyncData); }
}
