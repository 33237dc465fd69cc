using System;
using UnityEngine;

// The game's log, by topic.
public static class TPL
{
	public enum Topic
	{
		NONE,
		CLUBS,
		LOYALTY,
		MAP,
		SYNC_DATA,
		FACEBOOK,
		POIS_TREASURE,
		PERKS,
		PROFILE_PAGE,
		DIPS,
		ANNOUNCEMENT,
		WORLD_2,
		PLAYERDATA,
		IAP,
		WORLD_PURCHASE,
		SWRVE_XPROMO,
		RESTART,
		SUPERSONIC_AD,
		STARTUP,
		LOCALDATA,
		LIVEOPS,
		GIFTSHOP,
		ANALYTICS,
	}

	// fallback: the caller goes on another way
	public static void Warn(string message, Topic topic = Topic.NONE, bool fallback = false, Exception exception = null)
	{
		Debug.LogWarning(Format(topic, (fallback ? "(fallback) " : "") + message, exception));
	}

	public static void Error(string message, Topic topic = Topic.NONE, Exception exception = null)
	{
		Debug.LogError(Format(topic, message, exception));
	}

	public static void Error(string message, Exception exception)
	{
		Error(message, Topic.NONE, exception);
	}

	public static void Error(Exception exception, Topic topic = Topic.NONE)
	{
		Error(exception.Message, topic, exception);
	}

	public static void IAPInfo(string productId, string reason, string details = null, string transactionId = null)
	{
		Debug.Log(FormatIAP(productId, reason, details, transactionId));
	}

	public static void IAPWarn(string productId, string reason, string details = null, string transactionId = null)
	{
		Debug.LogWarning(FormatIAP(productId, reason, details, transactionId));
	}

	public static void IAPError(string productId, string reason, string details = null, string transactionId = null)
	{
		Debug.LogError(FormatIAP(productId, reason, details, transactionId));
	}

	static string Format(Topic topic, string message, Exception exception)
	{
		return "[" + topic + "] " + message + (exception != null ? "\n" + exception : "");
	}

	static string FormatIAP(string productId, string reason, string details, string transactionId)
	{
		return Format(Topic.IAP, reason + " " + details + " product: " + productId + " transaction: " + transactionId, null);
	}
}
