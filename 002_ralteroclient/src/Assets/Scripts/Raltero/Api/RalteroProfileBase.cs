using System;
using System.Collections.Generic;
using System.Text;

namespace Raltero.Api
{
    /// <summary>
    /// The RALTERO Profile base class
    /// Base class for all RALTERO game properties profiles
    /// </summary>
    public class RalteroProfileBase
    {
        /// <summary>
        /// Constructs a generic profile with the given key information
        /// </summary>
        /// <param name="platform">The platform this profile is for (i.e. iOS)</param>
        /// <param name="model">The model of the device (optional)</param>
        /// <param name="device">The device (optional)</param>
        /// <param name="resolution">The game view resolution of the device (optional)</param>
        /// <param name="aspectRatio">The aspect ratio of the device (optional)</param>
        /// <param name="platformVersion">The version the platform meets (optional)</param>
        public RalteroProfileBase(MobilePlatform platform, string model, string device, MobileResolution? resolution, int? aspectRatio, VersionExpression platformVersion)
        {
            Platform = platform;
            Model = model;
            Device = device;
            Resolution = resolution;
            AspectRatio = aspectRatio;
            PlatformVersion = platformVersion;
        }

        /// <summary>
        /// Copy ctor
        /// </summary>
        /// <param name="other">other RalteroProfileBase</param>
        protected RalteroProfileBase(RalteroProfileBase other)
        {
            Raltero.Utils.Validation.CheckNotNull(other, "other");
            Platform = other.Platform;
            Model = other.Model;
            Device = other.Device;
            Resolution = other.Resolution;
            AspectRatio = other.AspectRatio;
            PlatformVersion = other.PlatformVersion;
        }

        #region Properties

        /// <summary>
        /// Gets the game profile platform
        /// </summary>
        public MobilePlatform Platform { get; private set; }

        /// <summary>
        /// Gets the game profile model (optional)
        /// </summary>
        public string Model { get; private set; }

        /// <summary>
        /// Gets the game profile device (optional)
        /// </summary>
        public string Device { get; private set; }

        /// <summary>
        /// Gets the game profile platform version
        /// </summary>
        public VersionExpression PlatformVersion { get; private set; }

        /// <summary>
        /// Gets the game profile resolution
        /// </summary>
        public MobileResolution? Resolution { get; private set; }

        /// <summary>
        /// Gets the game profile aspect ratio
        /// </summary>
        public int? AspectRatio { get; private set; }

        /// <summary>
        /// Gets the profile key for this RALTERO Profile
        /// </summary>
        /// <remarks>
        /// In general, a profile key is the game profiles platform, then the game profiles model, then the game profiles device, then resolution, then aspect ratio.
        /// </remarks>
        public string ProfileKey
        {
            // A profile with no specific model will have the profile key /platform. 
            // If the profile has model then the model and device names are appended (i.e. /platform/model/device)
            get
            {
                if (profileKey == null)
                    profileKey = MakeProfileKey(Platform, Model, Device, Resolution, AspectRatio);

                return profileKey;
            }
        }
        private string profileKey; // Allows us to cache the key as this is re-used often

        #endregion
        #region Methods

        /// <summary>
        /// Helper method to create a profile key based on the following rules:<br />
        /// 1. A profile key is the platform, then the model, then the device followed by an optional resolution then an optional aspect ratio, i.e /ios/iPhone/iPhone3/480/2 <br />
        /// 2. A profile with no specific model will have the profile key /platform, i.e. The ios profile is /ios <br />
        /// 3. If the profile has model then the device name is appended (i.e. /platform/model/device)
        /// </summary>
        /// <param name="platform">The platform this profile is for</param>
        /// <param name="model">The model of the device</param>
        /// <param name="device">The device</param>
        /// <param name="resolution">The game resolution</param>
        /// <param name="aspectRatio">The aspect ratio</param>
        /// <returns>A profile key built from the given game profile properties</returns>
        public static string MakeProfileKey(MobilePlatform platform, string model, string device, MobileResolution? resolution, int? aspectRatio)
        {
            var key = new StringBuilder();
            key.AppendFormat("/{0}", platform);
            if (!string.IsNullOrEmpty(model))
            {
                key.AppendFormat("/{0}", model);
                if (!string.IsNullOrEmpty(device))
                {
                    key.AppendFormat("/{0}", device);
                }
            }
            if (resolution.HasValue)
            {
                key.AppendFormat("/{0}", resolution);
            }
            if (aspectRatio.HasValue)
            {
                key.AppendFormat("/{0}", aspectRatio);
            }
            return key.ToString();
        }

