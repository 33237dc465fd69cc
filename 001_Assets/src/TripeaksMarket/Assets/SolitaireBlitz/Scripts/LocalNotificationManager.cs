/*
 * Scene singleton that holds the configured LNotification components and sends or looks them up by
 * LocalNotificationType. The first instance to wake becomes Inst; any later one logs an error and
 * destroys its own GameObject.
 */
using UnityEngine;

public class LocalNotificationManager : MonoBehaviour
{
    public static LocalNotificationManager Inst;

    public LNotification[] notifications;

    void Awake()
    {
        if (Inst != null)
        {
            Debug.LogError("Multiple instance of LocalNotificationManager ...");
            GameObject.Destroy(gameObject);
            return;
        }
        Inst = this;

    }

    /// <summary>
    /// Sends every notification of the given type, not just the first.
    /// </summary>
    public void SendNotificationByType(LocalNotificationType notifType)
    {
        foreach (LNotification notif in notifications)
        {
            if (notif.notificationType == notifType)
            {
                notif.Send(null);
            }
        }
    }

    /// <summary>
    /// Returns the first match in array order, or null when none has that type.
    /// </summary>
    public LNotification GetNotificationByType(LocalNotificationType notifType)
    {
        foreach (LNotification notif in notifications)
        {
            if (notif.notificationType == notifType)
            {
                return notif;
            }
        }

        return null;
    }

}
