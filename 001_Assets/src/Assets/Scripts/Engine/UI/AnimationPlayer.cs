using UnityEngine;

public interface IAnimationState
{
	string GetName();
}

// Plays the named states of a character's animation; onAnimEnd tells when one ends.
// The stand-in has no clips: a state ends on the next frame.
public class AnimationPlayer : MonoBehaviour
{
	class State : IAnimationState
	{
		public string name;

		public string GetName()
		{
			return name;
		}
	}

	public event Delegates.Action<IAnimationState> onAnimEnd;
	// the clock the animation plays on
	public TimeCategory timeType = TimeCategory.Game;

	State current;
	bool ending;

	public void BlendTo(string stateName)
	{
		SetTo(stateName);
	}

	public void SetTo(string stateName)
	{
		current = new State();
		current.name = stateName;
		ending = true;
	}

	void Update()
	{
		if (ending)
		{
			ending = false;
			if (onAnimEnd != null)
			{
				onAnimEnd(current);
			}
		}
	}
}
