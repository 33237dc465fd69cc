// Stands in for the native device bridge (the iOS/Android plugin): a plain Android device, guest mode on, no provider sign-in, billing unavailable.
using System;
using System.Collections.Generic;
using System.IO;
using Raltero.Core.Platform;
using Raltero.Utils;
using UnityEngine;

namespace Raltero.Api
{
    public class NativePlugin : IPlatformProvider
    {
        private const string DeviceIdKey = "NativePlugin.DeviceId";
        private const string GuestModeSeedKey = "NativePlugin.GuestModeSeed";
        private const string BillingUnavailable = "Billing is not available on this device";

        private static NativePlugin instance = null;
        private Dictionary<string, object> systemInfo = null;
        private IPlatformInfo platformInfo = null;
        private IPlatformStore platformStore = new DeviceStore();

        private NativePlugin()
        {
            GuestModeEnabled = true;
        }

        public static NativePlugin Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new NativePlugin();
                }
                return instance;
            }
        }

        public IPlatformInfo PlatformInfo
        {
            get
            {
                if (platformInfo == null)
                {
                    platformInfo = AndroidPlatformInfo.CreatePlatformInfo(SystemInfo);
                }
                return platformInfo;
            }
        }

        public IPlatformStore PlatformStore
        {
            get { return platformStore; }
        }

        public Dictionary<string, object> SystemInfo
        {
            get
            {
                if (systemInfo == null)
                {
                    string deviceId = DeviceId;
                    systemInfo = new Dictionary<string, object>
                    {
                        { "system", new Dictionary<string, object> { { "version", "10.0" }, { "manufacturer", "generic" } } },
                        { "model", "phone" },
                        { "device", "generic" },
                        { "device_id", deviceId },
                        { "device_id_type", "android_id" },
                        { "androidId", deviceId },
                        { "userAgent", "Mozilla/5.0 (Linux; Android 10; generic)" },
                        { "language", "en" },
                        { "country", "US" },
                        { "timezone", "UTC" },
                        { "gmtOffset", 0 },
                        { "wifi", new Dictionary<string, object> { { "macAddress", "02:00:00:00:00:00" } } },
                        { "reg_key", deviceId.Substring(deviceId.Length - 6) }
                    };
                }
                return systemInfo;
            }
        }

        private string DeviceId
        {
            get
            {
                string deviceId = PlayerPrefs.GetString(DeviceIdKey, null);
                if (string.IsNullOrEmpty(deviceId))
                {
                    deviceId = Guid.NewGuid().ToString("N");
                    PlayerPrefs.SetString(DeviceIdKey, deviceId);
                    PlayerPrefs.Save();
                }
                return deviceId;
            }
        }

        public void LoginWithProvider(String providerId, String responderName)
        {
            // No provider account on this device: the sign-in is cancelled
            GameObject responder = GameObject.Find(responderName);
            if (responder != null)
            {
                responder.SendMessage("OnProviderLoginResponseCancelled", "{}");
            }
        }

        public void LogoutWithProvider()
        {
        }

        public void ShowAlert(String title, String body, String buttonText)
        {
            Debug.Log(string.Format("{0}: {1} [{2}]", title, body, buttonText));
        }

        public void SendAnalyticsEvent(IAnalyticEvent analyticEvent)
        {
        }

        public UInt64 GetFreeDiskspace(String filePath)
        {
            return (UInt64)new DriveInfo(Path.GetPathRoot(Path.GetFullPath(filePath))).AvailableFreeSpace;
        }

        public void OnAddToCache(String filePath)
        {
        }

        public void StartActivity(float x, float y)
        {
        }

        public void StartActivity()
        {
        }

        public void StopActivity()
        {
        }

        public bool HasActivityIndicator
        {
            get { return false; }
        }

        public bool GuestModeEnabled { set; get; }

        public string GuestModeSeed
        {
            get { return PlayerPrefs.GetString(GuestModeSeedKey, DeviceId); }
            set
            {
                PlayerPrefs.SetString(GuestModeSeedKey, value);
                PlayerPrefs.Save();
            }
        }

        public string Referrer
        {
            get { return null; }
        }

        public bool UpgradeBonus3xAwarded { get; set; }

        public void LaunchWebView(string url)
        {
        }

        public Int64? GetRealMemoryUsed()
        {
            return System.Diagnostics.Process.GetCurrentProcess().WorkingSet64;
        }

        public void determineInstallAttribution()
        {
        }

        /// <summary>
        /// The device's store: billing is unavailable, so no product is offered and every purchase fails.
        /// </summary>
        private class DeviceStore : IPlatformStore
        {
            public int BillingVersion
            {
                get { return 3; }
            }

            public string PaymentContext
            {
                get { return Raltero.Api.PaymentContext.Google.ToString(); }
            }

            public IStoreHelper StoreHelper { get; set; }

            public void GetProducts(string[] productIds)
            {
                StoreHelper.OnGetProducts(new AsyncCallResult<IEnumerable<IPlatformProduct>>(new StoreServiceException(BillingUnavailable)));
            }

            public void PurchaseProduct(string productId)
            {
                StoreHelper.OnPurchaseComplete(new AsyncCallResult<IPlatformPurchase>(new PurchaseFailedException(BillingUnavailable)));
            }

            public void CompletePurchase(IPlatformPurchase transaction)
            {
                StoreHelper.OnPurchaseComplete(new AsyncCallResult<IPlatformPurchase>(transaction));
            }

            public void OpenRatingPage()
            {
            }
        }
    }
}
