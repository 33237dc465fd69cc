/*
 * Forwards local-notification scheduling and cancellation to a native Android Java class through
 * AndroidJavaClass static calls, passing the notification's fields as plain arguments.
 */
using UnityEngine;

public class LNManager
{
    /// <summary>
    /// Envoie une notification locale
    /// </summary>
    public static void SendNotification(LNotification notification)
    {

        AndroidJavaClass jc = new AndroidJavaClass("com.CFM.ELAN.ELANManager");
        if (jc != null)
        {
            // The delay is in seconds from LNotification.GetDelay, widened to long for the Java
            // call; ID is the key later passed to CancelNotification.
            jc.CallStatic("FireNotification", notification.title, notification.message, (long)notification.GetDelay(), notification.ID, notification.useSound, notification.useVibration, 0L);
        }
    }


    public static void CancelAllNotifications()
    {
    }
    /// <summary>
    /// Annule une notification quelle soit présente où pas
    /// </summary>
    public static void CancelLocalNotification(int nID)
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.CFM.ELAN.ELANManager");
        if (jc != null)
        {
            // Cancels by the same integer ID that was given to FireNotification.
            jc.CallStatic("CancelNotification", nID);
        }
    }
}
