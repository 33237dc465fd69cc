/*
 * Animates the VIP rainbow meter in three cases: points gained (ProcessProgression), entry to the
 * VIP screens (ProcessMainEntryRainbowProgression), and daily inbox rewards
 * (DirectRainbowProgressionForDailyInboxRewards followed by ProcessDailyInboxRainbowProgression).
 * Each case turns point amounts into meter angles with GetProgressionIncrementAngle and passes
 * them to VIPRainbowController.SetProgression through DoRainbowProgression. It then waits for the
 * controller to finish, so steps play one after another. Level-ups go through
 * ProcessLevelUpSequence. While a game is running, that method only stores the levels in
 * fromLevel, toLevel and levelUpInGame. Otherwise it shows the level-up UI and waits for it to
 * hide; levelUpProgression holds the latest such enumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VIPProgressionController : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance to wake; later instances leave it unchanged.
	/// </summary>
	public static VIPProgressionController Inst;

	public System.Collections.IEnumerator purchaseRainbowProgression;

	public System.Collections.IEnumerator levelUpProgression;

	public bool canPlayLevelUpSequence;
	public bool levelUpInGame;
	public int fromLevel;
	public int toLevel;

	private void Awake()
	{
		if (Inst == null)
		{
			Inst = this;
		}
	}

	private void Destroy()
	{
		if (Inst != null)
		{
            Inst = null;
		}
	}

	public IEnumerator ProcessProgression(int prevPoints, int newPoints, int targetDelta, int targetLevelPoints, int prevLevelTarget, int pointsToAdd, int level, VIPRainbowController rainbowController)
	{
        
        // Returns at once while the controller is still animating, so overlapping calls do not
        // stack on the same meter.
        if (rainbowController == null || rainbowController.isRainbowProgressing)
			yield break;

		// Points already inside the current level: with prevLevelTarget 1000 and prevPoints 1300,
		// the meter opens at 300 of a targetDelta of 1000, or 43.5 degrees.
		var currentProgressionPoints = prevPoints - prevLevelTarget;

		rainbowController.ResetRainbowMeter();

		// Calculate the increment angle
		var angleIncrement = GetProgressionIncrementAngle(currentProgressionPoints, targetDelta);

		rainbowController.SetRainbowMeterToAngle(angleIncrement);

		rainbowController.SetRainbowMeterStatusText(currentProgressionPoints, targetDelta);

		// Below targetLevelPoints no level is crossed. At the max level the meter just shows its
		// final state; otherwise it animates newPoints - prevPoints, starting from the current
		// points.
		if (newPoints < targetLevelPoints)
		{
			// If max level reached
			if (level == VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS)
			{
				rainbowController.SetVIPLevelStatus(level, false);
				rainbowController.PlayScaleAnim();

				rainbowController.SetLastLevelRainbowState();
				yield break;
			}
			else
            {
				// Just progress to the next level
				rainbowController.SetVIPLevelStatus(VIPSyncNamespace.Inst.GetVIPLevel(), true);
				
				// Incrememting the meter
				DoRainbowProgression(newPoints - prevPoints, targetDelta, currentProgressionPoints, pointsToAdd, rainbowController);

				yield return WaitForRainbowProgressions(rainbowController);
			}
		}
		else
		{
			var newLevel = (level + 1);

			if (newPoints >= newLevel)
			{
				UpdateRainbowProgressionsSpeed(rainbowController, 6.25f);
            }

			rainbowController.SetVIPLevelStatus(level, true);

			// First, finish progressing the rainbow meter to the target level points
			int remainingPoints = targetLevelPoints - prevPoints;

			// Fills the meter to the end of the current level first: with targetLevelPoints 2000
			// and prevPoints 1300 it animates 700 more points, from 300 to 1000 of 1000.
			DoRainbowProgression(remainingPoints, targetDelta, currentProgressionPoints, remainingPoints, rainbowController);

			yield return WaitForRainbowProgressions(rainbowController);

			rainbowController.PlayScaleAnim();

			rainbowController.PlayRiseUp();

			// Then, display the level up orb
			if (newLevel >= VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS)
            {
				levelUpProgression = ProcessLevelUpSequence(level, newLevel);

				yield return levelUpProgression;

				rainbowController.SetVIPLevelStatus(VIPSyncNamespace.Inst.GetVIPLevel(), false);
				rainbowController.PlayScaleAnim();

				rainbowController.SetLastLevelRainbowState();

				yield break;
			}
			else
            {
				ResetRainbow(rainbowController);

			    // Then, begin next level target progression
				var nextLvlTarget = VIPManager.GetLevelTargetDelta((level + 1));

				// If the spent points before were still more than the Target
				// points of the current level
				if (newPoints >= targetLevelPoints && newPoints < nextLvlTarget)
				{
					// One level crossed: after the level-up, the overflow newPoints -
					// targetLevelPoints is animated into the new level's span. With
					// targetLevelPoints 2000, a new target of 3500 and newPoints 2400, that is 400
					// of 1500.
					levelUpProgression = ProcessLevelUpSequence(level, newLevel);

					yield return levelUpProgression;

					int bufferCarryOver = newPoints - targetLevelPoints;
					int newTarget = VIPManager.GetLevelTargetDelta(newLevel);

					rainbowController.SetVIPLevelStatus(VIPSyncNamespace.Inst.GetVIPLevel(), true);

					int diff = newTarget - targetLevelPoints;

					DoBufferCarryOver(bufferCarryOver, diff, rainbowController);

					yield return WaitForRainbowProgressions(rainbowController);
				}
				else if (newPoints >= nextLvlTarget)
				{
					// Several levels crossed: this loop finds the first level, capped at
					// MAX_VIP_LEVELS, whose following target newPoints has not reached.
					// noOfFullProgressions is how many levels that is above level.
					var finalLevelToProgress = newLevel;

					while (finalLevelToProgress < VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS)
					{
						nextLvlTarget = VIPManager.GetLevelTargetDelta(finalLevelToProgress + 1);

						if (newPoints < nextLvlTarget)
							break;
						else
							finalLevelToProgress += 1;
					}

					var noOfFullProgressions = finalLevelToProgress - level;

					// From here finalLevelToProgress is reused as the counter of the level being
					// animated, starting again at level.
					finalLevelToProgress = level;

					var curLevelTarget = VIPManager.GetLevelTargetDelta(finalLevelToProgress);
					var nextLevelTarget = VIPManager.GetLevelTargetDelta(finalLevelToProgress + 1);


					rainbowController.SetVIPLevelStatus(finalLevelToProgress + 1, true);
					
					// Each pass animates a full span from target(n) to target(n+1), resets, moves
					// the label up one level and sets an empty meter for the next span. The count
					// is checked after the pass, so at least one pass runs; from level 3 with a
					// final level of 5 it runs twice.
					while(true)
					{
						var delta = (nextLevelTarget - curLevelTarget);

						DoRainbowProgression(delta, delta, 0, delta, rainbowController);

						yield return WaitForRainbowProgressions(rainbowController);

						ResetRainbow(rainbowController);

						noOfFullProgressions -= 1;

						finalLevelToProgress += 1;
						rainbowController.SetVIPLevelStatus(finalLevelToProgress + 1, true);

						curLevelTarget = VIPManager.GetLevelTargetDelta(finalLevelToProgress);
						nextLevelTarget = VIPManager.GetLevelTargetDelta(finalLevelToProgress + 1);

						rainbowController.PlayRiseUp();
						rainbowController.PlayScaleAnim();

						// Progress from the LEVELED UP level to the ending points
						var diff = nextLevelTarget - curLevelTarget;

						DoRainbowProgression(0, diff, 0, 0, rainbowController);

						if (noOfFullProgressions <= 0)
							break;
					}

					// Process the level from current level to final leveled up level
					levelUpProgression = ProcessLevelUpSequence(level, finalLevelToProgress + 1);

					// A single level-up sequence covers every level crossed, from level up to the
					// last counted level + 1.
					yield return levelUpProgression;

					UpdateRainbowProgressionsSpeed(rainbowController, 2);
					// Update status to max level progression

					rainbowController.SetVIPLevelStatus(VIPSyncNamespace.Inst.GetVIPLevel(), true);

					// Stops at the max level. Otherwise it animates the points past the last
					// reached target, newPoints - curLevelTarget, within the next span.
					if (VIPSyncNamespace.Inst.GetVIPLevel() == VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS)
                    {
						yield break;
					}

					var bufferCarryover = newPoints - curLevelTarget;
					var difference = nextLevelTarget - curLevelTarget;
		
					DoBufferCarryOver(bufferCarryover, difference, rainbowController);

					yield return WaitForRainbowProgressions(rainbowController);
				}

			}
		}
	}

	/// <summary>
	/// A positive carry-over animates from an empty meter; zero or a negative value shows an empty
	/// meter against the new span instead.
	/// </summary>
	void DoBufferCarryOver(int bufferCarryOver, int difference, VIPRainbowController rainbowController)
	{
		if (bufferCarryOver > 0)
		{
			DoRainbowProgression(bufferCarryOver, difference, 0, bufferCarryOver, rainbowController);
		}
		else
		{
			DoRainbowProgression(0, difference, 0, 0, rainbowController);
		}
	}

	/// <summary>
	/// Returns at once when VIPMainController allows skipping. During a running game it only stores
	/// the levels and sets levelUpInGame. Otherwise it asks for the level-up UI and polls each
	/// frame until its instance exists, giving up after more than 6 seconds. It then waits for that
	/// UI to hide.
	/// </summary>
	public IEnumerator ProcessLevelUpSequence(int fromlevel, int tolevel)
	{
		if (VIPMainController.Inst.canSkipLevelUpSeq)
			yield break;

		if (!canPlayLevelUpSequence)
        {
			canPlayLevelUpSequence = true;
		}

		if (TriPeaks.Inst.IsPlayingGame)
		{
			fromLevel = fromlevel;
			toLevel = tolevel;
			levelUpInGame = true;
			yield break;
		}

		// Show the level up panel
		VIPLevelUpUIController.LoadAndCall(inst => 
		{ 
			if (inst)
			{
				inst.Show();

                inst.StartLevelUpSeq(fromlevel, tolevel); 
			}
		}, true, true);

        var startTime = CurrentTime.Now();
        var currTime = startTime;

        while (VIPLevelUpUIController.Inst == null)
        {
            // Do bail if it has been more than 6 seconds
            currTime = CurrentTime.Now();

            if ((currTime - startTime).Seconds > 6)
                yield break;

            yield return null;
        }

        if (VIPLevelUpUIController.Inst != null)
            yield return VIPLevelUpUIController.Inst.WaitForHide();
	}

	/// <summary>
	/// With no controller it waits one frame, so callers keep their step order either way.
	/// </summary>
	private IEnumerator WaitForRainbowProgressions(VIPRainbowController rainbowController)
    {
		if (rainbowController != null)
        {
			yield return rainbowController.WaitForRainbowProgressionToComplete();
		}

		else
        {
			yield return null;
		}
	}

	private void ResetRainbow(VIPRainbowController rainbowController)
    {
		if (rainbowController != null)
        {
			rainbowController.ResetRainbowMeter();
		}
	}

	private void UpdateRainbowProgressionsSpeed(VIPRainbowController rainbowController, float speed)
    {
		if (rainbowController != null)
        {
			rainbowController.progressionSpeed = speed;
		}
	}

	// Progression without the need to level up
	// This is triggered on VIP Main Entry
	public IEnumerator ProcessMainEntryRainbowProgression(bool isLastLevel, VIPRainbowController rainbowController)
	{
        if (rainbowController == null || rainbowController.isRainbowProgressing)
            yield break;

		rainbowController.ResetRainbowMeter();

		var level = VIPSyncNamespace.Inst.GetVIPLevel();

		if (isLastLevel)
		{
            if (VIPMainUIController.Inst != null && VIPMainUIController.Inst.IsShowing())
			{
				VIPMainUIController.Inst.ToggleNextLevelBenefitsObj(false);
            }

            // Max Rainbow
            rainbowController.SetVIPLevelStatus(level, false);

			// Call the Max State Here
			rainbowController.SetLastLevelRainbowState();
		}
		else
		{
			// Get total points
			var pts = VIPSyncNamespace.Inst.GetCurrentLevelProgress();
			var targetLevelPts = VIPManager.GetLevelTargetDelta(level);

            // Set the initial
            if (VIPMainUIController.Inst != null && VIPMainUIController.Inst.IsShowing()
			   || VIPPurchaseUIController.Inst != null && VIPPurchaseUIController.Inst.IsShowing())
            {
				// When a VIP panel is showing and the level has no points yet, the meter is primed
				// with the level's span: the full target at level 1, otherwise the difference from
				// the previous level's target.
				if (pts == 0)
				{
					if (level == 1)
					{
						rainbowController.SetInitialStatus(targetLevelPts);
					}
					else
					{
						var prevLevelPts = VIPManager.GetLevelTargetDelta(level - 1);

						var delta = targetLevelPts - prevLevelPts; 

						rainbowController.SetInitialStatus(delta);
					}
				}
            }

			// Set the current status
			rainbowController.SetVIPLevelStatus(level, true);

            // Points at or past the level target raise the VIP level right here. The loop walks up
            // until one of these holds: pts is below the next target, the next target is negative,
            // the max level is reached, or this component has been destroyed. It then raises the
            // level by the levels passed and the remaining time by 1440 per level.
            if(pts > 0 && pts >= targetLevelPts)
            {
				var finalLevelToProgress = level;
				var nextLvlTarget = targetLevelPts;

				while (finalLevelToProgress < VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS)
                {
                    if (!this)
                    {
						yield break;
                    }

					nextLvlTarget = VIPManager.GetLevelTargetDelta(finalLevelToProgress + 1);

					finalLevelToProgress += 1;

                    if (nextLvlTarget < 0)
                    {
						// we reached max level before progressing
						break;
                    }

					if (pts < nextLvlTarget)
						break;
					
				}

                var finalTargetPts = VIPManager.GetLevelTargetDelta(finalLevelToProgress);
				var remPts = pts - finalTargetPts;
				var targetDelta = nextLvlTarget - finalTargetPts;

				var levelsToUpgrade = (finalLevelToProgress - level);
				VIPManager.UpgradeVIPLevel(levelsToUpgrade);
				VIPManager.UpgradeVIPRemainingTime(levelsToUpgrade * 60 * 24);
			}

			// Get updated points
			// If points are greater than current level target goal
			pts = VIPSyncNamespace.Inst.GetCurrentLevelProgress();
			// Re-read after any upgrade above, so the animation uses the stored level and points.
			level = VIPSyncNamespace.Inst.GetVIPLevel();
			targetLevelPts = VIPManager.GetLevelTargetDelta(level);

			// Progress the rainbow (if there is any point left - means the character has a subscription...)
			if (pts > 0 && pts < targetLevelPts)
			{
				// If it's max level
				var targetDelta = 0;

				if (level == VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS)
				{
					if (VIPMainUIController.Inst != null && VIPMainUIController.Inst.IsShowing())
					{
						VIPMainUIController.Inst.ToggleNextLevelBenefitsObj(false);
					}

					// Max Rainbow
					rainbowController.SetVIPLevelStatus(level, false);

					// Call the Max State Here
					rainbowController.SetLastLevelRainbowState();
				}
                else
				{
					// Level 1 starts from zero, so pts is used as is; higher levels subtract the
					// previous target. With a previous target of 2000, a target of 3500 and pts
					// 2600, the meter animates 600 of 1500, about 58 degrees.
					if (level == 1)
					{
						targetDelta = targetLevelPts;

						DoRainbowProgression(pts, targetDelta, 0, pts, rainbowController);
						yield return WaitForRainbowProgressions(rainbowController);
					}
					else
					{
						var prevLevelTarget = VIPManager.GetLevelTargetDelta(level - 1);
						targetDelta = targetLevelPts - prevLevelTarget;

						DoRainbowProgression(pts - prevLevelTarget, targetDelta, 0, pts - prevLevelTarget, rainbowController);
						yield return WaitForRainbowProgressions(rainbowController);
					}
				}
			}

			yield return null;
		}
	}

	// Daily VIP inbox reward: the meter first stands where the player's points were before the reward
	public IEnumerator DirectRainbowProgressionForDailyInboxRewards(VIPRainbowController rainbowController, bool noAlohaPoints)
	{
		if (rainbowController == null)
			yield break;

		rainbowController.ResetRainbowMeter();

		RainbowVisualProgData data = VIPManager.dailyInboxRainbowVisualProgData;

		// Without reward data, or when noAlohaPoints is set, the meter goes straight to the
		// current level and points with no animation.
		if (noAlohaPoints || data == null || data.dailyVIPProgressionValues == null || data.dailyVIPProgressionValues.Count == 0)
		{
			var level = VIPSyncNamespace.Inst.GetVIPLevel();
			var pts = VIPSyncNamespace.Inst.GetCurrentLevelProgress();
			var targetDelta = VIPManager.GetLevelTargetDelta(level);

			rainbowController.SetVIPLevelStatus(level, true);
			rainbowController.SetRainbowMeterToAngle(GetProgressionIncrementAngle(pts, targetDelta));
			rainbowController.SetRainbowMeterStatusText(pts, targetDelta);
			yield break;
		}

		// Otherwise the meter is placed at the first recorded value, ready for
		// ProcessDailyInboxRainbowProgression to animate the rest.
		var startPts = data.dailyVIPProgressionValues[0];

		rainbowController.SetVIPLevelStatus(data.upgradeStartLevel, true);
		rainbowController.SetRainbowMeterToAngle(GetProgressionIncrementAngle(startPts, data.curLevelTarget));
		rainbowController.SetRainbowMeterStatusText(startPts, data.curLevelTarget);
	}

	// Daily VIP inbox reward: the meter runs through each step the rewards added, then levels up and shows the new level's points
	public IEnumerator ProcessDailyInboxRainbowProgression(VIPRainbowController rainbowController)
	{
		RainbowVisualProgData data = VIPManager.dailyInboxRainbowVisualProgData;

		if (rainbowController == null || data == null || data.dailyVIPProgressionValues == null)
			yield break;

		var values = data.dailyVIPProgressionValues;

		// Animates each consecutive pair of recorded values, so [100, 250, 400] gives 100 to 250,
		// then 250 to 400. The index lives in the shared data, so a later call continues from the
		// last finished step.
		while (data.dailyVIPProgressionIndex + 1 < values.Count)
		{
			var fromPts = values[data.dailyVIPProgressionIndex];
			var toPts = values[data.dailyVIPProgressionIndex + 1];

			DoRainbowProgression(toPts - fromPts, data.curLevelTarget, fromPts, toPts - fromPts, rainbowController);

			yield return WaitForRainbowProgressions(rainbowController);

			data.dailyVIPProgressionIndex += 1;
		}

		if (data.isLevelUprade)
		{
			rainbowController.PlayScaleAnim();
			rainbowController.PlayRiseUp();

			levelUpProgression = ProcessLevelUpSequence(data.upgradeStartLevel, data.upgradeFinishLevel);

			yield return levelUpProgression;

			ResetRainbow(rainbowController);

			rainbowController.SetVIPLevelStatus(VIPSyncNamespace.Inst.GetVIPLevel(), true);

			DoBufferCarryOver(data.newLevelBufferPts, data.newLevelTarget, rainbowController);

			yield return WaitForRainbowProgressions(rainbowController);
		}

		// Cleared at the end so the same rewards are not animated twice.
		VIPManager.dailyInboxRainbowVisualProgData = null;
	}

	/// <summary>
	/// Only points sets the angle; pointsToAdd and currentProgressionPoints go to the controller
	/// unchanged. Nothing happens without a controller.
	/// </summary>
	private void DoRainbowProgression(int points, int targetPoints, int currentProgressionPoints, int pointsToAdd, VIPRainbowController rainbowController)
	{
		var angleIncrement = GetProgressionIncrementAngle(points, targetPoints);

		if (rainbowController != null)
		{
			rainbowController.SetProgression(angleIncrement, targetPoints, currentProgressionPoints, pointsToAdd);
		}
	}

	// Calculates the progression to angle to use
	public float GetProgressionIncrementAngle (int pts, int targetPoints)
	{
		// Equals pts / targetPoints * 145, so a full level spans 145 degrees and 250 of 1000 gives
		// 36.25. Because of the float casts, a targetPoints of 0 yields Infinity, or NaN when pts
		// is also 0, rather than an exception.
		float f1 = (((float)pts / (float)targetPoints) * 100f);
		float f2 = ((f1 / 100f) * 145f);
		return f2;
	}
}
