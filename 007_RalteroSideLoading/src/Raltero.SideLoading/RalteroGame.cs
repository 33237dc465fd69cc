/*
 * Models one game version from the manifest: its identity, enable flags, scene, device profiles
 * and free-form XML extensions, and converts it to and from a 'game' XML element. Profiles are
 * stored in lists keyed by ProfileKey. For a device, SelectProfiles walks the keys from
 * RalteroProfile.MakeProfileKeys from weakest to strongest and collects every matching profile.
 * IsRalteroEnabled, RalteroDisabledMessage and SelectAssets fold over that list, so later, more
 * specific profiles override earlier ones. State changes go to StateChanged subscribers, and each
 * subscriber also receives the current state as soon as it subscribes.
 */
namespace Raltero.SideLoading
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Raltero.Api;
    using Raltero.Utils;
    using Raltero.Utils.Events;
    using Raltero.Utils.Xml;


    public class RalteroGame : IGameDescriptor, IExtensionSupport, IXmlExtensionSupport
    {
        /// <summary>
        /// gameId and gameMetricPath must pass Validation.CheckString. A null title becomes the
        /// literal "Title", while primaryScene and gameVariantId are stored as given, null
        /// included. Every new game starts in GameState.NotStarted.
        /// </summary>
        public RalteroGame(string gameId, string gameMetricPath, bool enabled, bool boostsEnabled, string title, string primaryScene, string gameVariantId)
        {
            Validation.CheckString(gameId, "gameId");
            Validation.CheckString(gameMetricPath, "gameMetricPath");

            title = title ?? "Title";

            GameId = gameId;
            GameMetricPath = gameMetricPath;
            MarkedRalteroEnabled = enabled;
            RalteroBoostsEnabled = boostsEnabled;
            Title = title;
            PrimaryScene = primaryScene;
            State = GameState.NotStarted;
            VersionId = gameVariantId;
        }

        public string GameId { get; private set; }
        public string GameMetricPath { get; private set; }
        public string VersionId { get; private set; }

        public bool RalteroBoostsEnabled { get; private set; }
        public string Title { get; private set; }
        public string PrimaryScene { get; private set; }

        public GameState State
        {
            get
            {
                return gameState;
            }
            set
            {
                // Assigning the current value is a no-op, so listeners only hear about real
                // transitions.
                if (gameState == value)
                {
                    return;
                }

                gameState = value;

                if (stateChangeListeners != null)
                {
                    EventHelpers.FireEvent(stateChangeListeners, this, new ValueChangedEventArgs<GameState>(gameState));
                }
            }
        }

        public event EventHandler<ValueChangedEventArgs<GameState>> StateChanged
        {
            add
            {
                stateChangeListeners += value;
                // The new handler is invoked immediately with the current state, inside the add
                // call, so a subscriber never misses a state that was set before it subscribed.
                value(this, new ValueChangedEventArgs<GameState>(State));
            }
            remove
            {
                stateChangeListeners -= value;
            }
        }

        /// <summary>
        ///  Adds the Profile to the set of all profiles for this GAME.
        /// </summary>
        public void AddProfile(RalteroProfile ralteroProfile)
        {
            // Profiles that share a ProfileKey share one list, which is created on first use.
            // Order inside that list matters: SelectProfiles appends matches in list order, and
            // later entries override earlier ones.
            Validation.CheckNotNull(ralteroProfile, "ralteroProfile");

            IList<RalteroProfile> ralteroProfileList;
            InternalProfiles.TryGetValue(ralteroProfile.ProfileKey, out ralteroProfileList);

            if (ralteroProfileList == null)
            {
                ralteroProfileList = new List<RalteroProfile>();
                InternalProfiles[ralteroProfile.ProfileKey] = ralteroProfileList;
            }

            // Version-less profiles go first, so version-specific profiles for the same key are
            // evaluated after them and can override them. Among version-less profiles, the most
            // recently added one ends up at the head.
            if (ralteroProfile.PlatformVersion == null)
            {
                // put to head of the list
                ralteroProfileList.Insert(0, ralteroProfile);
            }
            else
            {
                // add to end of list
                ralteroProfileList.Add(ralteroProfile);
            }
        }

        #pragma warning disable 0809

        [Obsolete("This property has been deprecated. Use IsRalteroEnabled(RalteroDeviceInfo) instead.")]
        public bool RalteroEnabled
        {
            // Reports only the game-level 'enabled' flag from the manifest and ignores all
            // profiles.
            get { return MarkedRalteroEnabled; }
        }

        #pragma warning restore

        /// <summary>
        /// Combines the game-level flag with profile overrides. A false game flag always wins, and
        /// a null deviceInfo falls back to the game flag, which is true at that point. Otherwise
        /// the last selected profile with a non-null RalteroEnabled decides. Example: if the
        /// platform-wide profile says enabled="false" and a model profile says enabled="true", the
        /// model profile comes later in the walk and the result is true. If no profile sets the
        /// attribute, the result is true.
        /// </summary>
        public bool IsRalteroEnabled(RalteroDeviceInfo deviceInfo)
        {
            if (!this.MarkedRalteroEnabled)
            {
                // quick exit
                return false;
            }

            if (deviceInfo == null)
            {
                // we lack more info, let's use our best guess.
                return this.MarkedRalteroEnabled;
            }

            // we evaluate the selected profiles from most general to most specific
            // profiles include a definition for 'enabled' an true is the default
            // so we need any profile for this game to declare  not enabled for us
            // not enable
            bool enabled = true;
            var selectedProfiles = this.SelectProfiles(deviceInfo);
            if (selectedProfiles != null)
            {
                foreach (var profile in selectedProfiles)
                {
                    if (profile.RalteroEnabled != null)
                    {
                        enabled = profile.RalteroEnabled.Value;
                    }
                }
            }

            return enabled;
        }

        /// <summary>
        /// Returns the disabledMessage of the last, most specific selected profile that has one, or
        /// null when none does. deviceInfo is passed straight to SelectProfiles, whose CheckNotNull
        /// covers the null case.
        /// </summary>
        public string RalteroDisabledMessage(RalteroDeviceInfo deviceInfo)
        {
            string result = null;

            var selectedProfiles = this.SelectProfiles(deviceInfo);
            if (selectedProfiles != null)
            {
                foreach (var profile in selectedProfiles)
                {
                    if (profile.RalteroDisabledMessage != null)
                    {
                        result = profile.RalteroDisabledMessage;
                    }
                }
            }

            return result;
        }

        protected IEnumerable<RalteroProfile> SelectProfiles(RalteroDeviceInfo deviceInfo)
        {
            Validation.CheckNotNull(deviceInfo, "deviceInfo");

            return SelectProfiles(
                deviceInfo.Platform,
                deviceInfo.PlatformVersion,
                deviceInfo.Model,
                deviceInfo.Device,
                deviceInfo.Resolution,
                deviceInfo.AspectRatio);
        }

        /// <summary>
        /// Builds the candidate keys for the device and, key by key, appends each stored profile
        /// for that key. Version-less profiles are always added; versioned ones are added only when
        /// platformVersion is known and profile.PlatformVersion.MeetsVersion accepts it. The result
        /// runs from the most general key to the most specific, and within one key from
        /// version-less to versioned, which is the override order callers rely on. When nothing
        /// matches, an empty list comes back.
        /// </summary>
        protected IEnumerable<RalteroProfile> SelectProfiles(
            MobilePlatform platform,
            Version platformVersion,
            string model,
            string device,
            MobileResolution? resolution,
            int? aspectRatio)
        {
            List<RalteroProfile> ralteroProfiles = new List<RalteroProfile>();
            var profileKeys = RalteroProfile.MakeProfileKeys(
                platform,
                model,
                device,
                resolution,
                aspectRatio);

            // Profile keys are in weakest to strongest order, with variants for versions exceptions
            // Pick the profile if the OS version is newer than the profile's minimum OS version
            // (This means that same keys can be chosen multiple times.)
            // Replace the hash of assets if the profile is strongest than others.
            foreach (var profileKey in profileKeys)
            {
                IList<RalteroProfile> profilesForKey = null;
                InternalProfiles.TryGetValue(profileKey, out profilesForKey);
                if (profilesForKey != null)
                {
                    foreach (var profile in profilesForKey)
                    {
                        if (profile.PlatformVersion != null)
                        {
                            // With no device version, a version-constrained profile is skipped
                            // rather than assumed to apply.
                            if (platformVersion != null)
                            {
                                if (profile.PlatformVersion.MeetsVersion(platformVersion))
                                {
                                    ralteroProfiles.Add(profile);
                                }
                            }
                        }
                        else
                        {
                            ralteroProfiles.Add(profile);
                        }
                    }
                }
            }

            return ralteroProfiles;
        }

        /// <summary>
        /// deviceInfo is dereferenced directly here, so it must not be null.
        /// </summary>
        public IEnumerable<RalteroAsset> SelectAssets(RalteroDeviceInfo deviceInfo)
        {
            return SelectAssets(
                deviceInfo.Platform,
                deviceInfo.PlatformVersion,
                deviceInfo.Model,
                deviceInfo.Device,
                deviceInfo.Resolution,
                deviceInfo.AspectRatio);
        }

        public IEnumerable<RalteroAsset> SelectAssets(
            MobilePlatform platform,
            Version platformVersion,
            string model,
            string device,
            MobileResolution? resolution,
            int? aspectRatio)
        {
            Validation.CheckNotEmpty(model, "model");
            Validation.CheckNotEmpty(device, "device");

            // Keyed by TargetPath, so an asset from a later, more specific profile replaces an
            // earlier one with the same TargetPath. Example: if the platform-wide profile and a
            // model profile both carry an asset with the same TargetPath, only the model profile's
            // asset is returned.
            Dictionary<string, RalteroAsset> assets = new Dictionary<string, RalteroAsset>();

            var selectedProfiles = SelectProfiles(
                platform,
                platformVersion,
                model,
                device,
                resolution,
                aspectRatio);

            // If more than one profile has an explicit path, we need to be sure we've loaded based on 
            // hierarchy of profiles
            foreach (var profile in selectedProfiles)
            {
                AddAssets(assets, profile.Assets);
            }

            return assets.Values;
        }

        /// <summary>
        /// Lazily creates an empty 'Extensions' node on read, so code going through this property
        /// never sees null. HasExtensions reads the field instead, so a node created here with no
        /// children still counts as no extensions.
        /// </summary>
        private XmlNode InternalExtensions
        {
            get
            {
                if (extensionNode == null)
                {
                    extensionNode = new XmlNode("Extensions", string.Empty);
                }

                return extensionNode;
            }
            set { extensionNode = value; }
        }

        public bool HasExtensions
        {
            get { return extensionNode != null && extensionNode.HasChildren; }
        }

        public bool HasExtension(string extensionName)
        {
            return HasExtensions && InternalExtensions[extensionName] != null;
        }

        /// <summary>
        /// Returns null both when no extensions exist and when the named child is missing; only a
        /// node that is present gets deserialized.
        /// </summary>
        public T GetExtension<T>(string extensionName) where T : class
        {
            Validation.CheckString(extensionName, "extensionName");

            if (!HasExtensions)
                return null;

            XmlNode node = InternalExtensions[extensionName];
            if (node == null)
                return null;

            return DeserializeExtension<T>(node);
        }

        /// <summary>
        /// Deserializes by convention through reflection. T must declare either a static
        /// FromXml(XmlNode), public or not, which is preferred, or an instance constructor taking
        /// an XmlNode. If neither exists, an ArgumentException naming this object's runtime type
        /// and T is thrown. A FromXml result of another type fails the cast to T with
        /// InvalidCastException.
        /// </summary>
        public T DeserializeExtension<T>(XmlNode extNode) where T : class
        {
            Validation.CheckNotNull(extNode, "extNode");

            Type t = typeof(T);

            MethodInfo fromXml = t.GetMethod("FromXml", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(XmlNode) }, null);
            if (fromXml != null)
            {
                return (T)fromXml.Invoke(null, new object[] { extNode });
            }
            else
            {
                ConstructorInfo ci = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(XmlNode) }, null);
                if (ci != null)
                {
                    return (T)ci.Invoke(new object[] { extNode });
                }
            }

            throw new ArgumentException(string.Format("{0} Extension: Type {1} could not be Xml Deserialized", GetType().Name, t.FullName));
        }

        /// <summary>
        /// Handles 'raltero' element in an Xml Manifest.
        /// </summary>
        public static object FromXml(XmlNode gameNode)
        {
            // enabled and boostsEnabled default to true when absent, and scene defaults to the
            // gameId. Each 'profile' inside each 'profiles' child is added through AddProfile, so
            // the version-less-first ordering applies. The 'Extensions' child is kept as a raw
            // node, or null when the lookup yields no XmlNode.
            Validation.CheckNotNull(gameNode, "gameNode");

            string gameId = gameNode.GetAttributeAsString("gameId");
            string path = gameNode.GetAttributeAsString("gameMetricPath");
            bool enabled = gameNode.GetAttributeAsBool("enabled", true);
            bool boostsEnabled = gameNode.GetAttributeAsBool("boostsEnabled", true);
            string title = gameNode.GetAttributeAsString("title");
            string scene = gameNode.GetAttributeAsString("scene", gameId);

            string versionId = gameNode.GetAttributeAsString("versionId");

            var game = new RalteroGame(gameId, path, enabled, boostsEnabled, title, scene, versionId);

            // Add any auxiliary profiles
            foreach (var profiles in gameNode.GetChildren("profiles"))
            {
                foreach (var profileNode in profiles.GetChildren("profile"))
                {
                    game.AddProfile(RalteroProfile.FromXml(profileNode) as RalteroProfile);
                }
            }

            game.InternalExtensions = gameNode["Extensions"] as XmlNode;

            return game;
        }

        /// <summary>
        /// Writes this game as a 'game' element, the form FromXml reads.
        /// </summary>
        public XmlNode ToXml()
        {
            // gameId, gameMetricPath, enabled, boostsEnabled and title are always written, while
            // scene and versionId appear only when set. enabled here is the game-level flag, not
            // the profile-adjusted result.
            XmlNode gameNode = new XmlNode("game", new Dictionary<string, object> {
                { "gameId", GameId },
                { "gameMetricPath", GameMetricPath },
                { "enabled", MarkedRalteroEnabled },
                { "boostsEnabled", RalteroBoostsEnabled },
                { "title", Title }
            });
            if (PrimaryScene != null)
            {
                gameNode.AddAttribute("scene", PrimaryScene);
            }
            if (VersionId != null)
            {
                gameNode.AddAttribute("versionId", VersionId);
            }

            // A 'profiles' element is always written, even when it is empty. Profiles are emitted
            // one key's list at a time, in their stored order.
            XmlNode profilesNode = new XmlNode("profiles", string.Empty);
            foreach (IList<RalteroProfile> profileList in InternalProfiles.Values)
            {
                foreach (RalteroProfile profile in profileList)
                {
                    profilesNode.AddChild(profile.ToXml());
                }
            }
            gameNode.AddChild(profilesNode);

            // Only a non-empty extension node is written, so the lazily created empty node never
            // reaches the output.
            if (HasExtensions)
            {
                gameNode.AddChild(extensionNode);
            }

            return gameNode;
        }

        private bool MarkedRalteroEnabled { get; set; }

        private Dictionary<string, IList<RalteroProfile>> InternalProfiles
        {
            get
            {
                if (profiles == null)
                {
                    profiles = new Dictionary<string, IList<RalteroProfile>>();
                }

                return profiles;
            }
        }

        /// <summary>
        /// Allow for path override.
        /// 
        /// Subsequently added assets will replace system defaults.
        /// 
        /// NOTE: Replacing an element in a C# dictionary preserves order and has performance.
        /// </summary>

        private void AddAssets(Dictionary<string, RalteroAsset> assets, IEnumerable<ContentDependency> assetList)
        {
            // The foreach casts each entry to RalteroAsset, so a ContentDependency of another type
            // throws InvalidCastException.
            foreach (RalteroAsset asset in assetList)
            {
                assets[asset.TargetPath] = asset;
            }
        }

        private XmlNode extensionNode;
        private GameState gameState;
        /// <summary>
        /// Backing delegate for StateChanged. It is null while nobody is subscribed, which the
        /// State setter checks.
        /// </summary>
        private EventHandler<ValueChangedEventArgs<GameState>> stateChangeListeners;
        private Dictionary<string, IList<RalteroProfile>> profiles;

    }
}
