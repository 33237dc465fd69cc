using System;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;
using UnityEngine;

namespace Raltero.Core.Platform
{
    /// <summary>
    /// Abstract PlatformInfo implementation class. This class should be inherited from to 
    /// implement the platform specific methods and properties as defined by the IPlatformInfo
    /// interface
    /// </summary>
    public class AbstractPlatformInfo : IPlatformInfo
    {
        protected const string PlatformInfoKey_Platform = "platform";
        protected const string PlatformInfoKey_PlatformVersion = "system/version";
        protected const string PlatformInfoKey_Model = "model";
        protected const string PlatformInfoKey_Device = "device";
        protected const string PlatformInfoKey_DeviceType = "simpleDeviceType";
        protected const string PlatformInfoKey_DeviceId = "device_id";
        protected const string PlatformInfoKey_DeviceIdType = "device_id_type";
        protected const string PlatformInfoKey_UserAgentHTTPHeader = "userAgent";
        protected const string PlatformInfoKey_Language = "language";
        protected const string PlatformInfoKey_Country = "country";
        protected const string PlatformInfoKey_TimeZone = "timezone";
        protected const string PlatformInfoKey_GmtOffset = "gmtOffset";
        protected const string PlatformInfoKey_MacAddress = "wifi/macAddress";
        protected const string PlatformInfoKey_GuestModeSeed = "guestmode/seed";
        protected const string PlatformInfoKey_RegKey = "reg_key";

        /// <summary>
        /// Dictionary of all the system information
        /// </summary>
        private Dictionary<string, object> platformInfo;

        /// <summary>
        /// The platform for the application is running on
        /// </summary>
        private MobilePlatform platform;

        /// <summary>
        /// Initializes a new instance of the <see cref="Raltero.Core.Platform.AbstractPlatformInfo"/> class.
        /// </summary>
        /// <param name="platform">Platform.</param>
        /// <param name="systemInfo">System info.</param>
        protected AbstractPlatformInfo(MobilePlatform platform, Dictionary<string, object> systemInfo)
        {
            Validation.CheckNotNull(systemInfo, "systemInfo");

            this.platform = platform;
            this.platformInfo = new Dictionary<string, object>(systemInfo, StringComparer.InvariantCultureIgnoreCase);
        }

        #region PlatformInfo

        /// <summary>
        /// Gets the platform info.
        /// </summary>
        /// <value>The platform info.</value>
        private Dictionary<string, object> PlatformInfo
        {
            get
            {
                if(this.platformInfo == null)
                {
                    this.platformInfo = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                }

                return this.platformInfo;
            }
        }

        /// <summary>
        /// Gets the dictionary containing the value at key.
        /// </summary>
        /// <param name="key">Key possibly containing "/" in it to access sub dictionaries.</param>
        /// <param name="valueKey">returns the key to use on the returned dictionary to get the value if it exists</param>
        /// <returns></returns>
        private Dictionary<string,object> GetValueDictionary(string key, out string valueKey)
        {
            valueKey = key;
            if (key.IndexOf('/') == -1)
            {
                return this.PlatformInfo;
            }
            var keys = key.Split(new[] { '/' });
            if(keys.Length <=1)
            {
                return this.PlatformInfo;
            }

            valueKey = keys[keys.Length - 1];
            Dictionary<string, object> currDict = this.PlatformInfo;
            for(int i=0; currDict != null && i < keys.Length - 1; ++i)
            {
                currDict.TryGetValue(keys[i], out object returnValue);

                currDict = returnValue as Dictionary<string, object>;
            }

            return currDict;
        }

        /// <summary>
        /// Gets the platform information.
        /// </summary>
        /// <returns>The platform information.</returns>
        /// <param name="platformKey">Platform key. can conatain '/' in it to search sub dictionaries</param>
        /// <param name="defaultValue">Default value.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public T GetPlatformInfo<T>(string platformKey, T defaultValue)
        {
            string dictKey;
            var platDict = this.GetValueDictionary(platformKey, out dictKey);

            object rv;
            if (platDict == null || !platDict.TryGetValue(dictKey, out rv))
            {
                rv = defaultValue;
            }
            else
            {
                if (typeof(T) == typeof(string))
                {
                    rv = Convert.ToString(rv);
                }
                else if (typeof(T) == typeof(int))
                {
                    rv = Convert.ToInt32(rv);
                }
                else if (typeof(T) == typeof(long))
                {
                    rv = Convert.ToInt64(rv);
                }
                else if (typeof(T) == typeof(float))
                {
                    rv = Convert.ToSingle(rv);
                }
                else if (typeof(T) == typeof(double))
                {
                    rv = Convert.ToDouble(rv);
                }
                else if (typeof(T) == typeof(bool))
                {
                    rv = Convert.ToBoolean(rv);
                }
            }

            return (T)rv;
        }

        /// <summary>
        /// Gets the platform information.
        /// </summary>
        /// <returns>The platform information.</returns>
        /// <param name="platformKey">Platform key.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public T GetPlatformInfo<T>(string platformKey)
        {
            return this.GetPlatformInfo<T>(platformKey, default(T));
        }

