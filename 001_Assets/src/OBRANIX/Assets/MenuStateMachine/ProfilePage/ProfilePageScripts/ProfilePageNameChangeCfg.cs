/*
 * Asset data for the profile page: a title and a list of messages, each paired with a name-change
 * cost.
 */
using System;
using UnityEngine;

[Serializable]
public class ProfilePageNameChangeCfg : ScriptableObject {
    public string profilePageTitle;
    public NameChangeCost[] nameChangeCosts = new NameChangeCost[]{};
}

[Serializable]
public class NameChangeCost {
    public string msg;
    public long cost;
}
