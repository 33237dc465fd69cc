// The world's part of the first scene: the world map, Treasure Shrine, Poi's Treasure, popups, notifications, cross-promo, rate app.
using UnityEngine;

public static partial class Program
{
    static void LoadWorld()
    {
        // the local notifications the game schedules: the daily bonus (also on leaving the app) and the free coins
        GameObject notificationMgr = Create("LocalNotificationManager", null, typeof(LocalNotificationManager));
        LocalNotificationManager notifications = notificationMgr.GetComponent<LocalNotificationManager>();
        notifications.notifications = new[]
        {
            Notification(notificationMgr, LocalNotificationType.DAILY_BONUS, 1, "notif_daily_bonus", EnumTimeType.Days, 1, true),
            Notification(notificationMgr, LocalNotificationType.FREE_COINS, 2, "notif_free_coins", EnumTimeType.Minutes, 240, false),
        };
        Activate(notificationMgr);

        // the cross-promo of the studio's other game, checked on each resume and map show
        GameObject crossPromoMgr = Create("CrossPromoMgr", null, typeof(CrossPromoMgr));
        CrossPromo promo = Create("CrossPromo", crossPromoMgr.transform, 1, typeof(CrossPromo), typeof(Ixviro.V1_1.EventStates)).GetComponent<CrossPromo>();
        promo.downloadConfirmTitle = "xpromo_title";
        promo.downloadConfirmMsg = "xpromo_msg";
        promo.postDownloadTitle = "xpromo_installed_title";
        promo.postDownloadMsg = "xpromo_installed_msg";
        promo.androidBundleId = "com.ixviro.solitaireblitz";
        promo.androidAppUrl = "market://details?id=com.ixviro.solitaireblitz";
        promo.installedPPKey = "XPROMO_SOLITAIRE_BLITZ_INSTALLED";
        promo.installCheckedPPKey = "XPROMO_SOLITAIRE_BLITZ_INSTALL_CHECKED";
        promo.analyticsAppName = "solitaire_blitz";
        crossPromoMgr.GetComponent<CrossPromoMgr>().crossPromos = new[] { promo };
        Activate(promo.gameObject);
        Activate(crossPromoMgr);

        // the rate-app prompt after a won level, its settings as the scene holds them
        RateTripeaks rate = s_Game.rateTripeaks;
        if (rate == null)
        {
            rate = s_Game.rateTripeaks = Create("rateTripeaks", s_Game.transform, typeof(RateTripeaks)).GetComponent<RateTripeaks>();
            Activate(rate.gameObject);
        }
        rate.enableRateApp = true;
        rate.levelThreshold = 1;
        rate.numPrompts = 3;
        rate.numHoursBetweenPrompts = 24;
        rate.rateAppUrlAndroid = "market://details?id=com.ixviro.tripeaks";
        rate.havingFunConfirmTitle = "rate_fun_title";
        rate.havingFunConfirmMsg = "rate_fun_msg";
        rate.rateAppConfirmTitle = "rate_app_title";
        rate.rateAppConfirmMsg = "rate_app_msg";
        rate.feedbackConfirmTitle = "rate_feedback_title";
        rate.feedbackConfirmMsg = "rate_feedback_msg";
    }

    static LNotification Notification(GameObject manager, LocalNotificationType type, int id, string message, EnumTimeType unit, int delay, bool onClose)
    {
        LNotification notification = Create(type.ToString(), manager.transform, typeof(LNotification)).GetComponent<LNotification>();
        notification.notificationType = type;
        notification.ID = id;
        notification.msgArray = new[] { message };
        notification.delayTypeTime = unit;
        notification.delay = delay;
        notification.sendOnClose = onClose;
        notification.isUnique = true;
        Activate(notification.gameObject);
        return notification;
    }
}
