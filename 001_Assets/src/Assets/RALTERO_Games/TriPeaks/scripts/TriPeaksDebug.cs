using UnityEngine;
using Ixviro.V1_1;
using Ixviro.V1_0;
using System;

#pragma warning disable 162
/// <summary>
/// This class defines all the debug bottons on tripeaks scene.
/// The SetZoomState button is only visible on debug builds.
/// To Set LevelId and start simulator game start click LoadstartSimulation button in runtime
/// </summary>
public class TriPeaksDebug : Dispatcher{
	
	public static TriPeaksDebug Inst;
	public TriPeaks 		   tripeaks;

    public bool showDebugMenu = false;
    public bool unlockAllLevels = false;
    public euScrollView   expertLevelBriefcase;
	public Briefcase      experLevelHud;

	[System.NonSerialized]public bool		showingSimulatorOnTitle = false;
    [System.NonSerialized]public float      guiXOffset = 0;

    private bool                autoTunerOn = false;
    private bool                autoTuneContinueLevel = false;
    public bool                 useNewLevelBalance = false;
    private bool                levelScannerOn = false;
    private string              levelScanReport = null;
    private string              simulationLevelId = "1";
    public float                winRateDeltaThreshold = 0.02f;
    private int                 numGamesToPlayForAutoTuner = 2000;
    private string              numGamesToPlayForAutoTunerStr = "2000";

    public string				debugGuestUsername = string.Empty;


    public void ShowDebugMenuButton(Dispatcher sender = null)
    {
        showDebugMenu = true;
    }

    public void HideDebugMenuButton(Dispatcher sender = null)
    {
        showDebugMenu = false;
    }

    protected override void Awake(){
		
		base.Awake();
		
		if (Inst == null){
			Inst = this;
		}
	}
	
    void OnDestroy(){
		if (Inst == this)
        {
            Inst = null;
        }
    }

}
