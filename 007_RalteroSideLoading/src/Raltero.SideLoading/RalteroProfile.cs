/*
 * Describes one set of overrides for a game, aimed at a class of devices. It holds the matching
 * criteria (platform, model, device, resolution, aspect ratio and an optional platform version
 * expression), optional enabled, hidden and disabled-message settings, and the assets to use.
 * MakeProfileKey turns the criteria into the slash-separated key under which RalteroGame stores
 * the profile. MakeProfileKeys lists every key a given device could match, from general to
 * specific, and that order decides which profiles override which. FromXml and ToXml convert a
 * profile to and from a 'profile' element with 'asset' children.
 */
namespace Raltero.SideLoading
{
    using System.Collections.Generic;
    using System.Text;
    using Raltero.Api;
    using Raltero.Utils;
    using Raltero.Utils.Xml;

    /// <summary>
    ///     This class is a one-to-one mapping of the Xml file to allow round tripping of RALTERO profile files.
    ///     
    ///     <?xml version="1.0" encoding="UTF-8" standalone="no"?>
    ///     <config>
    ///     <profiles>
    ///     <profile platform="ANDROID" model="Android-SAMSUNG-SCH_I535" device="SCH_I535">
    ///     <asset path="bingo/sound/background1.mp3" hash="4f71a3aeb9421591a3db50ca4a258a2f"/>
    ///     <asset path="bingo/sound/buzz-miss2.ogg" hash="30d7f0780cde16e8c4f3e0af80e4334f"/>
    ///     </profile>
    ///     </profiles>
    ///     </config>
    /// </summary>
    public class RalteroProfile
    {
        /// <summary>
        /// Used by both FromXml and ToXml as the attribute names for these settings.
        /// </summary>
        public const string RalteroEnabledPropertyAttribute = "enabled";
        public const string HideFromDashboardPropertyAttribute = "hidden";
        public const string RalteroDisabledMessagePropertyAttribute = "disabledMessage";

        /// <summary>
        /// Stores every argument as given. A null model, device, resolution or aspect ratio leaves
        /// that criterion out of the key, a null version makes the profile version-less, and a null
        /// enabled flag leaves the decision to other profiles.
        /// </summary>
        public RalteroProfile(
            MobilePlatform platform,
            string model,
            string device,
            MobileResolution? resolution,
            int? aspectRatio,
            VersionExpression platformVersion,
            bool? ralteroEnabled = null,
            bool? hidefromdashboard = null,
            string ralteroDisabledMessage = null)
        {
            Platform = platform;
            Model = model;
            Device = device;
            Resolution = resolution;
            AspectRatio = aspectRatio;
            PlatformVersion = platformVersion;
            this.RalteroEnabled = ralteroEnabled;
            this.HideFromDashboard = hidefromdashboard;
            this.RalteroDisabledMessage = ralteroDisabledMessage;
        }

        public MobilePlatform Platform { get; private set; }
        public string Model { get; private set; }
        public string Device { get; private set; }
        public VersionExpression PlatformVersion { get; private set; }
        public bool? RalteroEnabled { get; private set; }
        /// <summary>
        /// Write-only: the value is read back only by ToXml, through the backing field.
        /// </summary>
        private bool? HideFromDashboard { set { hideFromDashboard = value; } }
        public string RalteroDisabledMessage { get; private set; }
        public MobileResolution? Resolution { get; private set; }
        public int? AspectRatio { get; private set; }

        public IEnumerable<ContentDependency> Assets
        {
            get { return InternalAssets; }
        }

        /// <summary>
        /// Computed once and cached; the inputs have private setters assigned only in the
        /// constructor, so the cached key stays valid.
        /// </summary>
        public string ProfileKey
        {
            get
            {
                if( profileKey == null )
                {
                    profileKey = MakeProfileKey(Platform, Model, Device, Resolution, AspectRatio);
                }

                return profileKey;
            }
        }

        private IList<ContentDependency> InternalAssets
        {
            get { return assets ?? (assets = new List<ContentDependency>()); }
        }

