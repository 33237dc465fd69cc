/*
 * Picks a prize slot by weighted random choice or a forced index and replays a recorded ball track
 * that lands in that slot. Play sums the weights, rolls once and walks the running total.
 * PlayWithSelectedChance asks the ball for a track whose result matches the slot, then subscribes
 * to keyframe and result events. Keyframes after a gap count as bounces, which play a sound, set a
 * random spin and light bumpers near the ball. OnResultKnown unsubscribes, raises onResultIndexHit
 * and lets Update ease the spin to zero.
 */
using UnityEngine;
using System.Collections.Generic;



public class WinomaticPlayback : MonoBehaviour
{
	/// <summary>
	/// One weighted outcome: chance is its weight and rewardIndex the slot its track must land in.
	/// </summary>
	[System.Serializable]
	public class Chance
	{
		public float chance;
		public int rewardIndex;
		public bool autoNormalize;
	}
	
	public PhysicsPlayback ball;
	public bool playOnStart;
	public Chance[] chances;
	
	/// <summary>
	/// Zero or more forces that reward index on every Play; -1 leaves it random.
	/// </summary>
	public int rigged = -1;
	
	/// <summary>
	/// Slot of the current track, passed to onResultIndexHit.
	/// </summary>
	int curResultIndex = -1;
	public event Delegates.Action<int, float> onResultIndexHit;
	float lastKeyframeTime = 0.0f;
	Vector3 extraAngleSpeed;
	public float spinSpeed = 180.0f * 1.125f;
	bool slowingDown = false;
	
	[System.NonSerialized] public List<BumperHead> bumperHeads;

	
	public PhysicsRecordingData.Track Play()
	{
		if ( rigged >= 0 )
		{
			return PlayPredetermined(rigged);
		}
		
		float totalChance = 0;
		foreach( Chance chance in chances )
		{
			totalChance += chance.chance;
		}
		
		// Weights 1, 3 and 6 give a total of 10. A roll of 2.5 passes the first running sum (1)
		// and stops at 4, picking the second. A zero weight is never picked. If all weights are
		// zero the roll is 0, nothing exceeds it, and null is returned.
		float roll = Random.Range(0f, totalChance);
		totalChance = 0;
		foreach( Chance chance in chances )
		{
			totalChance += chance.chance;
			if ( roll < totalChance )
			{
				return PlayWithSelectedChance(chance);
			}
		}
		
		return null;
	}
	
	public PhysicsRecordingData.Track PlayPredetermined(int rewardIndex)
	{
		if ( rigged >= 0 )
		{
			rewardIndex = rigged;
		}
		
		// Sort the array by how close to the reward index they are.
		System.Array.Sort(
			chances,
			(a, b) => MathUtil.Dist(a.rewardIndex, rewardIndex).CompareTo(MathUtil.Dist(b.rewardIndex, rewardIndex)));
		
		// Play the first one in the list.
		foreach( Chance chance in chances )
		{
			// Only the first entry is tried; if it yields no track, null is returned without
			// trying the others.
			return PlayWithSelectedChance(chance);
		}
		
		return null;
	}
	
	public void Stop()
	{
		if ( ball )
		{
			ball.enabled = false;
			
			ResetExtraRotationSpeed();
			ResetPegColors();
		}
	}
	
	/// <summary>
	/// Ignored when the new weights sum to 0 or less. Otherwise each Chance takes
	/// newChances[rewardIndex], and out-of-range indices get 0. With {0.5,0.3,0.2}, rewardIndex 2
	/// gets 0.2 and rewardIndex 4 gets 0.
	/// </summary>
	public void SetChances(float[] newChances)
	{
		float totalChance = 0;
		foreach( float newChance in newChances )
		{
			totalChance += newChance;
		}
		
		if ( totalChance <= 0 )
		{
			return;
		}
		
		foreach( Chance chance in chances )
		{
			if ( chance.rewardIndex >= 0 && chance.rewardIndex < newChances.Length )
			{
				chance.chance = newChances[chance.rewardIndex];
			}
			else
			{
				chance.chance = 0;
			}
		}
	}
	
	PhysicsRecordingData.Track PlayWithSelectedChance(Chance chance)
	{
		if ( ball )
		{
			ball.enabled = true;
			ResetExtraRotationSpeed();
			ResetPegColors();
			// Play the track that will hit this Chance's rewardIndex.
			PhysicsRecordingData.Track track = ball.PlayTrackStartingNearCurrentTime(
				delegate(int i) { return chance.rewardIndex == i; }
			);
			if ( track != null )
			{
				curResultIndex = chance.rewardIndex;
				lastKeyframeTime = ball.synchedTime;
				
				
				// Removing before adding keeps one subscription per handler even when a new track
				// starts before the last result arrived.
				ball.onPlaybackKeyframe -= OnKeyframe;
				ball.onPlaybackKeyframe += OnKeyframe;
				ball.onResultKnown -= OnResultKnown;
				ball.onResultKnown += OnResultKnown;
			}
			
			return track;
		}
		
		return null;
	}
	
