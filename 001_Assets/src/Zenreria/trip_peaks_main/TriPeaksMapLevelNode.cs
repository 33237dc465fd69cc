/*
 * Manages one level marker on the TriPeaks map: it tints the marker's sprite and shows the earned
 * star and red-star icons by moving texture coordinates. InitColor finds the level from the parent
 * object's name, reads that level's location and time of day from TripeaksGlobals, and shifts the
 * level sprite's UVs once. Both public entry points call InitColor lazily until it has run.
 * UpdateStarStatus keeps a cached flag for each star and changes a quad only when that flag
 * changes. This works because every star quad's UVs are shifted relative to their current
 * position, so the cached flags must always match what is drawn.
 */
using System;
using Raltero.Api;
using Ixviro.V1_1;
using UnityEngine;

public class TriPeaksMapLevelNode : MonoBehaviour
{
	public QuadNode stars;

	public QuadNode redStars;

	public TextField levelNameField;

	/// <summary>
	/// Set once the sprite tint has been applied, or once InitColor finds that it never can be. It
	/// stays false only while the level's data is not loaded yet, so InitColor runs again on the
	/// next call.
	/// </summary>
	private bool initedColor;

	/// <summary>
	/// Cached star states, all false at first. This assumes the authored UVs show the unearned
	/// look. Each flag records which way its quad was last shifted, so a flag must change only
	/// together with a call to UpdateStarQuad.
	/// </summary>
	public bool wasReached;

	private bool wasCompleted;

	private bool wasSpeeded;

	private bool wasStreaked;

	private bool wasRedCompleted;

	private bool wasRedSpeed;

	private bool wasRedStreaked;

