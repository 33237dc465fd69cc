using System.Collections.Generic;
using Raltero.Api;

// The device's back button: each screen registers its handler under a name; the latest one answers.
// While paused, a back press does nothing.
public static class HardwareEventsUtils
{
	class Entry
	{
		public string key;
		public RalteroApplication.HardwareBackPressedHandler handler;
		public RalteroApplication.HardwareBackPressedHandler wrapper;
	}

	static readonly List<Entry> entries = new List<Entry>();
	static bool paused;

	public static void PauseBackBtn()
	{
		paused = true;
	}

	public static void ResumeBackBtn()
	{
		paused = false;
	}

	public static void RegisterBackBtnEvent(string key, RalteroApplication.HardwareBackPressedHandler handler)
	{
		Entry entry = new Entry();
		entry.key = key;
		entry.handler = handler;
		entry.wrapper = () =>
		{
			if (!paused)
			{
				handler();
			}
		};
		entries.Add(entry);
		RalteroApplication.Instance.AddHardwareBackEventCallback(entry.wrapper);
	}

	public static void UnregisterBackBtnEvent(string key, RalteroApplication.HardwareBackPressedHandler handler)
	{
		for (int i = entries.Count - 1; i >= 0; i--)
		{
			Entry entry = entries[i];
			if (entry.key == key && entry.handler == handler)
			{
				entries.RemoveAt(i);
				RalteroApplication.Instance.RemoveHardwareBackEventCallback(entry.wrapper);
				return;
			}
		}
	}

	public static void Reset()
	{
		foreach (Entry entry in entries)
		{
			RalteroApplication.Instance.RemoveHardwareBackEventCallback(entry.wrapper);
		}
		entries.Clear();
		paused = false;
	}
}
