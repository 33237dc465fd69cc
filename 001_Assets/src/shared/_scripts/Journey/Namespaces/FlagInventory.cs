/*
 * Stores a player's persistent flags and counters in synced data. A few fixed booleans are exposed
 * as properties that flush on every set. A general flags dictionary holds typed values by string
 * key; its getters return the caller's default when a key is missing or holds another data type,
 * and its setters replace such an entry with a fresh one of the right type. Daily analytics keep a
 * per-day dictionary inside flags under a month-day-year key, counting events per key, and the
 * query methods walk back from today's local date to find the days that contain a key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FlagInventory : SyncDataPlayerNamespace, IFlagInventory
{
  
    // flags
    [SerializeField]
    SyncBoolData world2Unlock = new SyncBoolData();

    [SerializeField]
    SyncBoolData world3Unlock = new SyncBoolData();
    
    [SerializeField]
    SyncBoolData inboxTutorialDone = new SyncBoolData();
    
    [SerializeField]
    SyncBoolData volcanoCardTutorialSeen = new SyncBoolData();
  
    [SerializeField]
    SyncBoolData everJoinedClub = new SyncBoolData();

    //use this for flagInventory
    public SyncDictData flags = new SyncDictData();
    
    /// <summary>
    /// Maps an event key to the local day string of its first daily-analytics record; once an entry
    /// is non-empty it is kept.
    /// </summary>
    [SerializeField]
    SyncDictData firstDay = new SyncDictData();
    
    /// <summary>
    /// Cached segment values, keyed by segment type and stored as string primitives.
    /// </summary>
    [SerializeField]
    SyncDictData segmentValues = new SyncDictData();

    // STATIC
    private static FlagInventory inst;
    /// <summary>
    /// Loads from GamePrefs on first access. The completion handler is subscribed and
    /// PostDeserialization is run only when a stored instance is found. While none exists, loading
    /// is retried on every access.
    /// </summary>
    public static FlagInventory Inst
    {
        get
        {
            if (inst == null)
            {
                GamePrefs.Load(ref inst);
                if (inst != null)
                {
                    inst.onSyncServerDataComplete += inst.HandleonSyncServerDataComplete ;                    
                    inst.PostDeserialization();
                }
            }
            
            return inst;
        }
    }

    public void HandleonSyncServerDataComplete()
    {

    }
  
    /// <summary>
    /// Each flag setter flushes immediately, so setting several flags in a row flushes once per
    /// set.
    /// </summary>
    public bool World2Unlock
    {
        get
        {
            return world2Unlock.Enabled;
        }
        set
        {
            world2Unlock.Enabled = value;
            Flush();
        }
    }
    
    public bool World3Unlock
    {
        get
        {
            return world3Unlock.Enabled;
        }
        set
        {
            world3Unlock.Enabled = value;
            Flush();
        }
    }
    
    public bool InboxTutorialDone
    {
        get
        {
            return inboxTutorialDone.Enabled;
        }
        set
        {
            inboxTutorialDone.Enabled = value;
            Flush();
        }
    }
  
    public bool VolcanoCardTutorialSeen
    {
        get
        {
            return volcanoCardTutorialSeen.Enabled;
        }
        set
        {
            volcanoCardTutorialSeen.Enabled = value;
            Flush();
        }
    }
   
    public bool EverJoinedClub
    {
        get
        {
            return everJoinedClub.Enabled;
        }
        set
        {
            everJoinedClub.Enabled = value;
            Flush();
        }
    }
    

    /// <summary>
    /// A key holding another data type fails the as cast and yields defaultValue rather than
    /// throwing; e.g. after SetInt("a", 3), GetFloat("a") returns 0.0f, because
    /// SyncPrimitiveData&lt;int&gt; is not SyncPrimitiveData&lt;float&gt;.
    /// </summary>
    public T GetValue<T>(string key, T defaultValue)
    {
        if (flags.Contains(key))
        {
            SyncPrimitiveData<T> data = flags[key] as SyncPrimitiveData<T>;

            if (data == null)
            {
                return defaultValue;
            }

            return data.Data;
        }
        
        return defaultValue;
    }

    /// <summary>
    /// An existing entry of another type under the key is replaced by a new
    /// SyncPrimitiveData&lt;T&gt;, so its old value is lost. The Data setter throws FormatException
    /// for a non-null value that is neither primitive nor string.
    /// </summary>
    public void SetValue<T>(string key, T value, bool flush = true)
    {
        SyncPrimitiveData<T> data = null;
        if (flags.Contains(key))
        {
            data = flags[key] as SyncPrimitiveData<T>;
        }
        if (data == null)
        {
            data = new SyncPrimitiveData<T>();
            flags[key] = data;
        }
        data.Data = value;

        if (flush)
        {
            Flush();
        }
    }

    public int GetInt(string key, int defaultValue = 0)
    {
        return GetValue<int>(key, defaultValue);
    }

    public void SetInt(string key, int value, bool flush = true)
    {
        SetValue<int>(key, value, flush);
    }

    /// <summary>
    /// The default applies only to missing or mistyped keys; a stored null string comes back as
    /// null.
    /// </summary>
    public string GetString(string key, string defaultValue = "")
    {
        return GetValue<string>(key, defaultValue);
    }

    public void SetString(string key, string value, bool flush = true)
    {
        SetValue<string>(key, value, flush);
    }

    public float GetFloat(string key, float defaultValue = 0.0f)
    {
        return GetValue<float>(key, defaultValue);
    }

    public void SetFloat(string key, float value, bool flush = true)
    {
        SetValue<float>(key, value, flush);
    }
    
    public bool GetBool(string key, bool defaultValue  = false)
    {
        return GetValue<bool>(key, defaultValue);
    }
    
    public void SetBool(string key, bool value, bool flush = true)
    {
        SetValue<bool>(key, value, flush);
    }

    /////For the new flags type/////////////////
    public int GetMergedInt(string key, int defaultValue = 0)
    {
        // Reads only SyncIntData entries, as written by ApplyDelta. A value stored with SetInt is
        // a SyncPrimitiveData<int>, so this returns defaultValue for it.
        if (flags.Contains(key))
        {
            SyncIntData data = flags[key] as SyncIntData;
            
            if (data == null)
            {
                return defaultValue;
            }
            
            return data.Data;
        }
        
        return defaultValue;
    }
    
    /// <summary>
    /// A missing key, or one holding another type, gets a fresh SyncIntData before the delta is
    /// applied, so a value written with SetInt is not carried over into the counter.
    /// </summary>
    public void ApplyDelta(string key, int delta, bool flush = true)
    {
        SyncIntData data = null;
        if (flags.Contains(key))
        {
            data = flags[key] as SyncIntData;
        }
        if (data == null)
        {
            data = new SyncIntData();
            flags[key] = data;
        }
        data.ApplyDelta(delta);
        
        if (flush)
        {
            Flush();
        }
    }

    /////For the new flags type2/////////////////
    public bool GetMergedBoolean(string key)
    {
        // Missing keys and entries that are not SyncBoolData both read as false, the same as a
        // flag that was never enabled.
        if (flags.Contains(key))
        {
            SyncBoolData data = flags[key] as SyncBoolData;
            
            if (data == null)
            {
                return false;
            }
            
            return data.Enabled;
        }
        
        return false;
    }
    
    /// <summary>
    /// Only ever sets the flag to true. A non-SyncBoolData entry under the key is replaced first.
    /// </summary>
    public void EnableBoolData(string key, bool flush = true)
    {
        SyncBoolData data = null;
        if (flags.Contains(key))
        {
            data = flags[key] as SyncBoolData;
        }
        if (data == null)
        {
            data = new SyncBoolData();
            flags[key] = data;
        }      
        data.Enabled = true;
        
        if (flush)
        {
            Flush();
        }
    }
    
    ///Daily Logic of Flag Inventory///////////////////////////////////////////
    private string GetFirstDayValue(string key)
    {
        // Returns null both when the key has no record and when its entry is not a string
        // primitive.
        if (firstDay.Contains(key))
        {
            SyncPrimitiveData<string> data = firstDay[key] as SyncPrimitiveData<string>;
            
            if (data == null)
            {
                return null;
            }
            
            return data.Data;
        }
        
        return null;
    }

    /// <summary>
    /// Writes today's local day string only when no first day is recorded, so later calls leave the
    /// first day in place. It neither flushes nor queues a flush; RecordDailyAnalytics does that
    /// afterwards.
    /// </summary>
    private void RecordFirstDayValue(string key)
    {
        string firstRecordVal = GetFirstDayValue(key);
        if (string.IsNullOrEmpty(firstRecordVal))
        {
            DateTime now = CurrentTime.Now().ToLocalTime();
            string dayStr = GetDayStr(now);
            SyncPrimitiveData<string> data = new SyncPrimitiveData<string>();
            data.Data = dayStr;
            firstDay[key] = data;
        }
    }
    
    /// <summary>
    /// Splits keys on commas, dropping empty pieces, and adds one to each piece's counter in
    /// today's bucket inside flags, creating the bucket and counters as needed. Example: "a,,b"
    /// yields a and b, each incremented once; "a,a" increments a twice.
    /// </summary>
    public void RecordDailyAnalytics(string keys, bool flush = false)
    {
        DateTime now = CurrentTime.Now().ToLocalTime();
        string dayStr = GetDayStr(now);
        SyncDictData flagsForToday = null;
        if (flags.Contains(dayStr))
        {
          flagsForToday = flags[dayStr] as SyncDictData;
        }
        if (flagsForToday == null)
        {
          flagsForToday = new SyncDictData();
          flags[dayStr] = flagsForToday;
        }
        string[] keysArr = keys.Split(",".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
        foreach (string k in keysArr)
        {
            SyncIntData val = null;
            if (flagsForToday.Contains(k))
            {
                val = flagsForToday[k] as SyncIntData;
            }
            if (val == null)
            {
                val = new SyncIntData();
                flagsForToday[k] = val;
            }
            // A zero count means this is the key's first event in today's bucket. That is the only
            // point where its first day gets recorded.
            if (val.Data == 0)
            {
                RecordFirstDayValue(k);
            }
            val.ApplyDelta(1);
        }
        
        // Passing flush as true writes immediately; the default only queues a flush.
        if (flush)
        {
            Flush();     
        }
        else
        {
            QueueFlush();
        }
    }

    /// <summary>
    /// Parses the stored month-day-year string with DateTime.TryParse under the current culture's
    /// date rules, then returns the whole days from that midnight to now. Example: a first day two
    /// days ago, checked at 10:00, gives a span of 2 days 10 hours, so the result is 2. Returns
    /// Int32.MinValue when there is no record or parsing fails.
    /// </summary>
    public int GetNumDaysSinceFirst(string key)
    {
        string firstVal = GetFirstDayValue(key);
        DateTime firstDay;
        if (!string.IsNullOrEmpty(firstVal) && DateTime.TryParse(firstVal, out firstDay))
        {
            DateTime now = CurrentTime.Now().ToLocalTime();
            TimeSpan diff = now - firstDay;
            return diff.Days;
        }
        
        return Int32.MinValue;
    }
    
    /// <summary>
    /// Checks offsets from 0 (today) through maxDaysToTrack inclusive and returns the nearest
    /// offset whose bucket contains the key, whatever its count; e.g. events only yesterday give 1.
    /// Returns Int32.MinValue if no day matches.
    /// </summary>
    public int GetMostRecentDayWithEvent(string key)
    {
        DateTime now = CurrentTime.Now().ToLocalTime();
        for (int i = 0; i <= DailyAnalyticsTrackerDB.Inst.maxDaysToTrack; i++)
        {
            DateTime d = now.Subtract(TimeSpan.FromDays(i));
            string dayStr = GetDayStr(d);
            SyncDictData obj = flags[dayStr] as SyncDictData; 
            if (obj != null && obj.Contains(key))
            {
                return i;
            }
        }
        return Int32.MinValue;
    }
    
    /// <summary>
    /// Counts the days in the inclusive offset range daysAgoStart..daysAgoEnd whose bucket contains
    /// the key; a start greater than the end gives 0.
    /// </summary>
    public int GetNumDaysWithEvent(string key, int daysAgoStart, int daysAgoEnd)
    {
        List<SyncDictData> dateObjs = GetDateObjs(key,  daysAgoStart,  daysAgoEnd);
        return dateObjs.Count;
    }
    
    /// <summary>
    /// Sums the per-day counters over the same inclusive range, and the defaults 0 and 0 cover
    /// today only. Entries that are not SyncIntData add nothing.
    /// </summary>
    public int GetTotalNumEvents(string key, int daysAgoStart = 0, int daysAgoEnd = 0)
    {
        List<SyncDictData> dateObjs = GetDateObjs(key,  daysAgoStart,  daysAgoEnd);
        int count = 0;
        foreach (SyncDictData dateObj in dateObjs) {
            SyncIntData val = dateObj[key] as SyncIntData;
            if (val != null) {
                count += val.Data;
            }
        }
        return count;
    }
    
    /// <summary>
    /// Builds each day's key by subtracting i whole days from the current local time, which matches
    /// the keys RecordDailyAnalytics writes.
    /// </summary>
    private List<SyncDictData> GetDateObjs(string key, int daysAgoStart, int daysAgoEnd)
    {
        List<SyncDictData> res = new List<SyncDictData>();
        DateTime now = CurrentTime.Now().ToLocalTime();
        for (int i = daysAgoStart; i <= daysAgoEnd; i++)
        {
            DateTime d = now.Subtract(TimeSpan.FromDays(i));
            string dayStr = GetDayStr(d);
            SyncDictData obj = flags[dayStr] as SyncDictData; 
            if (obj != null && obj.Contains(key))
            {
                res.Add(obj);
            }
        }
        return res;
    }

    /// <summary>
    /// Month, day and year without zero padding; e.g. month 3 and day 5 give "3-5-" followed by the
    /// year. All daily buckets and first-day records depend on this exact format.
    /// </summary>
    private string GetDayStr(DateTime date)
    {
        return String.Format("{0}-{1}-{2}",date.Month,date.Day,date.Year);  
    }
    
    //Flag Inventory Updates from Segments
    public string GetCachedSegmentValueByType(string segmentType)
    {
        // Returns null for a segment type that has never been stored.
        if (segmentValues.Contains(segmentType))
        {
            SyncPrimitiveData<string> data = segmentValues[segmentType] as SyncPrimitiveData<string>;
            return data.Data;
        }

        return null;
    }
    
    /// <summary>
    /// Always replaces the entry with a new string primitive. It neither flushes nor queues a flush
    /// itself.
    /// </summary>
    public void StoreSegmentValue(string segmentType,string segmentValue)
    {
        SyncPrimitiveData<string> data = new SyncPrimitiveData<string>();
        data.Data = segmentValue;
        segmentValues[segmentType] = data;
    }
}
