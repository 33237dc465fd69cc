using System;
using UnityEngine;

public class TriPeaksWildUI : ReloadableMonoBehaviour
{
    private const int kTrackAppear = 0;
    private const int kTrackPusle = 1;
    private const int kTrackTap = 2;
    private const int kTrackRelease = 3;
    private const int kTrackVanish = 4;

    /// <summary>
    /// internal use to prevent wild card preview from being accessible when undo buy dialog is animating.
    /// </summary>
    [NonSerialized]
    public bool disableUndoButton;

    /// <summary>
    /// internal use to prevent undo button preview from being accessible when undo buy dialog is animating.
    /// </summary>
    [NonSerialized]
    public bool disableBuyUndoButton;

    /// <summary>
    /// internal use to prevent wild card preview from being accessible when undo buy dialog is animating.
    /// </summary>
    [NonSerialized]
    public bool disableBuyWildButton;

    public float camAngleDiffBeforeUpdate = 0.25f;

    [NonSerialized]
    public Vector3 uiAnchorPosition;

    public static TriPeaksWildUI Inst;

    public Vector3 GetUndoButtonPosition()
    {
        return HudBottomController.Inst.undoGrp.transform.position;
    }

    void Awake()
    {
        if (Inst == null)
        {
            Inst = this;
        }
    }

    void OnDestroy()
    {
        if (Inst == this)
        {
            Inst= null;
        }
    }
    
    public CoroutineHandle Hide()
    {
        return UpdateMgr.Inst.StartSequence(null, DoHide());
    }

    public void ShowUndoUI()
    {
        if (HudBottomController.Inst.undoGrp.IsShowing) return;
        HudBottomController.Inst.undoGrp.Show();
    }

    public void HideUndoUI()
    {
        if (!HudBottomController.Inst.undoGrp.IsShowing) return;
        HudBottomController.Inst.undoGrp.Hide();
    }

    public System.Collections.IEnumerator DoHide()
    {
        // Hide undo button
        HideUndoUI();

        // Hide wild card button
        HudBottomController.Inst.wildGrp.Hide();


        yield return null;
    }

    void StallGame(bool yes)
    {
        if (!PauseManager.Inst.IsPaused())
        {
            Time.timeScale = yes ? 0.001f : PauseManager.Inst.UnpausedTimeScale;
        }
    }

    void Start()
    {
    }
}
