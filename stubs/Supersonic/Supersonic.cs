// Stands in for the Supersonic (ironSource) ads SDK: no ad is ever available, so no video plays and no reward is reported.
using System;

public class Supersonic
{
    static readonly Supersonic agent = new Supersonic();

    public static Supersonic Agent
    {
        get { return agent; }
    }

    public void start()
    {
    }

    public void onPause()
    {
    }

    public void onResume()
    {
    }

    public void validateIntegration()
    {
    }

    public string getAdvertiserId()
    {
        return string.Empty;
    }

    public void initRewardedVideo(string appKey, string userId)
    {
    }

    public void initInterstitial(string appKey, string userId)
    {
    }

    public void showRewardedVideo(string placementName)
    {
    }

    public bool isInterstitialReady()
    {
        return false;
    }

    public void showInterstitial(string placementName)
    {
    }
}

public class SupersonicEvents
{
    public static event Action onRewardedVideoInitSuccessEvent;
    public static event Action<SupersonicError> onRewardedVideoInitFailEvent;
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<bool> onVideoAvailabilityChangedEvent;
}

public class SupersonicError
{
    int code;
    string description;

    public int getErrorCode()
    {
        return code;
    }

    public string getDescription()
    {
        return description;
    }
}

public class SupersonicPlacement
{
    string placementName;

    public string getPlacementName()
    {
        return placementName;
    }
}
