/*
 * Shows a track's level nodes with their stars and lock state, and prints how many of the track's
 * levels are completed. Instances register in a static map by trackId on Awake and leave it on
 * destroy. UpdateNodes resolves the node components once, walks the levels in order, unlocks each
 * level whose predecessor is completed, and pulses an unlocked level that is not yet done. It then
 * refreshes the progress text.
 */
using System.Collections.Generic;
using Ixviro.V1_0;
using EventStates = Ixviro.V1_1.EventStates;
using UnityEngine;

public class OpenBriefcase : Dispatcher
{
	public int trackId = 0;
	public GameObject[] levelNodeRoots;
	public TextField briefcaseProgressTextField = null;
	public TextField bottomProgressTextField = null;

	TriPeaksMapLevelNode[] levelNodes;
	EventStates[] nodeEventStates;

	bool initialized = false;

	static Dictionary<int, OpenBriefcase> briefcaseByTrackId = new Dictionary<int, OpenBriefcase>();

	protected override void Awake()
	{
		base.Awake();
		// A later instance with the same trackId replaces the earlier entry.
		briefcaseByTrackId[trackId] = this;
	}

	void OnDestroy()
	{
		briefcaseByTrackId.Remove(trackId);
	}

	public static OpenBriefcase GetBriefcaseByTrackId(int trackId)
	{
		if (briefcaseByTrackId.ContainsKey(trackId))
		{
			return briefcaseByTrackId[trackId];
		}
		return null;
	}

	bool Initialize()
	{
		if (this.initialized)
		{
			return true;
		}
		// With no roots, UpdateNodes skips the node loop but still updates progress.
		if (levelNodeRoots.Length == 0)
			return false;

		levelNodes = new TriPeaksMapLevelNode[levelNodeRoots.Length];
		nodeEventStates = new EventStates[levelNodeRoots.Length];
		for (int i = 0; i < levelNodeRoots.Length; ++i)
		{
			var nodes = SceneHelper.GetComponentInChildrenIncludingDisabled<TriPeaksMapLevelNode>(levelNodeRoots[i]);
			if (nodes == null)
			{
				Debug.LogError("cannot find TriPeaksMapLevelNode: " + i, levelNodeRoots[i]);
				// A root without a node leaves null in both arrays, and the later loops check for
				// that null.
				continue;
			}
			levelNodes[i] = nodes;
			levelNodes[i].levelNameField.DrawLocalizedText((i+1).ToString());
			nodeEventStates[i] = SceneHelper.GetComponentInChildrenIncludingDisabled<EventStates>(levelNodes[i]);
		}

		// Roots are dropped once resolved, and initialized makes later calls return before
		// reaching them.
		levelNodeRoots = null;
		this.initialized = true;
		return true;
	}

	public void UpdateNodes(Dispatcher sender)
	{
		bool isPrevLevelCompleted = true;
		var track = TripeaksGlobals.Inst.playfieldDataDB.GetTrack(this.trackId);

		if (Initialize())
		{
			for (int i = 0; i < track.NumAvailableLevels; ++i)
			{
				// Level keys are 1-based strings, so index 0 reads level "1".
				var levelData = TriPeaks.savedData.GetOrCreateLevelStatus(this.trackId, string.Empty, (i+1).ToString());

				if (i < levelNodes.Length)
				{
					var node = levelNodes[i];
					var eventData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
					LeaderboardEventPlayerData.RedStarLevel redStarLevel = null;
					if (eventData != null)
					{
						redStarLevel = eventData.GetRedStarLevel(this.trackId, i+1);
					}
					if (node != null)
					{
						node.UpdateStarStatus(
							true, levelData.completed, levelData.speeded, levelData.streaked,
							redStarLevel);
					}
				}

				// Stops at the first level without an event-state slot, so later levels are never
				// locked or unlocked here, though progress still counts them.
				if (i >= nodeEventStates.Length)
				{
					break;
				}

				var evState = nodeEventStates[i];
				if (evState)
				{
					if (isPrevLevelCompleted)
					{
						evState.ChangeStateTo("unlocked");
					}
					else
					{
						evState.ChangeStateTo("locked");
					}

					// With levels 1-2 completed and 3 not, levels 1-3 unlock, level 3 also pulses,
					// and level 4 onward lock.
					if (isPrevLevelCompleted && !levelData.completed)
					{
						evState.ChangeStateTo("pulse");
					}
				}

				isPrevLevelCompleted = levelData.completed;
			}
		}

		this.UpdateProgress();
	}

	public void UpdateProgress(Dispatcher sender = null)
	{
		var track = TripeaksGlobals.Inst.playfieldDataDB.GetTrack(this.trackId);
		var numCompleted = 0;
		for (var i = 0; i < track.NumAvailableLevels; ++i)
		{
			var levelData = TriPeaks.savedData.GetOrCreateLevelStatus(this.trackId, string.Empty, (i+1).ToString());
			if (levelData.completed)
			{
				++numCompleted;
			}
		}

		var completedProgress = numCompleted + "/" + track.NumAvailableLevels;
		// Text is drawn only for an unlocked track, and bottomProgressTextField is used there
		// without a null check.
		if (track.IsUnlocked())
		{
			track.ShowMoreLevelsAvailableMessage();

			if (briefcaseProgressTextField != null)
			{
				briefcaseProgressTextField.DrawLocalizedText(completedProgress);
			}

			var content = Text.Inst.TranslateIfContains("completed") + " " + completedProgress;
			bottomProgressTextField.DrawLocalizedText(content);
		}
	}
}