        /// <summary>
        /// Gets all profile keys possible given the RALTERO profile rules in order of increasing specificity.
        /// </summary>
        /// <param name="platform">The platform this profile is for</param>
        /// <param name="model">The model of the device</param>
        /// <param name="device">The device</param>
        /// <param name="resolution">The game resolution</param>
        /// <param name="aspectRatio">The aspect ratio</param>
        /// <returns>all profile keys possible given the RALTERO profile rules</returns>
        public static IEnumerable<string> MakeProfileKeys(MobilePlatform platform, string model, string device, MobileResolution? resolution, int? aspectRatio)
        {
            Raltero.Utils.Validation.CheckNotNull(platform, "platform");
            var list = new List<string>();

            // Base profile
            list.Add(MakeProfileKey(platform, null, null, null, null));

            // Profiles based on resolution
            if (resolution.HasValue) list.Add(MakeProfileKey(platform, null, null, resolution, null));

            // Profiles based on aspect ratio
            if (aspectRatio.HasValue)
            {
                list.Add(MakeProfileKey(platform, null, null, null, aspectRatio));
                if (resolution.HasValue)
                {
                    list.Add(MakeProfileKey(platform, null, null, resolution, aspectRatio));
                }
            }

            if (model != null)
            {
                list.Add(MakeProfileKey(platform, model, null, null, null));

                // Model profiles based on resolution
                if (resolution.HasValue) list.Add(MakeProfileKey(platform, model, null, resolution, null));

                // Model profiles based on aspect ratio
                if (aspectRatio.HasValue)
                {
                    list.Add(MakeProfileKey(platform, model, null, null, aspectRatio));
                    if (resolution.HasValue)
                    {
                        list.Add(MakeProfileKey(platform, model, null, resolution, aspectRatio));
                    }
                }

                // If a device was specified, first try the device profile without the device, i.e. client/ipad, client/iphone
                // BEFORE trying the actual device (client/iphone/ipad3_retina). If this fails, revert back to the actual device ipad3_retina.
                // This allows clients to null out device names and have this be selected, otherwise they need to explicitly define EVERY device.
                // This has to happen BEFORE the explicit device version is added.
                if (device != null)
                {
                    list.Add(MakeProfileKey(platform, model, device, null, null));
                }
            }
            return list;
        }

        /// <summary>
        /// Selects profiles based on first the key for fastest access and then the Meets method for versions
        /// </summary>
        /// <param name="profiles">The profile dictionary</param>
        /// <param name="platform">The desired platform that the profile needs to match</param>
        /// <param name="platformVersion">The desired platform version that the profile needs to meet (or null to match anything)</param>
        /// <param name="model">The desired adapter that the profile needs to match (or null to match anything)</param>
        /// <param name="device">the desired device that the profile needs to match (or null to math anything)</param>
        /// <param name="resolution">the desired resolution that the profile needs to match (or null to match anything)</param>
        /// <param name="aspectRatio">the desired aspect ratio that the profile needs to match (or null to match anything)</param>
        /// <returns>an enumerable that will iterate over all profiles that match the parameters</returns>
        public static IEnumerable<RalteroProfileBase> SelectProfiles(Dictionary<string, RalteroProfileBase> profiles, MobilePlatform platform,
                                                         Version platformVersion, string model, string device, MobileResolution? resolution, int? aspectRatio)
        {
            Raltero.Utils.Validation.CheckNotNull(profiles, "profiles");

            var query = MakeProfileKeys(platform, model, device, resolution, aspectRatio);
            var list = new List<RalteroProfileBase>();
            foreach (var key in query)
            {
                RalteroProfileBase profile;
                if (profiles.TryGetValue(key, out profile))
                {
                    if (profile.PlatformVersion != null)
                    {
                        if (platformVersion != null && profile.PlatformVersion.MeetsVersion(platformVersion))
                            list.Add(profile);
                    }
                    else
                        list.Add(profile);
                }
            }
            return list;
        }

