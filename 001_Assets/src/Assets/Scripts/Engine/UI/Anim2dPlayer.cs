using UnityEngine;

// Plays the named states of a 2D (sprite) animation. The stand-in has no frames: a state plays for one frame.
public class Anim2dPlayer : MonoBehaviour
{
	public bool isPaused;

	string lastAnimStateName;
	bool playing;

	public bool isPlaying
	{
		get { return playing; }
	}

	public string LastAnimStateName
	{
		get { return lastAnimStateName; }
	}

	public void Action(string animStateName)
	{
		lastAnimStateName = animStateName;
		playing = true;
	}

	// moves the playing state on by the given time: with no frames, any step ends it
	public void Step(float deltaTime)
	{
		if (!isPaused)
		{
			playing = false;
		}
	}

	void Update()
	{
		if (!isPaused)
		{
			playing = false;
		}
	}
}
