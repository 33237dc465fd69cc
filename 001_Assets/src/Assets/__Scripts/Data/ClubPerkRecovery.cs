using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/**************************** RECOVER CLASS **************************/
public class ClubPerkRecovery: IStorable, IStorableRoot
{
 
    //the singleton at this point, not set as true singleton as we don't want this to be even included in realtime data
    private static ClubPerkRecovery inst;
    //first one is user id, second class contains what's need to recover
    public Dictionary<string, List<PerkRecovery>> data  = new Dictionary<string, List<PerkRecovery>>();

    #region IStorable members
    object IStorable.Clone()
    {
        if (data == null)
            return null;

        var newData = new Dictionary<string, List<PerkRecovery>>();
        foreach (string userId in data.Keys)
        {
            List<PerkRecovery> newList = new List<PerkRecovery>();

            var list = data[userId];
            foreach (PerkRecovery perkR in list)
            {
                PerkRecovery newRecover = new PerkRecovery(perkR);
                newList.Add(newRecover);
            }

            newData.Add(userId, newList);
        }

        return newData;
    }
    void IStorableRoot.GetInfo(out string key)
    {
        key = "ClubPerkRecovery";
    }
    #endregion

    public static ClubPerkRecovery Inst
    {
        get
        {
            if (inst == null)
            {
                GamePrefs.Load(ref inst);
                //WE don't migrate data from realtime, because this is a disk object
            }
            return inst;
        }
    }

    //here we don't allow socially shared perks to be saved
    //only the ones clicked by user should be recovered
    //assumption is that when we can't recover clubId this is socially shared perk
    public void SaveUnsyncedPerkProgress(string clubId_,string helpId_,int tributeNum_,long coinNum_)
    {
        string currentUserId=PlayerData.GetPlayerData().userId;

        if (currentUserId == null)
        {
            return;
        }

        PerkRecovery perkRecover = new PerkRecovery(clubId_, helpId_,tributeNum_,coinNum_);

        
        //always save the recovery no matter club is sharable or not
        if (!data.ContainsKey(currentUserId))
        {
            data.Add(currentUserId, new List<PerkRecovery>());
        }
        data[currentUserId].Add(perkRecover);

       GamePrefs.Save(this, true);//flush now as this is important
    }

    public void TryRecoverPerkProgress()
    {
        string currentUserId = PlayerData.GetPlayerData().userId;

        //make sure not null current user, need to be logged in
        if (currentUserId == null || !data.ContainsKey(currentUserId))
        {
            return;
        }

        var list = data[currentUserId];
        data.Remove(currentUserId);

        UpdateMgr.Inst.StartSequence(DoRecoverPerkProgress(list), SequenceType.Normal, true);
    }

    IEnumerator DoRecoverPerkProgress(List<PerkRecovery> list)
    {
        foreach (var perkRecovery in list)
        {
            var current = ClubPerksCfgManager.Inst.CurrentClubPerks;
            if (current == null)
            {
                //probably a historic thing
                continue;
            }
            long deltaPerks = 0;

            if (!string.IsNullOrEmpty(perkRecovery.helpId))
            { 
                //there is no need to check if currentPerk of full, as CollectPointsForPerk will ignore changes
                long pointsMissing = (long)(current.GetPerkModelById(perkRecovery.helpId).max - current.GetPerkModelById(perkRecovery.helpId).progress);

                UpdateMgr.Inst.StartSequence(UIController.Inst.DoCollectClubPoints(perkRecovery.helpId, false), SequenceType.LongtimeNet);

                yield return new WaitForSeconds(1f );
                deltaPerks = pointsMissing;
                Debug.LogWarning(">>Recovering help point progress for sequence type LongtimeNet finished");
            }
            if (perkRecovery.coinNum > 0)
            {
                Debug.LogWarning("Recovering coins.."+ perkRecovery.coinNum);
                PlayerData.GetPlayerData().ChangeCoins(perkRecovery.coinNum);
                ThoughtDataShower.Inst.PopUpDataIncrement(ThoughtDataType.Coin, perkRecovery.coinNum, "0", false);
            }
            if (perkRecovery.tributeNum > 0)
            {
                UpdateMgr.Inst.StartSequence(UIController.Inst.DoCollectTributeModelsFromClubIslandUI(perkRecovery.tributeNum, null, false,true), SequenceType.LongtimeNet);

                Debug.LogWarning(">> Recovering tributes progress for sequence type LongtimeNet finished");
                yield return new WaitForSeconds(1f );
                deltaPerks += ClubPerksDBCfg.Inst.ESTIMATED_TRIBUTE_PERK_POINTS_AWARD * perkRecovery.tributeNum;
            }
            yield return null;

        }//foreach
    }

    /**************************** CLASS EXTENSION **************************/
    public class PerkRecovery
    {
        //these are for generic perks
        public string clubId;
        public string helpId;
        public int tributeNum;
        public long coinNum;

        public PerkRecovery(string clubId_, string helpId_, int tributeNum_, long coinNum_)
        {
            clubId = clubId_;
            helpId = helpId_;
            tributeNum = tributeNum_;
            coinNum = coinNum_;
        }

        public PerkRecovery(PerkRecovery perkRecover)
        {
            if (perkRecover == null)
                return;

            clubId = perkRecover.clubId;
            helpId = perkRecover.helpId;
            tributeNum = perkRecover.tributeNum;
            coinNum = perkRecover.coinNum;
        }
    }
}
