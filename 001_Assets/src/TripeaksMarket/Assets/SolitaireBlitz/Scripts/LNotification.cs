/*
 * Describes one local notification as a scene component: its text, delay and flags, plus the logic
 * that picks a message, schedules it through LNManager and cancels it. Start rotates through
 * msgArray across launches and may cancel or send once. Send and Cancel share a PlayerPrefs entry
 * keyed by ID that records when the notification is due, so Cancel can skip the native call for
 * one already past. OnApplicationPause sends a copy when the app pauses if sendOnClose is set.
 */
using UnityEngine;
using System.Collections;
using System;

public class LNotification : MonoBehaviour
{
    public LocalNotificationType notificationType;
    public string title = "Solitaire";
    public string message;
    public string[] msgArray;
    public EnumTimeType delayTypeTime;
    public int delay;
    [System.NonSerialized]
    public bool useVibration;
    public bool useSound;
    public bool sendOnStart;
    public bool sendOnClose;
    public bool isUnique;

    public int ID;

    private int msgIndex = 0;

    /// <summary>
    /// Picks msgArray[msgIndex] as the message and stores the next index, wrapping to 0, under
    /// "&lt;ID&gt;_message"; with three messages and a stored 2 it shows index 2 and stores 0. A
    /// stored value out of range restarts at 0. Expects msgArray to hold at least one entry. Cancel
    /// and Send each run after waiting one more frame.
    /// </summary>
    IEnumerator Start()
    {
        // For message Loop capacity

        msgIndex = PlayerPrefs.GetInt(ID + "_message");

        if (msgIndex >= msgArray.Length || msgIndex < 0)
        {
            msgIndex = 0;
        }

        message = Text.Inst.TranslateIfContains(msgArray[msgIndex]);

        if (++msgIndex >= msgArray.Length)
        {
            msgIndex = 0;
        }

        PlayerPrefs.SetInt(ID + "_message", msgIndex);

        if (isUnique)
        {
            yield return null;
            Cancel();
        }
        if (sendOnStart)
        {
            yield return null;
            Send();
        }


    }
    public void Send()
    {
        Send(null);
    }

    /// <summary>
    /// Send the notification with the set param
    /// </summary>
    public void Send(Ixviro.V1_0.Dispatcher sender)
    {
        // Cancelling first keeps at most one pending copy of a unique notification.
        if (isUnique)
        {
            Cancel();
        }

        DateTime sendTime = DateTime.Now.AddSeconds(GetDelay());

        // This stored due time is what Cancel later compares with the current time.
        PlayerPrefs.SetString(ID.ToString(), sendTime.ToString());

        LNManager.SendNotification(this);
    }
    /// <summary>
    /// Cancel the scheduled notif
    /// </summary>
    public void Cancel()
    {
		// If the stored text fails to parse, time stays at the default DateTime, which is earlier
		// than now, so only the key is removed and no native cancel is made.
		if (PlayerPrefs.HasKey(ID.ToString()))
        {
            string sDate = PlayerPrefs.GetString(ID.ToString());
            DateTime time = new DateTime();
            DateTime.TryParse(sDate, out time);
            if (DateTime.Compare(time, DateTime.Now) > 0) //schedduleDate > Now 
            {
                LNManager.CancelLocalNotification(ID);
            }
            PlayerPrefs.DeleteKey(ID.ToString());
        }
    }
    /// <summary>
    /// Converts delay to seconds by delayTypeTime: 2 Hours gives 7200, 3 Days gives 259200; any
    /// other type gives 0.
    /// </summary>
    public int GetDelay()
    {
        int actualDelay = 0;
        switch (delayTypeTime)
        {
            case EnumTimeType.Seconds:
                actualDelay = delay;
                break;
            case EnumTimeType.Minutes:
                actualDelay = delay * 60;
                break;
            case EnumTimeType.Hours:
                actualDelay = (delay * 3600);
                break;
            case EnumTimeType.Days:
                actualDelay = (delay * 3600 * 24);
                break;
            default:
                actualDelay = 0;
                break;
        }

        return actualDelay;
    }
    public override string ToString()
    {
        string toReturn = "title : " + title + "\nmessage : " + message + "\ntypeTime : " + delayTypeTime + "\ndelay : " + delay + "\nrepetition : 0"
            + "useVibration : " + useVibration + "\nuseSound : " + useSound + "\n";

        return toReturn;
    }

    /// <summary>
    /// On pause with sendOnClose set, schedules a fresh component that copies title, delay,
    /// message, ID and isUnique, so the message rotation in Start is not repeated; useSound and
    /// useVibration keep their defaults on the copy. The temporary object is destroyed right after
    /// sending.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            if (sendOnClose)
            {
                GameObject obj = new GameObject("Notification");
                LNotification newNotif = obj.AddComponent<LNotification>();
                newNotif.title = title;
                newNotif.delayTypeTime = delayTypeTime;
                newNotif.delay = delay;
                newNotif.message = message;
                newNotif.ID = ID;
                newNotif.isUnique = isUnique;
                newNotif.Send(null);
                Destroy(obj);
            }
        }
    }
}