	private void InitColor()
	{
		Transform t = transform;
		Transform parent = t.parent;
		// A destroyed or missing parent gives an empty name, which then fails the length check.
		string parentName = (!parent) ? string.Empty : ((UnityEngine.Object)parent).name;
		bool retryLater = false;
		int levelIndex;
		// Characters 4 to 6 of the parent name hold a 1-based level number. For example, a name
		// with "012" in that place gives levelIndex 11 after the decrement below.
		if (parentName.Length >= 6 && int.TryParse(parentName.Substring(3, 3), out levelIndex))
		{
			levelIndex--;
			if (0 <= levelIndex)
			{
				// Only this path can defer. The index is valid, but the globals or their database
				// may not exist yet, so initedColor stays false and a later call tries again.
				retryLater = true;
				if (TripeaksGlobals.Inst != null && TripeaksGlobals.Inst.playfieldDataDB != null)
				{
					retryLater = false;
					PlayfieldData[] playfieldDataDB = TripeaksGlobals.Inst.playfieldDataDB.playfieldDataDB;
					if (playfieldDataDB != null && levelIndex < playfieldDataDB.Length)
					{
						PlayfieldData playfieldData = playfieldDataDB[levelIndex];
						if (playfieldData != null)
						{
							int uOffset = 0;
							int vOffset = 0;
							initedColor = true;
							switch (playfieldData.newGetAwayID)
							{
							case TriPeaksGetAways.NewGetAwayID.loc_TikiBeach:
							case TriPeaksGetAways.NewGetAwayID.loc_CoconutGrove:
							case TriPeaksGetAways.NewGetAwayID.loc_TikiTorchCorner:
							case TriPeaksGetAways.NewGetAwayID.loc_TidePool:
								switch (playfieldData.timdOfDay)
								{
								case TriPeaksGetAways.TimeOfDay.day:
									break;
								case TriPeaksGetAways.TimeOfDay.sunset:
									vOffset = 1;
									break;
								case TriPeaksGetAways.TimeOfDay.night:
									uOffset = 1;
									vOffset = 3;
									break;
								}
								break;
							case TriPeaksGetAways.NewGetAwayID.loc_LimeStoneHill:
								switch (playfieldData.timdOfDay)
								{
								case TriPeaksGetAways.TimeOfDay.sunset:
									vOffset = 3;
									break;
								case TriPeaksGetAways.TimeOfDay.night:
									uOffset = 1;
									vOffset = 3;
									break;
								default:
									vOffset = 2;
									break;
								}
								break;
							case TriPeaksGetAways.NewGetAwayID.loc_VolcanoFootForest:
								switch (playfieldData.timdOfDay)
								{
								case TriPeaksGetAways.TimeOfDay.sunset:
									uOffset = 2;
									break;
								case TriPeaksGetAways.TimeOfDay.night:
									uOffset = 1;
									vOffset = 1;
									break;
								default:
									uOffset = 1;
									vOffset = 2;
									break;
								}
								break;
							case TriPeaksGetAways.NewGetAwayID.loc_CaneField:
								switch (playfieldData.timdOfDay)
								{
								case TriPeaksGetAways.TimeOfDay.sunset:
									uOffset = 2;
									break;
								case TriPeaksGetAways.TimeOfDay.night:
									uOffset = 1;
									break;
								default:
									uOffset = 1;
									vOffset = 2;
									break;
								}
								break;
							case TriPeaksGetAways.NewGetAwayID.loc_underwater:
								switch (playfieldData.timdOfDay)
								{
								case TriPeaksGetAways.TimeOfDay.sunset:
									vOffset = 1;
									break;
								case TriPeaksGetAways.TimeOfDay.night:
									uOffset = 1;
									vOffset = 3;
									break;
								default:
									vOffset = 2;
									break;
								}
								break;
							default:
								switch (playfieldData.timdOfDay)
								{
								case TriPeaksGetAways.TimeOfDay.sunset:
									uOffset = 2;
									break;
								case TriPeaksGetAways.TimeOfDay.night:
									vOffset = 2;
									break;
								default:
									uOffset = 1;
									vOffset = 2;
									break;
								}
								break;
							}
							// Example: TikiBeach at night gives (1, 3), so each UV moves by (1/3,
							// -0.75).
							if (uOffset != 0 || vOffset != 0)
							{
								Transform transform = t.Find("loc_levelnew/sprite_level");
								if ((bool)(UnityEngine.Object)transform)
								{
									QuadNode component = transform.GetComponent<QuadNode>();
									if ((bool)(UnityEngine.Object)component)
									{
										QuadNodeQuad[] quads = component.quads;
										// The break after the first pass means only quads[0] is
										// shifted.
										foreach (QuadNodeQuad quadNodeQuad in quads)
										{
											Vector2 vector = new Vector2((float)uOffset * 1f / 3f, (float)vOffset * -0.25f);
											quadNodeQuad.uv00 += vector;
											quadNodeQuad.uv01 += vector;
											quadNodeQuad.uv10 += vector;
											quadNodeQuad.uv11 += vector;
											break;
										}
										// Marks the QuadNode so its changed UVs are picked up.
										component.dirty = true;
									}
								}
							}
						}
					}
				}
			}
		}
		// Covers a name that fails to parse, a negative index, and a missing level entry, so
		// InitColor is not tried again for this node.
		if (!initedColor && !retryLater)
		{
			initedColor = true;
		}
	}

	/// <summary>
	/// Handles a tap on this level. The level loads unless a cross-promo exists for
	/// TriPeaks.trackId and is not installed. In that case only the promo is shown. The briefcases
	/// close only when TriPeaks.SetLevelToBeLoaded reports success.
	/// </summary>
	public void SetLevelToBeLoaded(Ixviro.V1_0.Dispatcher sender)
	{
		if (!initedColor)
		{
			InitColor();
		}
		if ((bool)(UnityEngine.Object)TriPeaks.Inst)
		{
			TriPeaks.Inst.SetBriefcaseViewsToPassthrough(sender);
		}
		CrossPromo byTrackId = CrossPromoMgr.Inst.GetByTrackId(TriPeaks.trackId);
		if (byTrackId != null)
		{
			if (byTrackId.IsInstalled())
			{
				if (TriPeaks.Inst.SetLevelToBeLoaded(sender))
				{
					NewUICompatibilityHelper.Inst.CloseAllBriefcases();
				}
			}
			else
			{
				byTrackId.ShowPromo();
			}
		}
		else if (TriPeaks.Inst.SetLevelToBeLoaded(sender))
		{
			NewUICompatibilityHelper.Inst.CloseAllBriefcases();
		}
	}

