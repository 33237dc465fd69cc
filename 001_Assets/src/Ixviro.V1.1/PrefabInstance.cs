using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Ixviro.V1_1
{
	// Stands in the scene for a prefab that is instantiated on demand (the LoadAndCall of every dialog).
	// UseType<T> makes the instance of the prefab that holds a T; a type no PrefabInstance holds is made as a blank object with a T.
	public class PrefabInstance : MonoBehaviour
	{
		public enum DestructionMode
		{
			DestroySelf,
			KeepAround,
		}

		public GameObject prefab;
		public int variant;
		public DestructionMode selfDestruct = DestructionMode.DestroySelf;
		public bool instantiateOnStart;
		// holds a started instantiation back
		public bool pauseInstantiate;
		// the instantiation under way (yieldable), null when none
		[NonSerialized]
		public CoroutineHandle activeAsyncLoad;

		static readonly List<PrefabInstance> registered = new List<PrefabInstance>();
		static readonly Dictionary<GameObject, PrefabInstance> instances = new Dictionary<GameObject, PrefabInstance>();

		void Awake()
		{
			registered.Add(this);
		}

		void Start()
		{
			if (instantiateOnStart && activeAsyncLoad == null)
			{
				Instantiate(null);
			}
		}

		void OnDestroy()
		{
			registered.Remove(this);
		}

		public void Instantiate(Delegates.Action<Transform> onDone)
		{
			activeAsyncLoad = UpdateMgr.InstGuaranteed.StartSequence(gameObject, DoInstantiate(onDone));
		}

		IEnumerator DoInstantiate(Delegates.Action<Transform> onDone)
		{
			while (pauseInstantiate)
			{
				yield return null;
			}
			Transform t = MakeInstance(null);
			activeAsyncLoad = null;
			if (selfDestruct == DestructionMode.DestroySelf)
			{
				Destroy(this);
			}
			if (onDone != null)
			{
				onDone(t);
			}
		}

		Transform MakeInstance(Type type)
		{
			GameObject go = prefab != null ? (GameObject)Instantiate(prefab, transform) : new GameObject(type != null ? type.Name : name);
			if (prefab == null)
			{
				go.transform.SetParent(transform, false);
				if (type != null)
				{
					go.AddComponent(type);
				}
			}
			instances[go] = this;
			return go.transform;
		}

		public static void UseType<T>(Delegates.ActionWithReturn<bool> isLoaded, Delegates.Action onReady, bool callOnFailure = false, bool activityIndicator = true, int variant = 0) where T : Component
		{
			UseType(typeof(T), isLoaded, onReady, callOnFailure, activityIndicator, variant);
		}

		// the type is the class whose code passes isLoaded
		public static void UseType(Delegates.ActionWithReturn<bool> isLoaded, Delegates.Action onReady, bool callOnFailure = false, bool activityIndicator = true)
		{
			Type type = isLoaded.Method.DeclaringType;
			while (type != null && !typeof(Component).IsAssignableFrom(type))
			{
				type = type.DeclaringType;
			}
			UseType(type, isLoaded, onReady, callOnFailure, activityIndicator);
		}

		public static void UseType(Type type, Delegates.ActionWithReturn<bool> isLoaded, Delegates.Action onReady, bool callOnFailure = false, bool activityIndicator = true, int variant = 0)
		{
			if (!isLoaded() && type != null)
			{
				PrefabInstance holder = Find(type, variant);
				if (holder != null)
				{
					holder.MakeInstance(type);
				}
				else
				{
					GameObject go = new GameObject(type.Name);
					go.AddComponent(type);
					instances[go] = null;
				}
			}
			if (isLoaded() || callOnFailure)
			{
				onReady();
			}
			else
			{
				Debug.LogError("PrefabInstance: could not load " + type);
			}
		}

		static PrefabInstance Find(Type type, int variant)
		{
			foreach (PrefabInstance pi in registered)
			{
				if (pi != null && pi.variant == variant && pi.prefab != null && pi.prefab.GetComponent(type) != null)
				{
					return pi;
				}
			}
			return null;
		}

		public static IEnumerator InstantiateType<T>() where T : Component
		{
			bool done = false;
			UseType<T>(() => FindObjectOfType(typeof(T)) != null, () => done = true, true, false);
			while (!done)
			{
				yield return null;
			}
		}

		public static IEnumerator DoInstantiateTypeWithActivityIndicator<T>() where T : Component
		{
			bool done = false;
			UseType<T>(() => FindObjectOfType(typeof(T)) != null, () => done = true, true, true);
			while (!done)
			{
				yield return null;
			}
		}

		// destroys the instance that holds the component (variant -1: whichever made it), if its type may be unloaded;
		// children that ask for it are unparented first and live on
		public static void UnloadInstance(Component component, int variant = -1)
		{
			if (component == null || !ReflectionUtil.HasAttribute<CanUnloadPrefabInstanceAttribute>(component.GetType()))
			{
				return;
			}
			GameObject go = component.gameObject;
			PrefabInstance holder;
			if (!instances.TryGetValue(go, out holder) || (variant != -1 && holder != null && holder.variant != variant))
			{
				return;
			}
			instances.Remove(go);
			foreach (AutoUnparentOnPrefabInstanceUnload keep in go.GetComponentsInChildren<AutoUnparentOnPrefabInstanceUnload>(true))
			{
				if (keep.gameObject != go)
				{
					keep.transform.SetParent(null, true);
				}
			}
			Destroy(go);
		}

		public static void SetParent(RectTransform child, RectTransform parent, bool worldPositionStays)
		{
			child.SetParent(parent, worldPositionStays);
		}
	}

	public static class PrefabInstanceExtensions
	{
		public static void UnloadInstance(this Component component, int variant)
		{
			PrefabInstance.UnloadInstance(component, variant);
		}
	}

	// a type whose prefab instance may be destroyed again (PrefabInstance.UnloadInstance)
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class CanUnloadPrefabInstanceAttribute : Attribute
	{
	}
}
