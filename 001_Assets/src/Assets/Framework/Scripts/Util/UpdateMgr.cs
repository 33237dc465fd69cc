using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Runs sequences (IEnumerators) on the player loop. A sequence may yield:
// null (next frame), a number (wait that many seconds, game or real time by its SequenceType),
// a CoroutineHandle (wait until it is done), an IEnumerator (run it nested) or any Unity yield instruction.
public class UpdateMgr : MonoBehaviour
{
	public static UpdateMgr Inst;
	public static bool isQuitting;

	static readonly List<Action> mainThreadActions = new List<Action>();

	readonly List<CoroutineHandle> sequences = new List<CoroutineHandle>();
	CoroutineHandle current;

	public static UpdateMgr InstGuaranteed
	{
		get
		{
			if (Inst == null)
			{
				GameObject go = new GameObject("UpdateMgr");
				DontDestroyOnLoad(go);
				Inst = go.AddComponent<UpdateMgr>();
			}
			return Inst;
		}
	}

	// the sequence being stepped right now (null outside of one)
	internal static CoroutineHandle Current
	{
		get { return Inst != null ? Inst.current : null; }
	}

	public static void RunOnMainThread(Action action)
	{
		lock (mainThreadActions)
		{
			mainThreadActions.Add(action);
		}
	}

	void Awake()
	{
		if (Inst == null)
		{
			Inst = this;
		}
	}

	void OnDestroy()
	{
		if (Inst == this)
		{
			Inst = null;
		}
	}

	void OnApplicationQuit()
	{
		isQuitting = true;
		foreach (CoroutineHandle seq in sequences.ToArray())
		{
			StopSequence(seq, true);
		}
	}

	public CoroutineHandle StartSequence(IEnumerator seq, SequenceType type = SequenceType.Normal, bool wantsDisable = false, bool singleton = false)
	{
		return StartSequence((GameObject)null, seq, type, wantsDisable, singleton);
	}

	// with an owner, the sequence ends when the owner is destroyed;
	// wantsDisable: the sequence stands still while the game is paused (Time.timeScale 0);
	// singleton: if this very sequence (the same IEnumerator) already runs, its handle is returned instead of running it twice.
	public CoroutineHandle StartSequence(GameObject owner, IEnumerator seq, SequenceType type = SequenceType.Normal, bool wantsDisable = false, bool singleton = false)
	{
		if (singleton)
		{
			foreach (CoroutineHandle other in sequences)
			{
				if (other.running && other.root == seq)
				{
					return other;
				}
			}
		}
		CoroutineHandle handle = new CoroutineHandle();
		handle.owner = owner;
		handle.hasOwner = !ReferenceEquals(owner, null);
		handle.type = type;
		handle.wantsDisable = wantsDisable;
		handle.running = true;
		handle.root = seq;
		handle.stack.Push(seq);
		sequences.Add(handle);
		Step(handle, 0f);
		return handle;
	}

	public CoroutineHandle StartSequence(ref CoroutineHandle handle, IEnumerator seq, SequenceType type = SequenceType.Normal, bool wantsDisable = false)
	{
		StopSequence(handle, true);
		handle = StartSequence(seq, type, wantsDisable);
		return handle;
	}

	public CoroutineHandle StartSequence(ref CoroutineHandle handle, GameObject owner, IEnumerator seq, SequenceType type = SequenceType.Normal)
	{
		StopSequence(handle, true);
		handle = StartSequence(owner, seq, type);
		return handle;
	}

	// ignoreIfNotRunning: no warning for a handle that is null or already done
	public void StopSequence(CoroutineHandle handle, bool ignoreIfNotRunning = false)
	{
		if (handle == null || !handle.running)
		{
			if (!ignoreIfNotRunning)
			{
				Debug.LogWarning("UpdateMgr.StopSequence: the sequence is not running");
			}
			return;
		}
		End(handle);
	}

	void End(CoroutineHandle handle)
	{
		handle.running = false;
		handle.stack.Clear();
		handle.waitingOn = null;
		sequences.Remove(handle);
		if (handle.cleanups != null)
		{
			List<Delegates.Action> cleanups = handle.cleanups;
			handle.cleanups = null;
			foreach (Delegates.Action cleanup in cleanups)
			{
				cleanup();
			}
		}
	}

	void Update()
	{
		Action[] actions;
		lock (mainThreadActions)
		{
			actions = mainThreadActions.ToArray();
			mainThreadActions.Clear();
		}
		foreach (Action action in actions)
		{
			action();
		}

		foreach (CoroutineHandle handle in sequences.ToArray())
		{
			if (!handle.running)
			{
				continue;
			}
			if (handle.hasOwner && handle.owner == null)
			{
				End(handle);
				continue;
			}
			if (handle.wantsDisable && Time.timeScale == 0f)
			{
				continue;
			}
			Step(handle, handle.type == SequenceType.Normal ? Time.deltaTime : Time.unscaledDeltaTime);
		}
	}

	void Step(CoroutineHandle handle, float dt)
	{
		if (handle.waitingOn != null)
		{
			if (!handle.waitingOn.IsDone)
			{
				return;
			}
			handle.waitingOn = null;
		}
		if (handle.waitLeft > 0f)
		{
			handle.waitLeft -= dt;
			if (handle.waitLeft > 0f)
			{
				return;
			}
			handle.waitLeft = 0f;
		}

		CoroutineHandle outer = current;
		current = handle;
		try
		{
			while (handle.running && handle.stack.Count > 0)
			{
				IEnumerator top = handle.stack.Peek();
				if (!top.MoveNext())
				{
					handle.stack.Pop();
					continue;
				}
				if (!handle.running)
				{
					break;
				}
				if (Yield(handle, top.Current))
				{
					return;
				}
			}
			if (handle.running)
			{
				End(handle);
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			if (handle.running)
			{
				End(handle);
			}
		}
		finally
		{
			current = outer;
		}
	}

	// true when the sequence waits; false when it goes on at once (a nested sequence was pushed)
	bool Yield(CoroutineHandle handle, object value)
	{
		if (value == null)
		{
			return true;
		}
		if (value is float || value is double || value is int)
		{
			handle.waitLeft = Convert.ToSingle(value);
			return true;
		}
		CoroutineHandle other = value as CoroutineHandle;
		if (other != null)
		{
			handle.waitingOn = other;
			return true;
		}
		AsyncOperation op = value as AsyncOperation;
		if (op != null)
		{
			handle.stack.Push(WaitFor(op));
			return false;
		}
		IEnumerator nested = value as IEnumerator;
		if (nested != null)
		{
			handle.stack.Push(nested);
			return false;
		}
		handle.stack.Push(WaitForUnity(value));
		return false;
	}

	static IEnumerator WaitFor(AsyncOperation op)
	{
		while (!op.isDone)
		{
			yield return null;
		}
	}

	// any other yield instruction (WaitForSeconds, WaitForEndOfFrame, WWW ...) is waited on by the engine
	IEnumerator WaitForUnity(object instruction)
	{
		bool done = false;
		StartCoroutine(Relay(instruction, () => done = true));
		while (!done)
		{
			yield return null;
		}
	}

	static IEnumerator Relay(object instruction, Action onDone)
	{
		yield return instruction;
		onDone();
	}
}