	/// <summary>
	/// Syncs the three normal stars and three red stars with the given flags. Quads 0, 1 and 2
	/// stand for completion, speed and streak in both sets. An unreached level that was already
	/// hidden returns early. Star flags are then left unchanged until the level is reached again.
	/// </summary>
	public void UpdateStarStatus(bool reached, bool completed, bool speeded, bool streaked, LeaderboardEventPlayerData.RedStarLevel redStarLevel)
	{
		if (!initedColor)
		{
			InitColor();
		}
		if (stars == null)
		{
			Debug.LogWarning("TriPeaksMapLevelNode.UpdateStartStatus returned because stars = null");
			return;
		}
		if (wasReached != reached)
		{
			wasReached = reached;
			// When reached becomes false, this hides the stars, but the code goes on so the cached
			// flags still follow the inputs.
			stars.gameObject.SetActive(reached);
		}
		else if (!reached)
		{
			return;
		}
		if (wasCompleted != completed)
		{
			wasCompleted = completed;
			UpdateStarQuad(stars.quads[0], completed);
			stars.dirty = true;
		}
		if (wasSpeeded != speeded)
		{
			wasSpeeded = speeded;
			UpdateStarQuad(stars.quads[1], speeded);
			stars.dirty = true;
		}
		if (wasStreaked != streaked)
		{
			wasStreaked = streaked;
			UpdateStarQuad(stars.quads[2], streaked);
			stars.dirty = true;
		}
		if (!(redStars != null))
		{
			return;
		}
		// Red stars are shown only when there is current event player data with event data and the
		// level is reached. Their visibility is set on every call, not only on change.
		LeaderboardEventPlayerData orCreateCurrentEventPlayerData = LeaderboardEventPlayerDB.Inst.GetOrCreateCurrentEventPlayerData();
		bool showRedStars = false;
		if (orCreateCurrentEventPlayerData != null)
		{
			LeaderboardEventStaticData eventData = orCreateCurrentEventPlayerData.GetEventData();
			showRedStars = eventData != null && reached;
		}
		redStars.gameObject.SetActive(showRedStars);
		if (!showRedStars)
		{
			return;
		}
		bool redStarsChanged = false;
		if (redStarLevel == null)
		{
			// A null level is replaced with a default-constructed RedStarLevel, so the cached red
			// flags are compared against its default values.
			redStarLevel = new LeaderboardEventPlayerData.RedStarLevel();
		}
		if (wasRedCompleted != redStarLevel.completion)
		{
			wasRedCompleted = redStarLevel.completion;
			UpdateStarQuad(redStars.quads[0], redStarLevel.completion);
			redStarsChanged = true;
		}
		if (wasRedSpeed != redStarLevel.time)
		{
			wasRedSpeed = redStarLevel.time;
			UpdateStarQuad(redStars.quads[1], redStarLevel.time);
			redStarsChanged = true;
		}
		if (wasRedStreaked != redStarLevel.streak)
		{
			wasRedStreaked = redStarLevel.streak;
			UpdateStarQuad(redStars.quads[2], redStarLevel.streak);
			redStarsChanged = true;
		}
		if (redStarsChanged)
		{
			redStars.dirty = true;
		}
	}

	/// <summary>
	/// Moves all four corners vertically by 0.15625: up when the star is earned, down when it is
	/// lost. Shifting up and then down brings the quad back to where it started, so calls must
	/// alternate, which the change checks in UpdateStarStatus ensure.
	/// </summary>
	private void UpdateStarQuad(QuadNodeQuad quad, bool acquired)
	{
		Vector2 vector = new Vector2(0f, acquired ? 0.15625f : (-0.15625f));
		quad.uv00 += vector;
		quad.uv01 += vector;
		quad.uv10 += vector;
		quad.uv11 += vector;
	}
}