        /// <summary>
        /// Assets are kept in insertion order, which is the order ToXml writes them.
        /// </summary>
        public void AddAsset(RalteroAsset asset)
        {
            Validation.CheckNotNull(asset, "asset");
            InternalAssets.Add(asset);
        }

        /// <summary>
        /// Builds '/platform', then '/model', then '/device' only when a model is present, then
        /// '/resolution' and '/aspectRatio' when set; empty strings count as absent for model and
        /// device. Example: platform P, model M, device D, no resolution and aspect ratio 4 give
        /// "/P/M/D/4". A device without a model is dropped, so P with device D alone gives "/P".
        /// </summary>
        public static string MakeProfileKey(
            MobilePlatform platform,
            string model,
            string device,
            MobileResolution? resolution,
            int? aspectRatio)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("/{0}", platform);

            if (!string.IsNullOrEmpty(model))
            {
                sb.AppendFormat("/{0}", model);

                if (!string.IsNullOrEmpty(device))
                {
                    sb.AppendFormat("/{0}", device);
                }
            }
            if (resolution != null)
            {
                sb.AppendFormat("/{0}", resolution);
            }
            if (aspectRatio != null)
            {
                sb.AppendFormat("/{0}", aspectRatio);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Get the keys of the all the profiles that could apply to a specific device.  One or more keys relate to a device,
        /// as there are different rules in uncertain cases.  The order of the profiles corresponds to the loading order for that
        /// device.
        /// 
        /// Currently the most influential setting is resolution.  SD / HD over resolution setting the screen size.
        /// </summary>
        public static IEnumerable<string> MakeProfileKeys(MobilePlatform platform,
            string model, string device, MobileResolution? resolution, int? aspectRatio)
        {
            Validation.CheckNotNull(platform, "platform");

            // With every input set, nine keys come out in this order: /P, /P/R, /P/A, /P/R/A,
            // /P/M, /P/M/R, /P/M/A, /P/M/R/A, /P/M/D, where R is the resolution and A the aspect
            // ratio. With only the platform, the list is just /P. The device appears only in the
            // last key and is never combined with resolution or aspect ratio.
            IList<string> result = new List<string>();

            // Default profile - always included.
            result.Add(MakeProfileKey( platform, null, null, null, null ));

            // Highest priority profile is resolution -- SD v HD
            if (resolution != null)
            {
                result.Add(MakeProfileKey(platform, null, null, resolution, null));
            }

            if (aspectRatio != null)
            {
                result.Add(MakeProfileKey(platform, null, null, null, aspectRatio));

                if (resolution != null)
                {
                    result.Add(MakeProfileKey(platform, null, null, resolution, aspectRatio));
                }

            }

            // General system (based on capabilites & user choice)
            //  mobile_android
            //  mobile_android|xperia_z3
            //  mobile_android|xperia_z3|D6633
            if (model != null)
            {
                result.Add(MakeProfileKey(platform, model, null, null, null));

                if (resolution != null)
                {
                    result.Add(MakeProfileKey( platform, model, null, resolution, null ));
                }

                if (aspectRatio != null)
                {
                    result.Add(MakeProfileKey( platform, model, null, null, aspectRatio ));
                    if (resolution != null)
                    {
                        result.Add(MakeProfileKey( platform, model, null, resolution, aspectRatio ));
                    }
                }

                if (device != null)
                {
                    result.Add(MakeProfileKey(platform, model, device, null, null));
                }
            }

            return result;
        }

        /// <summary>
        /// Handles Element.
        /// </summary>
        public static object FromXml(XmlNode profileNode)
        {
            // The platform attribute is the only required one; when GetAttributeAsEnum yields
            // null, FormatException is thrown.
            MobilePlatform? platform = profileNode.GetAttributeAsEnum<MobilePlatform?>("platform");

            if (platform == null)
            {
                throw new System.FormatException("Expecting profile to contain valid platform attribute");
            }

            string model = profileNode.GetAttributeAsString("model");

            string device = null;
            // Device is read only when a model is present, matching MakeProfileKey, which ignores
            // a device without a model.
            if (!string.IsNullOrEmpty(model))
            {
                device = profileNode.GetAttributeAsString("device");
            }

            MobileResolution? resolution = profileNode.GetAttributeAsEnum<MobileResolution?>("resolution");
            // A missing aspectRatio reads as 0, and 0 is turned into null, so an aspect ratio of 0
            // cannot be stored and is left out of the profile key.
            int? aspectRatio = profileNode.GetAttributeAsInt32("aspectRatio", 0);
            aspectRatio = aspectRatio == 0 ? null : aspectRatio;

            VersionExpression platformVersion;
            // The version expression is parsed only when the attribute exists. Without it the
            // profile is version-less, and SelectProfiles includes it for any platform version.
            if (profileNode["@platformVersion"] as XmlAttribute != null)
            {
                platformVersion = VersionExpression.Parse(profileNode.GetAttributeAsString("platformVersion"));
            }
            else
            {
                platformVersion = null;
            }

            bool? ralteroEnabled = null;
            var ralteroEnabledAttr = profileNode.GetAttribute(RalteroProfile.RalteroEnabledPropertyAttribute);
            // enabled stays null when the attribute is absent. That keeps it distinct from an
            // explicit false, and the profile leaves earlier profiles' values in effect.
            if (ralteroEnabledAttr != null)
            {
                ralteroEnabled = ((XmlNode)ralteroEnabledAttr).GetValueAsBool();
            }

            bool? hideFromDashboard = null;
            var hideFromDashboardAttr = profileNode.GetAttribute(RalteroProfile.HideFromDashboardPropertyAttribute);
            if (hideFromDashboardAttr != null)
            {
                hideFromDashboard = ((XmlNode)hideFromDashboardAttr).GetValueAsBool();
            }

            var ralteroDisabledMessage = profileNode.GetAttributeAsString(RalteroProfile.RalteroDisabledMessagePropertyAttribute);

            RalteroProfile ralteroProfile = new RalteroProfile(
                platform.Value, 
                model, 
                device, 
                resolution, 
                aspectRatio,
                platformVersion, 
                ralteroEnabled,
                hideFromDashboard,
                ralteroDisabledMessage);

            foreach (var assetNode in profileNode.GetChildren("asset"))
            {
                // Each 'asset' child is parsed by RalteroAsset.FromXml; a result that is not a
                // RalteroAsset reaches AddAsset's CheckNotNull as null.
                ralteroProfile.AddAsset(RalteroAsset.FromXml(assetNode) as RalteroAsset);
            }

            return ralteroProfile;
        }

        /// <summary>
        /// Writes this profile as a 'profile' element with its assets, the form FromXml reads.
        /// </summary>
        public XmlNode ToXml()
        {
            // Platform is always written, and every other attribute only when set. This matches
            // FromXml, which maps each absent attribute back to null.
            XmlNode profileNode = new XmlNode("profile", new Dictionary<string, object> { { "platform", Platform } });
            if (Model != null)
            {
                profileNode.AddAttribute("model", Model);
            }
            if (Device != null)
            {
                profileNode.AddAttribute("device", Device);
            }
            if (Resolution != null)
            {
                profileNode.AddAttribute("resolution", Resolution);
            }
            if (AspectRatio != null)
            {
                profileNode.AddAttribute("aspectRatio", AspectRatio);
            }
            if (PlatformVersion != null)
            {
                profileNode.AddAttribute("platformVersion", PlatformVersion);
            }
            if (RalteroEnabled != null)
            {
                profileNode.AddAttribute(RalteroEnabledPropertyAttribute, RalteroEnabled);
            }
            if (hideFromDashboard != null)
            {
                profileNode.AddAttribute(HideFromDashboardPropertyAttribute, hideFromDashboard);
            }
            if (RalteroDisabledMessage != null)
            {
                profileNode.AddAttribute(RalteroDisabledMessagePropertyAttribute, RalteroDisabledMessage);
            }

            foreach (ContentDependency asset in Assets)
            {
                profileNode.AddChild(asset.ToXml());
            }

            return profileNode;
        }

        private IList<ContentDependency> assets;
        private bool? hideFromDashboard;
        private string profileKey;

    }
}