        /// <summary>
        /// Selects profiles based on first the key for fastest access and then the Meets method for versions
        /// </summary>
        /// <param name="profiles">The profile dictionary</param>
        /// <param name="platform">The desired platform that the profile needs to match</param>
        /// <param name="platformVersion">The desired platform version that the profile needs to meet (or null to match anything)</param>
        /// <param name="model">The desired adapter that the profile needs to match (or null to match anything)</param>
        /// <param name="device">the desired device that the profile needs to match (or null to math anything)</param>
        /// <param name="resolution">the desired resolution that the profile needs to match (or null to match anything)</param>
        /// <param name="aspectRatio">the desired aspect ratio that the profile needs to match (or null to match anything)</param>
        /// <returns>an enumerable that will iterate over all profiles that match the parameters</returns>
        public static IEnumerable<RalteroProfileBase> SelectProfiles(IList<RalteroProfileBase> profiles, MobilePlatform platform,
                                                                        Version platformVersion, string model, string device, MobileResolution? resolution, int? aspectRatio)
        {
            Raltero.Utils.Validation.CheckNotNull(profiles, "profiles");
            var dict = new Dictionary<string, RalteroProfileBase>();
            foreach (RalteroProfileBase profile in profiles)
            {
                if (profile.PlatformVersion == null || (platformVersion != null && profile.PlatformVersion.MeetsVersion(platformVersion)))
                    dict.Add(profile.ProfileKey, profile);
            }
            return SelectProfiles(dict, platform, platformVersion, model, device, resolution, aspectRatio);
        }


        /// <summary>
        /// Applies profiles as selected using the given parameters,
        /// </summary>
        /// <param name="profiles">The profile dictionary</param>
        /// <param name="applyMethod">The method used to apply the profile</param>
        /// <param name="platform">The desired platform that the profile needs to match</param>
        /// <param name="platformVersion">The desired platform version that the profile needs to meet (or null to match anything)</param>
        /// <param name="model">The desired adapter that the profile needs to match (or null to match anything)</param>
        /// <param name="device">the desired device that the profile needs to match (or null to math anything)</param>
        /// <param name="resolution">the desired resolution that the profile needs to match (or null to match anything)</param>
        /// <param name="aspectRatio">the desired aspect ratio that the profile needs to match (or null to match anything)</param>
        public static void ApplyProfiles(Dictionary<string, RalteroProfileBase> profiles, Action<RalteroProfileBase> applyMethod,
                                         MobilePlatform platform, Version platformVersion, string model, string device,
                                         MobileResolution? resolution, int? aspectRatio)
        {
            Raltero.Utils.Validation.CheckNotNull(profiles, "profiles");
            Raltero.Utils.Validation.CheckNotNull(applyMethod, "applyMethod");

            var selectedProfiles = SelectProfiles(profiles, platform, platformVersion, model, device, resolution,
                                                  aspectRatio);
            foreach (RalteroProfileBase profile in selectedProfiles)
            {
                applyMethod(profile);
            }
        }

        /// <summary>
        /// Applies profiles as selected using the given parameters,
        /// </summary>
        /// <param name="profiles">The profile dictionary</param>
        /// <param name="applyMethod">The method used to apply the profile</param>
        /// <param name="platform">The desired platform that the profile needs to match</param>
        /// <param name="platformVersion">The desired platform version that the profile needs to meet (or null to match anything)</param>
        /// <param name="model">The desired adapter that the profile needs to match (or null to match anything)</param>
        /// <param name="device">the desired device that the profile needs to match (or null to math anything)</param>
        /// <param name="resolution">the desired resolution that the profile needs to match (or null to match anything)</param>
        /// <param name="aspectRatio">the desired aspect ratio that the profile needs to match (or null to match anything)</param>
        public static void ApplyProfiles(IEnumerable<RalteroProfileBase> profiles, Action<RalteroProfileBase> applyMethod,
                                         MobilePlatform platform, Version platformVersion,
                                         string model, string device, MobileResolution? resolution, int? aspectRatio)
        {
            Raltero.Utils.Validation.CheckNotNull(profiles, "profiles");
            Raltero.Utils.Validation.CheckNotNull(applyMethod, "applyMethod");
            var dict = new Dictionary<string, RalteroProfileBase>();
            foreach (RalteroProfileBase profile in profiles)
            {
                if (profile.PlatformVersion == null || (platformVersion != null && profile.PlatformVersion.MeetsVersion(platformVersion)))
                    dict.Add(profile.ProfileKey, profile);
            }
            ApplyProfiles(dict, applyMethod, platform, platformVersion, model, device, resolution, aspectRatio);
        }

