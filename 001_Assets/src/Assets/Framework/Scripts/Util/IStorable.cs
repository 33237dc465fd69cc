using System;

// An object that GamePrefs keeps: it copies itself.
public interface IStorable
{
	object Clone();
}

// A stored object that stands on its own in GamePrefs, under its key.
public interface IStorableRoot
{
	void GetInfo(out string key);
}

// A stored object that is told when it was loaded (with the version that wrote it) and asked before it is saved.
public interface IStorableCallbackReceiver
{
	void PostLoad(Version version);

	bool PreSave();
}