	/// <summary>
	/// Base spin is a steady -spinSpeed around y. Clearing slowingDown stops Update from easing it.
	/// </summary>
	void ResetExtraRotationSpeed()
	{
		extraAngleSpeed = Vector3.zero;
		extraAngleSpeed.y = -spinSpeed;
		slowingDown = false;
		if ( ball )
		{
			ball.lastZAngle = 0;
		}
	}
	
	void ResetPegColors()
	{
		if ( bumperHeads != null )
		{
			for( int i = 0, count = bumperHeads.Count; i < count; ++i )
			{
				BumperHead head = bumperHeads[i];
				
				Renderer renderer = head.r;
				// Only bumpers wearing the shared highlight material are switched back to the
				// captured original.
				if ( renderer && renderer.sharedMaterial == altBumperHeadMat )
				{
					renderer.sharedMaterial = origBumperHeadMat;
				}
			}
		}
	}
	
	void Start()
	{
		ResetExtraRotationSpeed();
		if ( playOnStart )
		{
			Play();
		}
	}
	
	public void OnResultKnown(float time)
	{
		if ( ball )
		{
			ball.onPlaybackKeyframe -= OnKeyframe;
			ball.onResultKnown -= OnResultKnown;
		}
		
		if ( onResultIndexHit != null )
		{
			onResultIndexHit(curResultIndex, time);
		}
		slowingDown = true;
	}
	
	public void OnKeyframe(int i)
	{
		if ( !ball || !ball.data ) return;
		
		float time = ball.synchedTime;
		
		// Always trigger on the first one.
		// Always trigger on the last one.
		if ( i > 0 &&
			time > lastKeyframeTime + (ball.data.simulationDeltaTime * 1.5f) )
		{
			OnChipCollisionBeforeReachingEnd();
		}
		lastKeyframeTime = time;
	}
	
	/// <summary>
	/// Squared distance, so bumpers within about 0.26 units of the ball light up.
	/// </summary>
	float litBumperDistSq = 0.07f;
	Color litBumperColor = new Color(1f, 0.95f, 0.60f);
	
	/// <summary>
	/// The highlight copy is made once from the first lit bumper's material, which is kept so
	/// ResetPegColors can swap back.
	/// </summary>
	[System.NonSerialized] Material origBumperHeadMat;
	[System.NonSerialized] Material altBumperHeadMat;
	
	void OnDestroy()
	{
		// Only the Instantiate copy is destroyed; the original material is just released.
		Destroy(altBumperHeadMat);
		altBumperHeadMat = null;
		origBumperHeadMat = null;
	}
	
	void OnChipCollisionBeforeReachingEnd()
	{
		// play sound
		Jukebox.Inst.PlaySFX("sfx_tShrine_ball_bounce", Random.Range(1.45f, 1.5f));
		
		float speed = Random.value;
		// Using 1 - v² skews toward fast spins: v of 0.5 gives 0.75, and only v near 1 gives near
		// 0.
		speed = 1.0f - speed * speed;
		// flip direction 50% of the time
		float randomFlipDir = UnityEngine.Random.value < 0.5f ? 1f : -1f;
		extraAngleSpeed = new Vector3(0, speed * randomFlipDir * spinSpeed, 0);
		
		if ( bumperHeads != null )
		{
			Vector3 ballPos = ball.transform.position;
			for( int i = 0, count = bumperHeads.Count; i < count; ++i )
			{
				BumperHead head = bumperHeads[i];
				
				if ( (ballPos - head.xfm.position).sqrMagnitude < litBumperDistSq )
				{
					Renderer renderer = head.r;
					if ( renderer != null )
					{
						var origMat = renderer.sharedMaterial;
						if ( origMat != altBumperHeadMat )
						{
							if ( altBumperHeadMat == null )
							{
								origBumperHeadMat = origMat;
								altBumperHeadMat = Instantiate(origMat) as Material;
								altBumperHeadMat.mainTexture = null;
								altBumperHeadMat.color = litBumperColor;
							}
							renderer.sharedMaterial = altBumperHeadMat;
						}
					}
				}
			}
		}
	}
	
	void Update ()
	{
		// Easing runs only after the result is known and stops once the squared speed falls under
		// 0.000001.
		if ( slowingDown &&
			(extraAngleSpeed.sqrMagnitude > 0.000001f) )
		{
			extraAngleSpeed = Ease.Towards(extraAngleSpeed, Vector3.zero, 0.90f);
		}
		
		if ( ball )
		{
			// Spin is applied per second of frame time, added to the ball's extraRotation.
			ball.extraRotation += extraAngleSpeed * Time.deltaTime;
		}
	}
}
