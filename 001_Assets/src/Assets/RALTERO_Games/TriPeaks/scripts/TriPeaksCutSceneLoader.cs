using UnityEngine;
using System.Collections.Generic;
using Ixviro.V1_0;


/// <summary>
/// Add this to a game object and use it to play a cutscene when a level is unlocked.
/// </summary>
public class TriPeaksCutSceneLoader : Dispatcher
{

    [System.Serializable]
    public class LevelUnlockCutScene
    {
        public int track;
        public int level;
        public Cutscene prefab;
    }


    public LevelUnlockCutScene[] cutscenes;
    public Cutscene[] endingCutscenes;
    public Cutscene moreLevelsCutscene;

    private Cutscene currentCutscene;
    private static List<GameObject> disabledObjects;
    private bool skipButtonShowing;

    public event Callback onShowSkipButton;
    public event Callback onHideSkipButton;

    public CoroutineHandle PlayCutScene(int track, int level)
    {
		for(int i = 0, icount = cutscenes.Length; i < icount; ++i)
		{
			LevelUnlockCutScene lucs = cutscenes[i];

            if (lucs.track == track && lucs.level == level)
            {
                currentCutscene = Instantiate(lucs.prefab) as Cutscene;

                if (currentCutscene == null)
                {
                    Debug.LogWarning("cutscene prefab could not be instantiated at level " + level);
                    return null;
                }

                //hides chatbutton if it is up
				ChatManager.Inst.TryHide();
                
                RalteroHud.Inst.Hide();
                     

                string id = level.ToString();// we need the right id so we can get the correct LevelStatusData instance.
                TriPeaks.LevelStatusData status =  TriPeaks.savedData.GetOrCreateLevelStatus(track, id, id);

                if (status.timesPlayed > 0 || status.completed)
                {
                    //shows skip button if this is not the first time this player plays this cutscene
                    if (onShowSkipButton != null)
                    {
                        onShowSkipButton(this);
                        skipButtonShowing = true;
                    }
                }

                return currentCutscene.Show();
            }
        }

        return null;
    }

    public void SkipCutscene(Dispatcher sender)
    {
        if (currentCutscene != null)
        {
            currentCutscene.skipped = true;
        }
    }

    /// <summary>
    /// plays the cutscene played after player has finished the last level in the last track
    /// </summary>
    public CoroutineHandle PlayEndingCutScene(int index = 0)
    {
        if(LeaderboardEventStaticDB.Inst.leaderboardEnabled && LeaderboardHudUINew.Inst != null)
        {
            LeaderboardHudUINew.Inst.Hide();
        }

        if (endingCutscenes != null && index < endingCutscenes.Length && endingCutscenes[index] != null)
        {
            currentCutscene = Instantiate(endingCutscenes[index]) as Cutscene;
            return currentCutscene.Show();
        }

        return null;
    }

    public CoroutineHandle PlayMoreLevelsCutscene()
    {

        if (LeaderboardEventStaticDB.Inst.leaderboardEnabled && LeaderboardHudUINew.Inst != null)
        {
            LeaderboardHudUINew.Inst.Hide();
        }

        if (moreLevelsCutscene != null)
        {
            currentCutscene = Instantiate(moreLevelsCutscene) as Cutscene;
            return currentCutscene.Show();
        }

        return null;
    }

    /// <summary>
    /// Clean up cut scene once cut scene is over
    /// </summary>
    public void CleanUpCutscene()
    {
        if (currentCutscene != null)
        {
            //if not skipped and skipbutton was showing, hides skip button
            if (!currentCutscene.skipped && skipButtonShowing)
            {
                if (onHideSkipButton != null)
                {
                    onHideSkipButton(this);
                }
            }
            //shows chatbutton after pool is back to normal
            ChatManager.Inst.TryShow();
            
			RalteroHud.Inst.TryShow();

            Destroy(currentCutscene.gameObject);
        }
    }

    public static void ToggleCutSceneObjects(bool isActive)
    {
        if (isActive == true)
        {
            if (disabledObjects != null)
            {
                foreach (GameObject obj in disabledObjects)
                {
                    if (obj != null)
                    {
                        obj.SetActive(true);
                    }
                }
                disabledObjects = null;
            }
        }
        else
        {
            GameObject[] cutSceneDisableObjects = GameObject.FindGameObjectsWithTag("CutsceneDisabled");
            foreach (GameObject t in cutSceneDisableObjects)
            {
                t.SetActive(isActive);
            }

            if (disabledObjects == null)
            {
                disabledObjects = new List<GameObject>();
            }
            disabledObjects.AddRange(cutSceneDisableObjects);
        }
    }

}
