using System;
using UnityEngine;

/// <summary>
/// Plays a recorded physics track back on its object (the Treasure Shrine medallion): the track is picked by the result
/// it ends in, runs on the synchronized clock the moving pegs follow, and tells each keyframe it passes and the moment
/// its result is known.
/// </summary>
public class PhysicsPlayback : MonoBehaviour
{
	public PhysicsRecordingData data;

	public event Delegates.Action<int> onPlaybackKeyframe;
	public event Delegates.Action<float> onResultKnown;

	[NonSerialized] public float lastZAngle;
	[NonSerialized] public Vector3 extraRotation;

	PhysicsRecordingData.Track track;
	float trackTimeOffset;
	int nextKeyframe;
	bool resultSent;

	// The clock of the recording: the one the SynchronizedMovers follow.
	public float synchedTime
	{
		get { return SynchronizedMover.defaultTimeSource == null ? Time.time : SynchronizedMover.defaultTimeSource.time; }
	}

	// Starts the track whose result passes the test and whose start lies nearest the current point of the cycle;
	// null when no track has such a result.
	public PhysicsRecordingData.Track PlayTrackStartingNearCurrentTime(Delegates.ActionWithReturn<bool, int> acceptResult)
	{
		track = null;
		if (data == null || data.tracks == null)
		{
			return null;
		}

		float now = synchedTime - data.startCycleTime;
		float bestDistance = float.MaxValue;
		foreach (PhysicsRecordingData.Track candidate in data.tracks)
		{
			if (candidate.keyframes.Count == 0 || !acceptResult(candidate.resultIndex))
			{
				continue;
			}
			float distance = Mathf.Abs(candidate.keyframes[0].time - now);
			if (distance < bestDistance)
			{
				bestDistance = distance;
				track = candidate;
			}
		}

		if (track != null)
		{
			trackTimeOffset = track.keyframes[0].time - synchedTime;
			nextKeyframe = 0;
			resultSent = false;
			Apply(track.keyframes[0].time);
		}
		return track;
	}

	void Update()
	{
		if (track != null)
		{
			Apply(synchedTime + trackTimeOffset);
		}
	}

	void Apply(float trackTime)
	{
		var keyframes = track.keyframes;
		while (nextKeyframe < keyframes.Count && keyframes[nextKeyframe].time <= trackTime)
		{
			int passed = nextKeyframe++;
			if (onPlaybackKeyframe != null)
			{
				onPlaybackKeyframe(passed);
			}
		}

		if (nextKeyframe <= 0)
		{
			transform.localPosition = keyframes[0].pos;
		}
		else if (nextKeyframe >= keyframes.Count)
		{
			transform.localPosition = keyframes[keyframes.Count - 1].pos;
		}
		else
		{
			PhysicsRecordingData.Keyframe from = keyframes[nextKeyframe - 1];
			PhysicsRecordingData.Keyframe to = keyframes[nextKeyframe];
			float factor = to.time > from.time ? (trackTime - from.time) / (to.time - from.time) : 1f;
			transform.localPosition = from.GetInterpolated(to, factor);
		}
		transform.localEulerAngles = extraRotation + new Vector3(0f, 0f, lastZAngle);

		if (!resultSent && trackTime >= track.resultKnownTime)
		{
			resultSent = true;
			if (onResultKnown != null)
			{
				onResultKnown(synchedTime);
			}
		}
	}
}