        /// <summary>
        /// Applies profiles as selected using the rules in this class
        /// </summary>
        /// <param name="profiles">The profiles you want to apply</param>
        /// <param name="applyMethod">The method to call to apply the selected profile</param>
        /// <param name="deviceInfo">The device info object filled out in the game</param>
        public static void ApplyProfiles(IEnumerable<RalteroProfileBase> profiles, Action<RalteroProfileBase> applyMethod,
                                         RalteroDeviceInfo deviceInfo)
        {
            Raltero.Utils.Validation.CheckNotNull(deviceInfo, "deviceInfo");
            ApplyProfiles(profiles, applyMethod, deviceInfo.Platform, deviceInfo.PlatformVersion, deviceInfo.Model, deviceInfo.Device, deviceInfo.Resolution, deviceInfo.AspectRatio);
        }

        /// <summary>
        /// Applies profiles as selected using the rules in this class
        /// </summary>
        /// <param name="profiles">The profiles you want to apply</param>
        /// <param name="applyMethod">The method to call to apply the selected profile</param>
        /// <param name="deviceInfo">The device info object filled out in the game</param>
        public static void ApplyProfiles(Dictionary<string, RalteroProfileBase> profiles, Action<RalteroProfileBase> applyMethod,
                                         RalteroDeviceInfo deviceInfo)
        {
            Raltero.Utils.Validation.CheckNotNull(deviceInfo, "deviceInfo");
            ApplyProfiles(profiles, applyMethod, deviceInfo.Platform, deviceInfo.PlatformVersion, deviceInfo.Model, deviceInfo.Device, deviceInfo.Resolution, deviceInfo.AspectRatio);
        }

        /// <summary>
        /// Creates a profile from the given XML
        /// </summary>
        /// <param name="profileNode">A profile XML node</param>
        public static RalteroProfileBase Deserialize(Raltero.Utils.Xml.XmlNode profileNode)
        {
            var platform = profileNode.GetAttributeAsEnum<MobilePlatform?>("platform", null);
            if (platform == null)
                throw new FormatException("Expecting profile to contain valid platform attribute");

            var model = profileNode.GetAttributeAsString("model");
            string device = null;
            if (!string.IsNullOrEmpty(model))
            {
                device = profileNode.GetAttributeAsString("device");
            }

            MobileResolution? resolution = profileNode.GetAttributeAsEnum<MobileResolution?>("resolution", null);

            int ratio = profileNode.GetAttributeAsInt32("aspectRatio",0);
            int? aspectRatio = ratio == 0 ? null : (int?) ratio;

            var versionNode = profileNode["@platformVersion"] as Raltero.Utils.Xml.XmlAttribute;
            VersionExpression version = versionNode != null ? VersionExpression.Parse(profileNode.GetAttributeAsString("platformVersion")) : null;

            var profile = new RalteroProfileBase(platform.Value, model, device, resolution, aspectRatio, version);
            return profile;
        }

        /// <summary>
        /// Serializes this object into the given XML node
        /// </summary>
        /// <param name="xmlNode">The XML node to serialize the object into</param>
        protected void Serialize(Raltero.Utils.Xml.XmlNode xmlNode)
        {
			Raltero.Utils.Validation.CheckNotNull(xmlNode, "xmlNode");
            xmlNode.AddAttribute("platform", Platform);
            if (Resolution.HasValue)
                xmlNode.AddAttribute("resolution", Resolution);
            if (AspectRatio.HasValue)
                xmlNode.AddAttribute("aspectRatio", AspectRatio);
            if (Model != null)
                xmlNode.AddAttribute("model", Model);
            if (Device != null)
                xmlNode.AddAttribute("device", Device);
            if (PlatformVersion != null)
                xmlNode.AddAttribute("platformVersion", PlatformVersion.ToString());
        }
        #endregion
    }
}
