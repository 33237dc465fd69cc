/*
 * Keeps the attached Animator on the most recently requested state and replays it each frame if
 * the Animator has moved elsewhere; a request made before Start plays once Start fetches the
 * Animator.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class PeleCharacterAnimator : MonoBehaviour
{
	private string nextAnimName;
	private Animator anim;

	void Start()
	{
		anim = gameObject.GetComponent<Animator>();
		if (nextAnimName != null)
		{
			anim.Play(nextAnimName);
		}
	}

	public void PlayAnimation(string animName_)
	{
		nextAnimName = animName_;
		gameObject.GetComponent<Animator>().Play(nextAnimName);
	}

	void Update()
	{
		if (!anim.GetCurrentAnimatorStateInfo(0).IsName(nextAnimName))
		{
			anim.Play(nextAnimName);
		}
	}
}
