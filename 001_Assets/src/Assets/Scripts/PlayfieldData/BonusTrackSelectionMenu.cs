using System;
using UnityEngine;

public class BonusCaseSelectionMenu : MonoBehaviour
{
    [Serializable]
    public class BonusCase
    {
        // Level required to unlock the case
        public int levelUnlock;
        // Unlock image (required level has not been met)
        public GameObject lockImg;
        // Level Text (required level has been met)
        public GameObject levelText;
        // Case buttonId
        public Ixviro.V1_0.euView buttonView;
        // Scroll page to show the bonus
        public int pageIdxForScroll;
    }

    // Id of track to drive - associated with singleton PlayfieldTrackDB entry
    public int trackId;

    // Array of BonusCases
    public BonusCase[] bonusCases;

    // Scroll view to disable
    public Ixviro.V1_0.euScrollView scrollView;

    // Disable the scrollview
    public void DisableWorldMapScroll(Ixviro.V1_0.Dispatcher sender = null)
    {
        if (WorldMapSwitch.Inst.GetActiveWorldMapController() != null &&
            WorldMapSwitch.Inst.GetActiveWorldMapController().scrollRect != null)
        {
            WorldMapSwitch.Inst.GetActiveWorldMapController().scrollRect.enabled = false;
        }
    }

    // Enable the scrollview
    public void EnableWorldMapScroll(Ixviro.V1_0.Dispatcher sender = null)
    {
        if (WorldMapSwitch.Inst.GetActiveWorldMapController() != null &&
            WorldMapSwitch.Inst.GetActiveWorldMapController().scrollRect != null)
        {
            WorldMapSwitch.Inst.GetActiveWorldMapController().scrollRect.enabled = true;
        }
    }


    // Update the bonus cases
    public void UpdateBonusCases(Ixviro.V1_0.Dispatcher sender = null)
    {
        foreach (BonusCase bossCase in bonusCases)
        {
            bool isCaseLocked = true;

            // If lvlUnlock == 0, this is the initial one, which should be unlocked by default.
            if (bossCase.levelUnlock == 0)
            {
                isCaseLocked = false;
            }
            else
            {
                // ASSUMPTION: The cases are listed in chronological order from top to bottom and 
                // the first case is always unlocked.
                // let's see if the level we can have access to is higher than what we have 
                int nextLevelNumToInit = TripeaksGlobals.Inst.playfieldDataDB.bonusTracks[0].NumAvailableLevels;
                if (nextLevelNumToInit != bossCase.levelUnlock)
                {
                    TriPeaks.LevelStatusData nextLevelStatus = TriPeaks.savedData.GetOrCreateLevelStatus(trackId, "",
                        bossCase.levelUnlock.ToString());
                    isCaseLocked = !nextLevelStatus.completed;
                }
            }

            bossCase.lockImg.SetActive(isCaseLocked); // Enable if the Boss case is locked. 
            bossCase.levelText.SetActive(!isCaseLocked); // Enable if the Boss case is not locked. 
            {
                // And if we've beat the case, it can't be clicked preveting a sound to play.
                if (isCaseLocked)
                {
                    bossCase.buttonView.MakeClickIgnored();
                }
                else
                {
                    bossCase.buttonView.MakeClickable();
                }
            }
        }
    }



    // Centers the recently opened bonus case
    public void UpdateScrollview(Ixviro.V1_0.Dispatcher sender)
    {
        for (int i = 0; i < bonusCases.Length; i++)
        {
            BonusCase clickedBonusCase = bonusCases[i];
            if (clickedBonusCase.buttonView == sender)
            {
                bool found = false;
                if (i < bonusCases.Length - 1)
                {
                    // Let's get the next bonus case 
                    BonusCase nextBonusCase = bonusCases[i + 1];

                    // Get the nextBonusCase's status 
                    TriPeaks.LevelStatusData nextLevelStatus = TriPeaks.savedData.GetOrCreateLevelStatus(trackId, "",
                        nextBonusCase.levelUnlock.ToString());

                    // If the next one is completed, then set the page to the currently clicked bonus case. The next time the player uses the wolrdmap he will see it centered on the 
                    // latest and greatest case.
                    if (nextLevelStatus.completed)
                    {
                        found = true;
                        scrollView.ResetScrollToPage(0, clickedBonusCase.pageIdxForScroll);
                    }
                }
                // Scroll to the page with the last unlocked level.
                if (!found)
                {
                    // First figure out the last completed level.
                    int lastLevelCompleted = 0;
                    PlayfieldTrack track = TripeaksGlobals.Inst.playfieldDataDB.GetTrack(trackId);
                    for (int j = 0; j < track.NumAvailableLevels; j++)
                    {
                        // Get the status of the level.
                        TriPeaks.LevelStatusData levelStatus = TriPeaks.savedData.GetOrCreateLevelStatus(trackId, "",
                            (j + 1).ToString());

                        // If the level is completed, increase the index of the last lvl completed.
                        if (levelStatus.completed)
                        {
                            lastLevelCompleted++;
                        }
                    }

                    // If the index is the same as the number available, remove one as the index transalted into a level number is one less.
                    if (lastLevelCompleted == track.NumAvailableLevels)
                    {
                        lastLevelCompleted = lastLevelCompleted - 1;
                    }

                    // Now let's calculate which  page we should scroll to.
                    int lastLevelCompletedPage = lastLevelCompleted / 10;

                    // Scroll to that page.
                    scrollView.ResetScrollToPage(0, lastLevelCompletedPage);
                }

            }
        }

    }
}
