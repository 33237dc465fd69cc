using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Raltero.Utils.Weak;
using UnityEngine;

// The game's saved data: each IStorableRoot object is kept under its key as a JSON file in the persistent data folder.
// Stored are the fields Unity would serialize (public or [SerializeField], not [NonSerialized]); a save waits for
// FlushAll unless it is immediate.
public static class GamePrefs
{
	// Data written before versions were stored counts as this version.
	public static readonly Version legacyVersion = new Version(1, 0);
	static readonly Version currentVersion = new Version(2, 0);

	static readonly object sync = new object();
	static readonly Dictionary<string, string> pending = new Dictionary<string, string>();

	[ThreadStatic]
	static Version loadingVersion;
	[ThreadStatic]
	static bool saveRefused;

	static readonly JsonSerializerSettings settings = new JsonSerializerSettings
	{
		ContractResolver = new StoredFieldsResolver(),
		TypeNameHandling = TypeNameHandling.Auto,
		ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
		ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		Converters = { new VersionConverter() },
		Error = KeepWeaklyStoredDefault,
	};

	// Reads obj back as it was stored (a fresh object when obj is null and nothing is stored); data that cannot be
	// read leaves a fresh object.
	public static void Load<T>(ref T obj) where T : class, IStorableRoot
	{
		T target = (T)Activator.CreateInstance(typeof(T), true);
		string path = PathOf(obj ?? target);
		string text;
		lock (sync)
		{
			if (!pending.TryGetValue(path, out text) && File.Exists(path))
			{
				text = File.ReadAllText(path);
			}
		}

		if (text == null)
		{
			obj = obj ?? target;
			return;
		}

		try
		{
			JObject stored = JObject.Parse(text);
			JToken version = stored["version"];
			loadingVersion = version != null ? Version.Parse((string)version) : legacyVersion;
			using (JsonReader reader = stored["data"].CreateReader())
			{
				JsonSerializer.Create(settings).Populate(reader, target);
			}
		}
		catch (Exception e)
		{
			Debug.LogWarning(string.Format("GamePrefs: stored {0} could not be read, starting anew: {1}", typeof(T).Name, e.Message));
			target = (T)Activator.CreateInstance(typeof(T), true);
		}

		obj = target;
	}

	public static void Save<T>(T obj, bool immediate = false) where T : class, IStorableRoot
	{
		string path = PathOf(obj);
		saveRefused = false;
		var stored = new JObject();
		stored["version"] = currentVersion.ToString();
		stored["data"] = JToken.FromObject(obj, JsonSerializer.Create(settings));
		if (saveRefused)
		{
			return;
		}

		lock (sync)
		{
			pending[path] = stored.ToString(Formatting.None);
			if (immediate)
			{
				Write(path);
			}
		}
	}

	public static void FlushAll()
	{
		lock (sync)
		{
			foreach (string path in new List<string>(pending.Keys))
			{
				Write(path);
			}
		}
	}

	public static T[] CloneStorableArray<T>(T[] array) where T : IStorable
	{
		if (array == null)
		{
			return null;
		}

		T[] clone = new T[array.Length];
		for (int i = 0; i < array.Length; i++)
		{
			clone[i] = array[i] == null ? array[i] : (T)array[i].Clone();
		}
		return clone;
	}

	static string PathOf(IStorableRoot obj)
	{
		string key;
		obj.GetInfo(out key);
		var name = new StringBuilder(key);
		foreach (char c in Path.GetInvalidFileNameChars())
		{
			name.Replace(c, '_');
		}
		return Path.Combine(Application.persistentDataPath, "GamePrefs", name + ".json");
	}

	static void Write(string path)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, pending[path]);
		pending.Remove(path);
	}

	static void KeepWeaklyStoredDefault(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
	{
		object owner = args.ErrorContext.OriginalObject;
		string member = args.ErrorContext.Member as string;
		if (owner != null && member != null && args.CurrentObject == owner)
		{
			FieldInfo field = owner.GetType().GetField(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (field != null && field.IsDefined(typeof(WeaklyStoredAttribute), true))
			{
				args.ErrorContext.Handled = true;
			}
		}
	}

	class StoredFieldsResolver : DefaultContractResolver
	{
		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			var members = new List<MemberInfo>();
			var names = new HashSet<string>();
			for (Type type = objectType; type != null && type != typeof(object); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsNotSerialized || field.IsInitOnly
						|| !(field.IsPublic || field.IsDefined(typeof(SerializeField), true))
						|| typeof(Delegate).IsAssignableFrom(field.FieldType)
						|| typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType)
						|| !names.Add(field.Name))
					{
						continue;
					}
					members.Add(field);
				}
			}
			return members;
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			property.Readable = true;
			property.Writable = true;
			return property;
		}

		protected override JsonObjectContract CreateObjectContract(Type objectType)
		{
			JsonObjectContract contract = base.CreateObjectContract(objectType);
			if (typeof(IStorableCallbackReceiver).IsAssignableFrom(objectType))
			{
				contract.OnDeserializedCallbacks.Add((o, context) => ((IStorableCallbackReceiver)o).PostLoad(loadingVersion));
				contract.OnSerializingCallbacks.Add((o, context) => saveRefused |= !((IStorableCallbackReceiver)o).PreSave());
			}
			return contract;
		}
	}
}