        /// <summary>
        /// Gets the platform information as string.
        /// </summary>
        /// <returns>The platform info as string.</returns>
        /// <param name="platformKey">Platform key.</param>
        /// <param name="defaultValue">Default value.</param>
        public string GetPlatformInfoAsString(string platformKey, string defaultValue)
        {
            return GetPlatformInfo(platformKey, defaultValue);
        }

        /// <summary>
        /// Gets the platform info as string.
        /// </summary>
        /// <returns>The platform info as string.</returns>
        /// <param name="platformKey">Platform key.</param>
        public string GetPlatformInfoAsString(string platformKey)
        {
            return GetPlatformInfoAsString(platformKey, null);
        }

        #endregion

        #region IPlatformInfo Members

        /// <summary>
        /// Gets the platform the sdk is currently running on
        /// </summary>
        /// <value>The platform.</value>
        public MobilePlatform Platform
        {
            get
            {
                return this.platform;
            }
        }

        /// <summary>
        /// Gets the platform version the sdk is currently running on
        /// </summary>
        /// <value>The platform version.</value>
        public Version PlatformVersion
        {
            get
            {
                string version = GetPlatformInfoAsString(PlatformInfoKey_PlatformVersion);
                Version result;
                if (Version.TryParse(version, out result))
                {
                    return result;
                }
                int major;
                if (int.TryParse(version, out major) && major >= 0)
                {
                    return new Version(major, 0);
                }
                return new Version();
            }
        }

        /// <summary>
        /// Gets the model of the device the sdk is currently running on
        /// </summary>
        /// <value>The model.</value>
        public String Model
        {
            get
            {
                return GetPlatformInfoAsString(PlatformInfoKey_Model);
            }
        }

        /// <summary>
        /// Gets the device of the device the sdk is currently running on
        /// </summary>
        /// <value>The device.</value>
        public String Device
        {
            get
            {
                return GetPlatformInfoAsString(PlatformInfoKey_Device);
            }
        }

        /// <summary>
        /// Gets the unique device id of the device the sdk is currently running on.
        /// </summary>
        /// <value>The device identifier.</value>
        public String DeviceId
        {
            get
            {
                return GetPlatformInfoAsString(PlatformInfoKey_DeviceId);
            }
        }

        /// <summary>
        /// Gets the type of the unique device id of the device the sdk is currently running on.
        /// </summary>
        /// <value>The device identifier type.</value>
        public String DeviceIdType
        {
            get
            {
                return GetPlatformInfoAsString(PlatformInfoKey_DeviceIdType);
            }
        }

        /// <summary>
        /// Gets the user agent HTTP header for this device running the sdk
        /// </summary>
        /// <value>The user agent HTTP header.</value>
        public String UserAgentHTTPHeader
        {
            get
            {
                return GetPlatformInfoAsString(PlatformInfoKey_UserAgentHTTPHeader);
            }
        }

        /// <summary>
        /// Gets the type of the device the sdk is currently running on
        /// </summary>
        /// <value>The type of the device.</value>
        public SimpleDeviceType DeviceType
        {
            get
            {
                return (SimpleDeviceType)this.GetPlatformInfo<Int32>(PlatformInfoKey_DeviceType);
            }
        }

        /// <summary>
        /// Gets the device language of the device the sdk is currently running on
        /// </summary>
        /// <value>The language.</value>
        public String Language
        {
            get
            {
                return GetPlatformInfoAsString(PlatformInfoKey_Language);
            }
        }

        /// <summary>
        /// Gets the device country of the device the sdk is currently running on
        /// </summary>
        /// <value>The country.</value>
        public String Country
        {
            get
            {
                return GetPlatformInfoAsString(PlatformInfoKey_Country);
            }
        }

        /// <summary>
        /// Gets the device timezone of the device the sdk is currently running on
        /// </summary>
        /// <value>The time zone.</value>
        public String TimeZone
        {
            get
            {
                return GetPlatformInfoAsString(PlatformInfoKey_TimeZone);
            }
        }

        /// <summary>
        /// Gets the device GMT offset of the device the sdk is currently running on
        /// </summary>
        /// <value>The gmt offset.</value>
        public Int32 GmtOffset
        {
            get
            {
                return this.GetPlatformInfo<Int32>(PlatformInfoKey_GmtOffset);
            }
        }

        /// <summary>
        /// Gets the device info of the device the sdk is currently running on
        /// </summary>
        /// <value>The raltero device info.</value>
        public RalteroDeviceInfo RalteroDeviceInfo
        {
            get
            {
                return new RalteroDeviceInfo(
                    this.Platform,
                    this.PlatformVersion,
                    this.Model,
                    this.Device,
                    UnityEngine.Screen.width,
                    UnityEngine.Screen.height
                );
            }
        }

        /// <summary>
        /// Gets the registration key for this device that is required as a header on all raltero calls
        /// for logging the device on registraion and analytics
        /// </summary>
        /// <value>The registration key.</value>
        public String RegistrationKey
        {
            get
            {
                return GetPlatformInfoAsString(PlatformInfoKey_RegKey);
            }
        }

        #endregion
    }
}
