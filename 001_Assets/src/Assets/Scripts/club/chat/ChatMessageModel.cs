/*
 * Holds one chat message as the server returns it, with ordering and time-gap helpers based on its
 * lastUpdate text.
 */
using System;

public class ChatMessageModel : GAEMetaDataModel
{
    public string messageId;
    public string conversationId;
    public string userId;
    public string facebookId;
    public string picId;
    public string username;
    public string content;
    public string lastUpdate;
    public string clientTmpMsgId;

    public bool sysMsg;
    public string sysType;
    public string sysName;
    public string sysIconId;

    /// <summary>
    /// Returns 0 for the same messageId, or for two non-system messages from one user sharing
    /// clientTmpMsgId, so a local copy matches its server copy; otherwise orders by parsed
    /// lastUpdate, with an unparseable msg1 first (-1), then an unparseable msg2 last (1).
    /// </summary>
    public static int CompareMsg(ChatMessageModel msg1, ChatMessageModel msg2)
    {
        if (msg1.messageId == msg2.messageId)
        {
            return 0;
        }

        if (!msg1.sysMsg && !msg2.sysMsg && msg1.clientTmpMsgId == msg2.clientTmpMsgId && msg1.userId == msg2.userId)
        {
            return 0;
        }

        DateTime dateTime1, dateTime2;
        if (!DateTime.TryParse(msg1.lastUpdate, out dateTime1))
        {
            return -1;
        }
        if (!DateTime.TryParse(msg2.lastUpdate, out dateTime2))
        {
            return 1;
        }

        return dateTime1.CompareTo(dateTime2);
    }

    public bool IsClientTemporalMsg
    {
        get {
            return messageId == null;
        }
    }

    /// <summary>
    /// Gives msg1 minus msg2 in seconds, e.g. 10:00:30 against 10:00:00 gives 30; parse failures
    /// give float.MinValue for msg1 or float.MaxValue for msg2.
    /// </summary>
    public static float MsgTimeInterval(ChatMessageModel msg1, ChatMessageModel msg2)
    {
        DateTime dateTime1, dateTime2;
        if (!DateTime.TryParse(msg1.lastUpdate, out dateTime1))
        {
            return float.MinValue;
        }
        if (!DateTime.TryParse(msg2.lastUpdate, out dateTime2))
        {
            return float.MaxValue;
        }
        
        return (float)(dateTime1 - dateTime2).TotalSeconds;
    }
}
