using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// A sequence run by UpdateMgr. Yield it (from a sequence or a Unity coroutine) to wait until it is done.
public class CoroutineHandle : CustomYieldInstruction
{
	internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
	internal IEnumerator root;
	internal GameObject owner;
	internal bool hasOwner;
	internal SequenceType type;
	internal bool wantsDisable;
	internal float waitLeft;
	internal CoroutineHandle waitingOn;
	internal bool running;
	internal List<Delegates.Action> cleanups;

	public bool IsDone
	{
		get { return !running; }
	}

	public override bool keepWaiting
	{
		get { return running; }
	}
}
