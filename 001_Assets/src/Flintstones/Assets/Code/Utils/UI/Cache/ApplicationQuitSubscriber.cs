/*
 * Runs subscribed callbacks when one shared, lazily created GameObject is destroyed. Subscribe
 * creates that object on demand. OnDestroy clears the static reference before invoking the
 * callbacks, so a later Subscribe builds a fresh object.
 */
using System;
using UnityEngine;

public class ApplicationQuitSubscriber : MonoBehaviour
{
	private static ApplicationQuitSubscriber Inst;
	
	public static void Subscribe(Delegates.Action action)
	{
		if(Inst == null)
		{
			Inst = new GameObject("ApplicationQuitSubscriber").AddComponent<ApplicationQuitSubscriber>();
			SceneHelper.Immortalize(Inst.gameObject);
		}
		Inst.onApplicationQuit += action;
	}
	
	public static void Unsubscribe(Delegates.Action action)
	{
		if(Inst != null)
		{
			Inst.onApplicationQuit -= action;
		}
	}
	
	private event Delegates.Action onApplicationQuit;
	
	private void Awake()
	{
		// An instance added some other way becomes the shared one if none exists yet.
		if(Inst == null)
		{
			Inst = this;
		}
	}
	
	private void OnDestroy()
	{
		if(Inst == this)
		{
			Inst = null;
		}
		if(onApplicationQuit != null)
		{
			onApplicationQuit();
		}
	}
}
