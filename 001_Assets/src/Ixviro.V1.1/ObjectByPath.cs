using System;
using UnityEngine;

namespace Ixviro.V1_1
{
	// A reference to a scene object: the object itself, or the path of its GameObject (and a component type name) to find it by.
	[Serializable]
	public class ObjectByPath
	{
		public UnityEngine.Object obj;
		public string path;
		public string componentName;

		// a restart of the game: references keep nothing static
		public static void StaticCleanup()
		{
		}

		public UnityEngine.Object Obj
		{
			get
			{
				if (obj == null && !string.IsNullOrEmpty(path))
				{
					GameObject go = GameObject.Find(path);
					if (go != null)
					{
						Type componentType = ReflectionUtil.GetType(componentName);
						obj = (componentType != null && typeof(Component).IsAssignableFrom(componentType)) ? (UnityEngine.Object)go.GetComponent(componentType) : go;
					}
				}
				return obj;
			}
			set
			{
				obj = value;
			}
		}

		public GameObject GetGameObject()
		{
			UnityEngine.Object o = Obj;
			if (o is GameObject)
			{
				return (GameObject)o;
			}
			if (o is Component)
			{
				return ((Component)o).gameObject;
			}
			return null;
		}
	}
}
